using System;
using System.Collections;

namespace XConsole
{
    // Control module: the range, steps, units and selections of one device register,
    // loaded from the .xmod file

    public class Mod : CtlBase
    {
        public void Init(int nID)
        {
            strParam.Clear();
        }

        public string GetSelectionStr(int n)
        {
            ArrayList array = GetParamStrArray("Str_Selection");
            if (n >= 0 && n < array.Count) return (string)array[n];
            return "";
        }
    }
}
