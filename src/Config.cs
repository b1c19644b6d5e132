/*
 * Resets the program configuration to its defaults by refilling the inherited parameter list with
 * one title:value entry per setting.
 */
using System;

namespace XConsole
{
    // Program configuration, saved as the System folder of the .xcfg file

    public class Config : CtlBase
    {
        /// <summary>
        /// Clear runs first, so a repeated Init leaves one entry per title instead of a second copy
        /// of each.
        /// </summary>
        public void Init()
        {
            strParam.Clear();
            strParam.Add("Rect_WndComp:300,300,400,300");
            strParam.Add("Int_DevMax:1");
            strParam.Add("Int_DelayTemp:20");
            strParam.Add("Str_DelayUnit:m");
            strParam.Add("Int_CommType:1");
            strParam.Add("Str_SerialPort:COM1");
            strParam.Add("Int_SerialBaud:38400");
            strParam.Add("Int_IPAddress:127,0,0,1");
            strParam.Add("Int_IPPort:10001");
        }
    }
}
