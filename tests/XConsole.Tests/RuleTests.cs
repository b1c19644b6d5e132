/*
 * Checks the rules the program rests on, directly on its objects: Sys number and text conversions
 * under a comma-decimal culture, Ctl settings lists and their fallbacks, Doc value mapping and
 * design bookkeeping, and Port datagrams. The first three tests build Sys or Ctl objects
 * themselves; the others start the program with Ui.Run(false) and no device. Incoming datagrams
 * are placed in a port's receive buffer by reflection and parsed by calling its timer handler
 * directly.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Threading;
using Xunit;

namespace XConsole.Tests
{
    // The rules the jobs rest on: conversions, settings lists, value mapping, the design's
    // bookkeeping and the datagrams on the wire
    public class RuleTests
    {
        Sys sys = new Sys();

        [Fact]
        public void StringsAndNumbersIgnoreCultureAndShortText()
        {
            // German culture uses a comma as decimal separator, so these results show the
            // conversions do not follow the thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal("0.50", sys.NumToStr(0.5, 2));
            Assert.Equal("01", sys.NumToStr(1, 2, 0));
            Assert.Equal(0.5, sys.StrToDouble("0.5"));
            // Trailing non-digits give 0 instead of the leading number, while leading spaces are
            // accepted.
            Assert.Equal(0, sys.StrToInt32("1x"));
            Assert.Equal(-12, sys.StrToInt32(" -12"));
            // A length past the end is clipped, and a length of -1 takes the rest of the string,
            // as "DLY0" from 2 gives "Y0".
            Assert.Equal("DL", sys.SubString("DL", 0, 3));
            Assert.Equal("", sys.SubString("", 0, 3));
            Assert.Equal("Y0", sys.SubString("DLY0", 2, -1));
            // An index outside the list gives -1.
            Assert.Equal(-1, sys.GetArrayInt(new ArrayList { 3 }, 1));
        }

        [Fact]
        public void WireNumbersAndCharacters()
        {
            // 4800 is split into three characters, each at least 0x20, and read back from the
            // three bytes as 4800.
            byte[] nBuf = { sys.ConvNumToAsc(4800, 2), sys.ConvNumToAsc(4800, 1), sys.ConvNumToAsc(4800, 0) };
            Assert.All(nBuf, n => Assert.True(n >= 0x20));
            Assert.Equal(4800, sys.ConvAscToNum(nBuf, 0, 3));
            Assert.Equal(0x24, sys.HexToNum('2', '4'));
            // Encoding pads "Kick" to 6 characters; decoding keeps the padding spaces.
            string str = sys.StrEncode("Kick", 6);
            Assert.Equal(6, str.Length);
            Assert.Equal("Kick  ", sys.StrDecode(str));
            // A character outside the encoded set comes back as a space.
            Assert.Equal(' ', sys.CharDecode(sys.CharEncode('\u00e9')));
        }

        [Fact]
        public void SettingsListsAndFallbacks()
        {
            Ctl ctl = new Ctl();
            ctl.Init(0, "Shuttle");
            Assert.Equal(2, ctl.GetParamCount("Int_Scale"));
            // Int_Scale holds two values, "1,10"; index 5 is outside the list and gives 1.
            Assert.Equal(10, ctl.GetParamInt("Int_Scale", 1));
            Assert.Equal(1, ctl.GetParamInt("Int_Scale", 5));
            Assert.Equal(-10000, ctl.GetParamInt("Int_Missing"));
            // Index 1 is replaced, turning "1,10" into "1,5"; index 4 is outside the list and
            // leaves it unchanged.
            ctl.SetParamInt("Int_Scale", 5, 1);
            ctl.SetParamInt("Int_Scale", 7, 4);
            Assert.Equal("1,5", ctl.GetParamRaw("Int_Scale"));
            // The empty x field is filled by SetLocation, so "5,,7,8" with location (3,4) reads as
            // 3,4,7,8.
            ctl.SetParamRect("Rect_Window", "5,,7,8");
            ctl.SetLocation(new Point(3, 4));
            Assert.Equal(new Rectangle(3, 4, 7, 8), ctl.GetParamRect("Rect_Window"));
            // A setting that is not a rectangle reads as 1,1,1,1.
            Assert.Equal(new Rectangle(1, 1, 1, 1), ctl.GetParamRect("Str_Module"));
            Assert.Equal("Module", ctl.GetParamName("Str_Module"));
            Assert.Equal(Color.FromArgb(255, 160, 0), ctl.GetParamColor("Color_On"));
        }

        [Fact]
        public void ValuesMapOntoModuleSteps()
        {
            Ui.Run(false, frame =>
            {
                Doc doc = frame.doc;
                ArrayList nTarget = doc.SetTarget(0, 0, 0, 0);
                double[] dHz = { 20, 190, 200, 1950, 2000, 20000 };
                // Step 17 shows 190 Hz and step 18 shows 200 Hz, so each entry pairs a step with
                // its shown value.
                int[] nStep = { 0, 17, 18, 53, 54, 90 };
                for (int i = 0; i < nStep.Length; i++)
                {
                    doc.DatSet("Int_EQF0", nTarget, nStep[i], false, false);
                    Assert.Equal(dHz[i], doc.DatGetUsr("Int_EQF0", nTarget), 6);
                }
                // DatSet returns the step it stored: 500 is clamped to the top step 90 and -3 to
                // 0.
                Assert.Equal(90, doc.DatSet("Int_EQF0", nTarget, 500, false, false));
                Assert.Equal(0, doc.DatSet("Int_EQF0", nTarget, -3, false, false));
                Assert.Equal("Peak", doc.DatGetStr("Int_EQT0", nTarget, 0, false));
                Assert.Equal("0.0dB", doc.DatGetStr("Int_GAN0", nTarget, 1, true));
                // A raw value of 99 written past the range checks reads back as 60.
                doc.dat[0, 0, 0].SetParamRaw("Int_GAN0", "99");
                Assert.Equal(60, doc.DatGet("Int_GAN0", nTarget));

                // typed numbers land on the step at or above them, in every section
                doc.ctl[0].Init(0, "Label");
                doc.ctl[0].SetParamStr("Str_Module", "EQF0");
                string[] strTyped = { "15", "200", "1000", "1010", "20000" };
                // "1000" lands on step 34 and "1010", just above it, on step 35.
                int[] nTyped = { 0, 18, 34, 35, 90 };
                for (int i = 0; i < strTyped.Length; i++)
                {
                    doc.DatSet(0, nTarget, strTyped[i]);
                    Assert.Equal(nTyped[i], doc.DatGet("Int_EQF0", nTarget));
                }
            });
        }

        [Fact]
        public void DeletingKeepsOtherWindowsControls()
        {
            Ui.Run(false, frame =>
            {
                Doc doc = frame.doc;
                // The PEQ window's index is taken before deleting, as window deletion below shifts
                // it.
                int nPEQ = doc.WndIdx("Str_ID", "%WndGraphPEQControls");
                int nCount = doc.nCtlCount;
                // Deleting one control renumbers the others, yet the PEQ window's child IDs must
                // still point to its own controls.
                doc.CtlDelete(1, (int)doc.wnd[1].nChildCtlID[0]);
                Assert.Equal(nCount - 1, doc.nCtlCount);
                Assert.Equal("Band 1", doc.ctl[(int)doc.wnd[nPEQ].nChildCtlID[0]].GetParamStr("Str_Name"));
                doc.WndDelete(1);
                // Window 1 is gone, so every later window moves down one index; this relies on the
                // PEQ window lying after window 1.
                Assert.Equal("%WndGraphPEQControls", doc.wnd[nPEQ - 1].GetParamStr("Str_ID"));
                Assert.Equal("Band 1", doc.ctl[(int)doc.wnd[nPEQ - 1].nChildCtlID[0]].GetParamStr("Str_Name"));
                Assert.Equal(6, doc.wnd[nPEQ - 1].nBtnCount);
            });
        }

        // A datagram with its checksum: the sum of its bytes, 6 bits, from '0' upwards
        static byte[] Datagram(string strBody)
        {
            // The sum wraps in a byte; for a body "AB", 65 + 66 = 131, 131 & 63 = 3, giving the
            // checksum character '3'.
            byte nCS = 0;
            foreach (char c in strBody) nCS += (byte)c;
            // The checksum is the second-to-last byte, before the closing 0x02.
            return Array.ConvertAll((strBody + (char)(0x30 + (nCS & 63)) + "\u0002").ToCharArray(), c => (byte)c);
        }

        static void Receive(Port port, byte[] nData)
        {
            Ui.SetField(port, "bPortSerial", true);
            // Data goes in from index 0, with the read pointer at 0 and the write pointer at its
            // end, as if just received.
            nData.CopyTo((byte[])Ui.Field(port, "nRx"), 0);
            Ui.SetField(port, "nRxRdPtr", 0);
            Ui.SetField(port, "nRxWrPtr", nData.Length);
            // The timer handler is called directly, so the datagram is parsed before this returns.
            Ui.Call(port, "OnTimer0", null, EventArgs.Empty);
        }

        [Fact]
        public void DatagramsOnTheWire()
        {
            Ui.Run(false, frame =>
            {
                Port port = frame.port[0];
                // Marking the port connected lets Send write into nTx without a device.
                port.bConnect = true;
                frame.Send(true, "GAN0", 0, 0, 1, 2, -1, 100);
                byte[] nExpected = Datagram("\u0001W0\u0003GAN0\t0\n1\v2\u00111T\u001f");
                byte[] nTx = (byte[])Ui.Field(port, "nTx");
                // Only the leading bytes of nTx are compared, as the buffer is larger than one
                // datagram.
                Assert.Equal(nExpected, new ArraySegment<byte>(nTx, 0, nExpected.Length));
                port.TxClr();

                // read as a serial port that has nothing to read here, so only nRx counts;
                // a value read back is stored at its address, unless the checksum is wrong;
                // a meter above 255 is taken as 255
                ArrayList nTarget = frame.doc.SetTarget(0, 0, 1, 2);
                byte[] nData = Datagram("\u0001A0\u0003EQF0\t0\n1\v2\u0010X\u001f");
                // Raising the checksum byte by one makes the datagram fail its check.
                nData[nData.Length - 2]++;
                Receive(port, nData);
                Assert.Equal(frame.doc.DatDefault(0, "Int_EQF0"), frame.doc.DatGet("Int_EQF0", nTarget));
                nData[nData.Length - 2]--;
                Receive(port, nData);
                Assert.Equal(40, frame.doc.DatGet("Int_EQF0", nTarget));
                Receive(port, Datagram("\u0001A0\u0003MTR0\t0\n1\v0\u00114\\\u001f"));
                // The meter datagram's target is channel 0, so it is read back there.
                Assert.Equal(255, frame.doc.DatGet("Int_MTR0", frame.doc.SetTarget(0, 0, 1, 0)));
            });
        }
    }
}
