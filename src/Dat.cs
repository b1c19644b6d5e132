using System;

namespace XConsole
{
    // Current settings of one input or output channel, one "Int_<module>" list each

    public class Dat : CtlBase
    {
        public void Init(bool bOut)
        {
            strParam.Clear();
        }
    }
}
