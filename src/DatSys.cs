using System;

namespace XConsole
{
    // System settings of one device, the System folder of the .xdat file

    public class DatSys : CtlBase
    {
        public void Init(int nDev)
        {
            strParam.Clear();
        }
    }
}
