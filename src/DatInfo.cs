using System;

namespace XConsole
{
    // Data titles name a module as "Int_<module>"; the module is the register on the wire

    public class DatInfo
    {
        public string GetModFromTitle(string strTitle)
        {
            return strTitle.Substring(strTitle.IndexOf('_') + 1);
        }

        public string GetTitleFromMod(string strMod)
        {
            return "Int_" + strMod;
        }
    }
}
