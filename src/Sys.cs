/*
 * String and number conversions here use the invariant culture. They return 0, -1, a space or an
 * empty string on bad input instead of throwing. Every drawing helper passes its rectangle through
 * Rect, so a control shrunk to zero size still paints. The device link encodes a character as its
 * offset from space (0..94). It encodes a number as 6-bit digits, each written as a byte counting
 * up from '0'. ConvNumToAsc and ConvAscToNum undo each other digit by digit.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace XConsole
{
    // System helpers shared by every class: string and number conversion,
    // drawing, the device's character and number encoding, and fixed names

    public class Sys
    {
        /// <summary>
        /// Each array is a path of XML element names from the root; for example, a window's own
        /// settings sit under Root/Child/Window/Own.
        /// </summary>
        public string[] strXmlFolderFormat = { "Root", "Format" };
        public string[] strXmlFolderVersion = { "Root", "Version" };
        public string[] strXmlFolderSys = { "Root", "System" };
        public string[] strXmlFolderAudio = { "Root", "Audio" };
        public string[] strXmlFolderModule = { "Root", "Module" };
        public string[] strXmlFolderWindow = { "Root", "Child", "Window" };
        public string[] strXmlFolderWindowOwn = { "Root", "Child", "Window", "Own" };
        public string[] strXmlFolderWindowChild = { "Root", "Child", "Window", "Child" };

        public string[] strWndUsrMenu = { "Window Setup", "-", "New Button", "New Fader",
            "New Shuttle", "New Meter", "New Label", "-", "Paste", "Copy", "Delete Window" };

        /// <summary>
        /// The invariant culture keeps '.' as the decimal point whatever the user's locale is, so
        /// saved numbers read back the same.
        /// </summary>
        private CultureInfo culture = CultureInfo.InvariantCulture;

        //-------------------------------------------------------------
        // String Functions

        public string SubString(string s, int nStart, int nLen)
        {
            // A start outside the string gives "". A negative or too long length is cut back to
            // the end of the string: ("abcdef", 4, 10) gives "ef".
            if (s == null || nStart < 0 || nStart >= s.Length) return "";
            if (nLen < 0 || nStart + nLen > s.Length) nLen = s.Length - nStart;
            return s.Substring(nStart, nLen);
        }

        public int StrToInt32(string s)
        {
            int n;
            // Surrounding whitespace is ignored. Text that is not a number, or that overflows int,
            // gives 0, so a 0 result cannot be told apart from bad input.
            if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, culture, out n)) return n;
            return 0;
        }

        public double StrToDouble(string s)
        {
            double d;
            if (s != null && double.TryParse(s.Trim(), NumberStyles.Float, culture, out d)) return d;
            return 0;
        }

        public string NumToStr(int n)
        {
            return n.ToString(culture);
        }

        public string NumToStr(double d, int nDecimal)
        {
            // A negative decimal count is treated as 0; (3.14159, 2) gives "3.14".
            return d.ToString("F" + Math.Max(nDecimal, 0), culture);
        }

        public string NumToStr(double d, int nDigits, int nDecimal)
        {
            // nDigits is the minimum number of integer digits, padded with zeros and never less
            // than 1. (5.5, 3, 1) gives "005.5", and nDecimal 0 or below gives no fraction.
            string strFormat = new string('0', Math.Max(nDigits, 1));
            if (nDecimal > 0) strFormat += "." + new string('0', nDecimal);
            return d.ToString(strFormat, culture);
        }

        public string StrShrink(string s)
        {
            if (s == null) return "";
            // Only trailing spaces are removed. These are the padding StrEncode adds up to the
            // fixed length.
            return s.TrimEnd(' ');
        }

        //-------------------------------------------------------------
        // Array Functions

        public int GetArrayInt(ArrayList a, int n)
        {
            // -1 stands for a null list, an index out of range, or an element that is not a boxed
            // int. SendAddNum in WndFrame leaves negative numbers out of a datagram.
            if (a != null && n >= 0 && n < a.Count && a[n] is int) return (int)a[n];
            return -1;
        }

        public ArrayList CopyArray(ArrayList a)
        {
            // The new list holds the same element references as the old one.
            return new ArrayList(a);
        }

        //-------------------------------------------------------------
        // Drawing Functions

        public Rectangle Rect(Rectangle rect)
        {
            // The location is kept, and width and height are clamped to at least 1 pixel.
            // LinearGradientBrush throws on an empty rectangle.
            return new Rectangle(rect.Location, new Size(Math.Max(rect.Width, 1), Math.Max(rect.Height, 1)));
        }

        public void FillGradientRectangle(Graphics g, Rectangle rect, Color color1, Color color2)
        {
            rect = Rect(rect);
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, color1, color2, LinearGradientMode.Vertical))
            {
                g.FillRectangle(brush, rect);
            }
        }

        public void FillGradientRectangle(Graphics g, Rectangle rect, Color color1, Color color2, Border3DStyle style)
        {
            // The border is drawn after the fill so it stays on top.
            FillGradientRectangle(g, rect, color1, color2);
            DrawBorder3D(g, rect, style);
        }

        public void FillRectangle(Graphics g, Rectangle rect, Color color, Border3DStyle style)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                g.FillRectangle(brush, Rect(rect));
            }
            DrawBorder3D(g, rect, style);
        }

        public void DrawBorder3D(Graphics g, Rectangle rect, Border3DStyle style)
        {
            ControlPaint.DrawBorder3D(g, Rect(rect), style);
        }

        //-------------------------------------------------------------
        // Device Character Encoding: printable characters 0x20..0x7E as 0..94

        public int CharEncode(char c)
        {
            // Anything outside printable ASCII maps to 0, the code of a space; 'A' (0x41) gives
            // 33.
            if (c < 0x20 || c > 0x7E) return 0;
            return c - 0x20;
        }

        public char CharDecode(int n)
        {
            // Codes outside 0..94 decode to a space. So decoding an encoded character gives back
            // the character when it is printable, and a space otherwise.
            if (n < 0 || n > 0x7E - 0x20) return ' ';
            return (char)(n + 0x20);
        }

        public string StrEncode(string s, int nLen)
        {
            string str = "";
            for (int i = 0; i < nLen; i++)
            {
                char c = (s != null && i < s.Length) ? s[i] : ' ';
                // Each code is stored one higher (1..95), so no character of the result is 0;
                // StrDecode subtracts the one again. Short input is padded with spaces and long
                // input is cut at nLen. ("Hi", 3) gives characters 41, 74 and 1.
                str += (char)(CharEncode(c) + 1);
            }
            return str;
        }

        public string StrDecode(string s)
        {
            string str = "";
            for (int i = 0; i < s.Length; i++)
            {
                str += CharDecode(s[i] - 1);
            }
            return str;
        }

        //-------------------------------------------------------------
        // Device Number Encoding: 6 bits a character, from '0' upwards

        public int HexToNum(char c1, char c2)
        {
            int n;
            // Two hex characters form one byte value: '1','F' gives 31. Invalid hex gives 0.
            if (int.TryParse("" + c1 + c2, NumberStyles.HexNumber, culture, out n)) return n;
            return 0;
        }

        public byte ConvNumToAsc(int n, int nDigit)
        {
            // Takes 6-bit group nDigit (0 is the lowest) and adds 0x30, so every digit is a byte
            // from 0x30 to 0x6F. 100 = 1*64 + 36, so digit 1 is 0x31 and digit 0 is 0x54.
            return (byte)(0x30 + ((n >> (6 * nDigit)) & 0x3F));
        }

        public int ConvAscToNum(byte[] buf, int nOffset, int nLen)
        {
            int n = 0;
            for (int i = 0; i < nLen; i++)
            {
                // Digits are read most significant first, each with 0x30 removed and masked to 6
                // bits, so bytes 0x31 and 0x54 give 1*64 + 36 = 100.
                n = (n << 6) | ((buf[nOffset + i] - 0x30) & 0x3F);
            }
            return n;
        }
    }
}
