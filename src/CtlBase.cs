/*
 * Stores a control's settings as a list of text entries in the form "Type_Name:value" and gives
 * typed read and write access to them. Each entry is found by its title, the whole text before the
 * first ':' (for example "Int_Width"), or by its position in the list. The getters split an entry
 * into type, name and raw value, then parse the value as a rectangle, colour, string, bool, int or
 * double list. When the index or type does not match, they return a fixed default instead of
 * failing. The setters rebuild the entry from its existing title plus newly formatted text.
 */
using System;
using System.Drawing;
using System.Collections;

namespace XConsole
{
    public class CtlBase
    {
        /// <summary>
        /// Each element is a string such as "Rect_Bounds:10,20,30,40"; the text before '_' is the
        /// type tag that every typed getter and setter checks.
        /// </summary>
        public ArrayList strParam;
        public Sys sys;

        /// <summary>
        /// The list starts empty, so every lookup returns -1 and every getter returns its default
        /// until entries are added.
        /// </summary>
        public CtlBase()
        {
            sys = new Sys();
            strParam = new ArrayList();
        }

        /// <summary>
        /// Counts the comma-separated values of an Int entry; a missing title or a non-Int entry
        /// gives an empty list and so 0.
        /// </summary>
        public int GetParamCount(string strTitle)
        {
            ArrayList array;
            int nCnt;

            array = GetParamIntArray(GetParamIdx(strTitle));
            nCnt = array.Count;
            return nCnt;
        }

        /// <summary>
        /// Matches against the full title including the type prefix, so "Int_Width" matches but
        /// "Width" does not. The first match wins when titles repeat.
        /// </summary>
        public int GetParamIdx(string strTitle)
        {
            for (int i = 0; i < strParam.Count; i++)
            {
                if (strTitle == GetParamTitle(i))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An index that is out of range, including -1 from a failed title lookup, leaves str empty
        /// and returns "". Because of this, each typed setter's type check also acts as its bounds
        /// check.
        /// </summary>
        public string GetParamType(int nIdx)
        {
            string str, title;
            int n;

            str = "";
            if (nIdx >= 0 && strParam.Count > nIdx)
            {
                str = (string)strParam[nIdx];
            }

            // This looks for the first '_' anywhere in the entry, not only in the part before ':'.
            n = str.IndexOf('_');
            if (n >= 0)
            {
                title = sys.SubString(str, 0, n);
                return title;
            }
            return "";
        }
        public string GetParamName(int nIdx)
        {
            string str, name;
            int n1, n2;

            str = "";
            if (nIdx >= 0 && strParam.Count > nIdx)
            {
                str = (string)strParam[nIdx];
            }

            // For "Int_Width:5" the '_' is at 3, so n1 is 4; the ':' is at 9, so n2 is 5 and the
            // name is "Width". Without '_', n1 is 0 and the name is everything before ':'.
            n1 = str.IndexOf('_') + 1;
            n2 = (str.IndexOf(':') - n1);
            if (n1 >= 0 && n2 > 0)
            {
                name = sys.SubString(str, n1, n2);
                return name;
            }
            return "";
        }
        public string GetParamName(string strTitle)
        {
            return GetParamName(GetParamIdx(strTitle));
        }

        public string GetParamTitle(int nIdx)
        {
            string str, title;
            int n;

            str = "";
            if (nIdx >= 0 && strParam.Count > nIdx)
            {
                str = (string)strParam[nIdx];
            }

            // A title exists only when the entry contains ':'; otherwise "" is returned, and no
            // GetParamIdx lookup can then reach that entry except one for "".
            n = str.IndexOf(':');
            if (n >= 0)
            {
                title = sys.SubString(str, 0, n);
                return title;
            }
            return "";
        }
        public string GetParamRaw(int nIdx)
        {
            string str, msg;
            int n;

            str = "";
            if (nIdx >= 0 && strParam.Count > nIdx)
            {
                str = (string)strParam[nIdx];
            }

            // Everything after the first ':' is the value, so a value may itself contain ':'
            // characters.
            n = str.IndexOf(':');
            if (n >= 0)
            {
                msg = sys.SubString(str, n + 1, -1);
                return msg;
            }
            return "";
        }
        public string GetParamRaw(string strTitle)
        {
            return GetParamRaw(GetParamIdx(strTitle));
        }

        /// <summary>
        /// The entry must be of type Rect and hold exactly four comma-separated parts (x, y, width,
        /// height). Any other case returns the fallback rectangle (1,1,1,1).
        /// </summary>
        public Rectangle GetParamRect(int nIdx)
        {
            string str;
            Rectangle rect;
            string[] strSplit;

            if (GetParamType(nIdx) == "Rect")
            {
                str = GetParamRaw(nIdx);
                strSplit = str.Split(new Char[] { ',' });
                if(strSplit.Length == 4){
                    rect = new Rectangle(
                            sys.StrToInt32(strSplit[0]), 
                            sys.StrToInt32(strSplit[1]), 
                            sys.StrToInt32(strSplit[2]), 
                            sys.StrToInt32(strSplit[3]) );
                    return rect;
                }
            }
            return new Rectangle(1, 1, 1, 1);
        }
        public Rectangle GetParamRect(string strTitle)
        {
            return GetParamRect(GetParamIdx(strTitle));
        }

        /// <summary>
        /// The entry must be of type Color and hold exactly three parts (red, green, blue). The
        /// colour is built without an alpha value, and any other case returns Black.
        /// </summary>
        public Color GetParamColor(int nIdx)
        {
            string str;
            Color color;
            string[] strSplit;

            if (GetParamType(nIdx) == "Color")
            {
                str = GetParamRaw(nIdx);
                strSplit = str.Split(new Char[] { ',' });
                if (strSplit.Length == 3)
                {
                    color = Color.FromArgb(
                            sys.StrToInt32(strSplit[0]),
                            sys.StrToInt32(strSplit[1]),
                            sys.StrToInt32(strSplit[2])
                            );
                    return color;
                }
            }
            return Color.Black;
        }
        public Color GetParamColor(string strTitle)
        {
            return GetParamColor(GetParamIdx(strTitle));
        }

        public string GetParamStr(int nIdx)
        {
            string str;

            if (GetParamType(nIdx) == "Str")
            {
                str = GetParamRaw(nIdx);
                return str;
            }
            return "";
        }
        public string GetParamStr(string strTitle)
        {
            return GetParamStr(GetParamIdx(strTitle));
        }
        /// <summary>
        /// An nPos past the end falls back to element 0. For "Str_Names:a,b", nPos 5 returns "a";
        /// an empty list returns "".
        /// </summary>
        public string GetParamStr(string strTitle, int nPos)
        {
            ArrayList array;

            array = GetParamStrArray(GetParamIdx(strTitle));
            if (nPos < array.Count)
            {
                return (string)array[nPos];
            }
            if(array.Count>0){
                return (string)array[0];
            }
            return "";
        }

        public int GetParamInt(string strTitle)
        {
            return GetParamInt(strTitle, 0);
        }
        /// <summary>
        /// -10000 is the sentinel for "no value". It is returned only when the list is empty, which
        /// happens when the title is missing or the entry is not of type Int.
        /// </summary>
        public int GetParamInt(string strTitle, int nPos)
        {
            ArrayList array;

            array = GetParamIntArray(GetParamIdx(strTitle));
            if (nPos < array.Count)
            {
                return (int)array[nPos];
            }
            if (array.Count > 0)
            {
                return (int)array[0];
            }
            return -10000;
        }
        public ArrayList GetParamIntArray(string strTitle)
        {
            return GetParamIntArray(GetParamIdx(strTitle));
        }

        public ArrayList GetParamIntArray(int nIdx)
        {
            //get a parameter list, return int
            string str;
            int r, i;
            ArrayList array;
            string[] strSplit;

            array = new ArrayList();
            if (GetParamType(nIdx) == "Int")
            {
                str = GetParamRaw(nIdx);
                strSplit = str.Split(new Char[] { ',' });
                // Empty pieces become 0, so "Int_X:5,,7" yields [5,0,7]. A raw value of "" splits
                // into one empty piece, so "Int_X:" yields [0] rather than an empty list.
                for (i = 0; i < strSplit.Length; i++)
                {
                    if (strSplit[i] != "")
                    {
                        r = sys.StrToInt32(strSplit[i]);
                    }
                    else
                    {
                        r = 0;
                    }
                    array.Add(r);
                }
            }
            return array;
        }

        /// <summary>
        /// The whole raw value is parsed as one number, with no comma splitting. An empty value or
        /// a non-Dbl entry returns -10000.
        /// </summary>
        public double GetParamDbl(int nIdx)
        {
            string str;
            double r;

            if (GetParamType(nIdx) == "Dbl")
            {
                str = GetParamRaw(nIdx);
                if (str != "")
                {
                    r = sys.StrToDouble(str);
                    return r;
                }
            }
            return -10000;
        }
        public double GetParamDbl(string strTitle)
        {
            return GetParamDbl(GetParamIdx(strTitle));
        }
        /// <summary>
        /// Uses the same fallback rule as GetParamInt: an nPos out of range reads element 0, and an
        /// empty list returns -10000.
        /// </summary>
        public double GetParamDbl(string strTitle, int nPos)
        {
            ArrayList array;

            array = GetParamDblArray(GetParamIdx(strTitle));
            if (nPos < array.Count)
            {
                return (double)array[nPos];
            }
            if (array.Count > 0)
            {
                return (double)array[0];
            }
            return -10000;
        }
        public ArrayList GetParamDblArray(string strTitle)
        {
            return GetParamDblArray(GetParamIdx(strTitle));
        }

        public ArrayList GetParamDblArray(int nIdx)
        {
            //get a parameter list, return double
            string str;
            double r;
            int i;
            ArrayList array;
            string[] strSplit;

            array = new ArrayList();
            if (GetParamType(nIdx) == "Dbl")
            {
                str = GetParamRaw(nIdx);
                strSplit = str.Split(new Char[] { ',' });
                // As with ints, empty pieces are stored as 0.0. This keeps positions aligned with
                // the commas in the raw text.
                for (i = 0; i < strSplit.Length; i++)
                {
                    if (strSplit[i] != "")
                    {
                        r = sys.StrToDouble(strSplit[i]);
                    }
                    else
                    {
                        r = 0;
                    }
                    array.Add(r);
                }
            }
            return array;
        }

        public ArrayList GetParamStrArray(int nIdx)
        {
            //get a parameter list, return string
            string str;
            int i;
            ArrayList array;
            string[] strSplit;

            array = new ArrayList();
            if (GetParamType(nIdx) == "Str")
            {
                str = GetParamRaw(nIdx);
                // Pieces are split on every comma, so a single string value that contains a comma
                // cannot round-trip as one element. Empty pieces are kept as "".
                strSplit = str.Split(new Char[] { ',' });
                for (i = 0; i < strSplit.Length; i++)
                {
                    array.Add(strSplit[i]);
                }
            }
            return array;
        }
        public ArrayList GetParamStrArray(string strTitle)
        {
            return GetParamStrArray(GetParamIdx(strTitle));
        }

        public bool GetParamBool(int nIdx)
        {
            string str;

            // Only the exact raw text "1" counts as true; "true", "0", "" or a wrong type all give
            // false.
            if (GetParamType(nIdx) == "Bool")
            {
                str = GetParamRaw(nIdx);
                if (str == "1")
                {
                    return true;
                }
            }
            return false;
        }
        public bool GetParamBool(string strTitle)
        {
            return GetParamBool(GetParamIdx(strTitle));
        }
        /// <summary>
        /// Assumes entry 0 is the control's Rect entry. If it is not, GetParamRect returns
        /// (1,1,1,1) and SetParamRect then ignores the write, so nothing changes.
        /// </summary>
        public void SetLocation(Point pt)
        {
            Rectangle rect;

            rect = GetParamRect(0);
            rect.Location = pt;
            SetParamRect(0, rect);
        }
        public void SetSize(Size size)
        {
            Rectangle rect;

            rect = GetParamRect(0);
            rect.Size = size;
            SetParamRect(0, rect);
        }
        /// <summary>
        /// Needs at least four comma-separated parts; extra parts are ignored and a shorter string
        /// leaves the entry unchanged. Blank parts are replaced by "10", so ",,50,60" becomes
        /// (10,10,50,60).
        /// </summary>
        public void SetParamRect(string strTitle, string strRect)
        {
            string str;
            Rectangle rect;
            int i;

            str = strRect;
            string[] strSplit = str.Split(new Char[] { ',' });
            if (strSplit.Length >= 4)
            {
                for (i = 0; i < 4; i++)
                {
                    if (strSplit[i] == "") strSplit[i] = "10";
                }
                rect = new Rectangle(
                        sys.StrToInt32(strSplit[0]),
                        sys.StrToInt32(strSplit[1]),
                        sys.StrToInt32(strSplit[2]),
                        sys.StrToInt32(strSplit[3])
                        );
                SetParamRect(GetParamIdx(strTitle), rect);
            }
        }
        /// <summary>
        /// The entry is rebuilt from its current title, so the type and name stay the same and only
        /// the value text changes. A non-Rect entry or an invalid index is left as it is.
        /// </summary>
        public void SetParamRect(int nIdx, Rectangle rect)
        {
            string u;
            if (GetParamType(nIdx) == "Rect")
            {
                u = "";
                u += GetParamTitle(nIdx);
                u += ":";
                u += sys.NumToStr(rect.X);
                u += ",";
                u += sys.NumToStr(rect.Y);
                u += ",";
                u += sys.NumToStr(rect.Width);
                u += ",";
                u += sys.NumToStr(rect.Height);
                strParam[nIdx] = u;
            }
        }

        public void SetParamRect(string strTitle, Rectangle rect)
        {
            SetParamRect(GetParamIdx(strTitle), rect);
        }

        /// <summary>
        /// Only R, G and B are written, in the three-part form that GetParamColor expects, so any
        /// alpha in the colour is dropped.
        /// </summary>
        public void SetParamColor(int nIdx, Color color)
        {
            string u;
            if (GetParamType(nIdx) == "Color")
            {
                u = "";
                u += GetParamTitle(nIdx);
                u += ":";
                u += sys.NumToStr(color.R);
                u += ",";
                u += sys.NumToStr(color.G);
                u += ",";
                u += sys.NumToStr(color.B);
                strParam[nIdx] = u;
            }
        }

        public void SetParamColor(string strTitle, Color color)
        {
            SetParamColor(GetParamIdx(strTitle), color);
        }

        public void SetParamStr(int nIdx, string str)
        {
            if (GetParamType(nIdx) == "Str")
            {
                // The string is stored as given. A value containing commas will later read back
                // through GetParamStrArray as several elements.
                strParam[nIdx] = GetParamTitle(nIdx) + ":" + str;
            }
        }
        public void SetParamStr(string strTitle, string str)
        {
            SetParamStr(GetParamIdx(strTitle), str);
        }
        /// <summary>
        /// Reads the list, replaces one element and writes the whole list back. An nPos past the
        /// end changes nothing, but the entry is still rewritten by re-joining the same elements.
        /// </summary>
        public void SetParamStr(string strTitle, string str, int nPos)
        {
            ArrayList array;

            array = GetParamStrArray(strTitle);
            if (nPos < array.Count)
            {
                array[nPos] = str;
            }
            SetParamStrArray(strTitle, array);
        }

        /// <summary>
        /// Replaces the whole value list with a single number, discarding any other elements.
        /// </summary>
        public void SetParamInt(int nIdx, int nNum)
        {
            if (GetParamType(nIdx) == "Int")
            {
                strParam[nIdx] = GetParamTitle(nIdx) + ":" + sys.NumToStr(nNum);
            }
        }
        public void SetParamInt(string strTitle, int nNum)
        {
            SetParamInt(GetParamIdx(strTitle), nNum);
        }
        /// <summary>
        /// Works like SetParamStr with a position: an out-of-range nPos leaves the values
        /// unchanged, and the list is still written back.
        /// </summary>
        public void SetParamInt(string strTitle, int nNum, int nPos)
        {
            ArrayList array;

            array = GetParamIntArray(strTitle);
            if (nPos < array.Count)
            {
                array[nPos] = nNum;
            }
            SetParamIntArray(strTitle, array);
        }
        /// <summary>
        /// Every element must be a boxed int for the cast to succeed. An empty list writes
        /// "Title:", which GetParamIntArray reads back as [0].
        /// </summary>
        public void SetParamIntArray(int nIdx, ArrayList nArray)
        {
            string str;

            str = "";
            if (GetParamType(nIdx) == "Int")
            {
                // Commas go only between elements, so [5,0,7] becomes "5,0,7" with no trailing
                // comma.
                for (int i = 0; i < nArray.Count; i++)
                {
                    str += sys.NumToStr((int)nArray[i]);
                    if (i < (nArray.Count - 1))
                    {
                        str += ",";
                    }
                }
                strParam[nIdx] = GetParamTitle(nIdx) + ":" + str;
            }
        }
        public void SetParamIntArray(string strTitle, ArrayList nArray)
        {
            SetParamIntArray(GetParamIdx(strTitle), nArray);
        }
        /// <summary>
        /// Elements are joined with commas exactly as given, so GetParamStrArray gives back the
        /// same list as long as no element itself contains a comma.
        /// </summary>
        public void SetParamStrArray(int nIdx, ArrayList nArray)
        {
            string str;

            str = "";
            if (GetParamType(nIdx) == "Str")
            {
                for (int i = 0; i < nArray.Count; i++)
                {
                    str += (string)nArray[i];
                    if (i < (nArray.Count - 1))
                    {
                        str += ",";
                    }
                }
                strParam[nIdx] = GetParamTitle(nIdx) + ":" + str;
            }
        }
        public void SetParamStrArray(string strTitle, ArrayList nArray)
        {
            SetParamStrArray(GetParamIdx(strTitle), nArray);
        }

        /// <summary>
        /// Writes "1" or "0", the only forms GetParamBool tells apart.
        /// </summary>
        public void SetParamBool(int nIdx, bool bTrue)
        {
            if (GetParamType(nIdx) == "Bool")
            {
                if (bTrue == true)
                {
                    strParam[nIdx] = GetParamTitle(nIdx) + ":1";
                }
                else
                {
                    strParam[nIdx] = GetParamTitle(nIdx) + ":0";
                }
            }
        }
        public void SetParamBool(string strTitle, bool bTrue)
        {
            SetParamBool(GetParamIdx(strTitle), bTrue);
        }

        /// <summary>
        /// Unlike the typed setters, this skips the type check and only checks bounds. Any text can
        /// be stored here, and the typed getters will then parse it by the entry's existing type.
        /// </summary>
        public void SetParamRaw(int nIdx, string str)
        {
            if (nIdx >= 0 && nIdx < strParam.Count)
            {
                strParam[nIdx] = GetParamTitle(nIdx) + ":" + str;
            }
        }
        public void SetParamRaw(string strTitle, string str)
        {
            SetParamRaw(GetParamIdx(strTitle), str);
        }
    }
}
