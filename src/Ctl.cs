/*
 * Builds a control's default parameter list from its type string. Every type gets the module and
 * five target entries. The five known types also get a window rectangle at 0,0 with their own
 * size, plus their own colours and options. An unrecognised type gets only the module and target
 * entries.
 */
using System;

namespace XConsole
{
    // Window control: a button, fader, shuttle, meter or label and its settings

    public class Ctl : CtlBase
    {
        /// <summary>
        /// Compared by exact, case-sensitive match, so only the five spellings used in Init add a
        /// rectangle or type-specific entries.
        /// </summary>
        public string strType = "";
        public int nID;

        /// <summary>
        /// Each call clears and rebuilds the whole list, discarding any values set since the last
        /// Init.
        /// </summary>
        public void Init(int _nID, string _strType)
        {
            nID = _nID;
            strType = _strType;
            strParam.Clear();
            // Only one of these five tests can match, so a control gets exactly one Rect_Window,
            // or none if its type is unknown; a fader starts 60 wide and 200 tall.
            if (strType == "Button") strParam.Add("Rect_Window:0,0,80,24");
            if (strType == "Fader") strParam.Add("Rect_Window:0,0,60,200");
            if (strType == "Shuttle") strParam.Add("Rect_Window:0,0,104,40");
            if (strType == "Meter") strParam.Add("Rect_Window:0,0,16,120");
            if (strType == "Label") strParam.Add("Rect_Window:0,0,120,20");
            strParam.Add("Str_Module:");
            strParam.Add("Int_TargetLink:-1");
            strParam.Add("Int_TargetDev:-1");
            strParam.Add("Int_TargetIO:-1");
            strParam.Add("Int_TargetCh:-1");
            strParam.Add("Int_TargetAux:-1");
            // Button and Shuttle share the Off/On background pair, but a button has separate off
            // and on text colours, while Shuttle, Fader and Label each keep a single Color_Text.
            if (strType == "Button")
            {
                strParam.Add("Color_Off:160,160,160");
                strParam.Add("Color_On:255,160,0");
                strParam.Add("Color_TextOff:0,0,0");
                strParam.Add("Color_TextOn:0,0,0");
                strParam.Add("Str_Name:");
                strParam.Add("Str_ChildID:");
                strParam.Add("Str_Process:");
            }
            if (strType == "Fader")
            {
                strParam.Add("Color_Back:0,0,139");
                strParam.Add("Color_Slot:0,0,139");
                strParam.Add("Color_Text:139,0,0");
                strParam.Add("Bool_Vertical:1");
            }
            if (strType == "Shuttle")
            {
                strParam.Add("Color_Off:160,160,160");
                strParam.Add("Color_On:255,160,0");
                strParam.Add("Color_Text:0,0,0");
                // Int_Scale holds two comma-separated numbers in one entry.
                strParam.Add("Int_Scale:1,10");
            }
            if (strType == "Meter")
            {
                strParam.Add("Int_Count:16");
                strParam.Add("Bool_Vertical:1");
            }
            if (strType == "Label")
            {
                strParam.Add("Color_Top:255,255,255");
                strParam.Add("Color_Bottom:192,192,192");
                strParam.Add("Color_Text:0,0,0");
                strParam.Add("Str_Name:");
                strParam.Add("Int_Length:8");
            }
        }
    }
}
