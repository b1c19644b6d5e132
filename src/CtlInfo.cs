using System;

namespace XConsole
{
    // Control types that a design window may hold

    public class CtlInfo
    {
        private string[] strType = { "Button", "Fader", "Shuttle", "Meter", "Label" };

        public bool StrTypeValid(string s)
        {
            return Array.IndexOf(strType, s) >= 0;
        }
    }
}
