/*
 * Keeps one design window's settings as "Name:value" strings, plus the ID lists of the controls it
 * holds and a counter per control kind. Init clears all of these. It then writes defaults: a
 * window rectangle, an empty ID, a name carrying the window number, a light-to-dark grey gradient
 * and security level 0.
 */
using System;
using System.Collections;

namespace XConsole
{
    // Design window: its own settings and the IDs of the controls it holds

    public class Wnd : CtlBase
    {
        public ArrayList nChildCtlID = new ArrayList();
        public ArrayList nChildUsrID = new ArrayList();
        public int nBtnCount, nFaderCount, nShuttleCount, nMeterCount, nLabelCount;

        public void Init(int nID)
        {
            strParam.Clear();
            nChildCtlID.Clear();
            nChildUsrID.Clear();
            nBtnCount = nFaderCount = nShuttleCount = nMeterCount = nLabelCount = 0;
            strParam.Add("Rect_Window:300,20,300,200");
            strParam.Add("Str_ID:");
            strParam.Add("Str_Name:Window " + sys.NumToStr(nID));
            strParam.Add("Color_Top:220,220,220");
            strParam.Add("Color_Bottom:160,160,160");
            strParam.Add("Int_Security:0");
        }
    }
}
