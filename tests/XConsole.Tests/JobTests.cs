/*
 * Drives the program's windows the way a user would and checks both the values the document stores
 * and the text the windows show. Each test gets a frame from Ui.Run, opens windows through
 * Ui.DevOpen, Ui.Child and button signals, then presses controls by calling their mouse and key
 * handlers by name, reaching private rectangles and methods the same way. Values are read back
 * through Dat from frame.doc, so a check proves what was stored, not only what was drawn. Changes
 * made straight in the document go through Set, whose WndDatUpdateAll refreshes open windows
 * before their labels are read; Ui.Pump waits for changes that arrive later.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace XConsole.Tests
{
    // The jobs that need no device, run as a user runs them: the program started from its
    // startup files, with no device answering
    public class JobTests
    {
        /// <summary>
        /// Targets have four entries: the second picks the side (0 here, 1 in Out1), the third the
        /// channel (the second GAN0 fader reads { 0, 0, 1, 0 }) and the fourth the band (Band 3
        /// reads { 0, 0, 0, 2 }); both lists are static and shared by all tests.
        /// </summary>
        static ArrayList In1 = new ArrayList { 0, 0, 0, 0 };
        static ArrayList Out1 = new ArrayList { 0, 1, 0, 0 };

        /// <summary>
        /// Reads the value from the document rather than from a control, so the checks see what a
        /// control actually wrote.
        /// </summary>
        static int Dat(WndFrame frame, string strTitle, ArrayList nTarget)
        {
            return frame.doc.DatGet(strTitle, nTarget);
        }

        /// <summary>
        /// Writes past the controls, then calls WndDatUpdateAll so open windows redraw and rederive
        /// their labels from the new value; checks on label text after Set depend on that refresh.
        /// </summary>
        static void Set(WndFrame frame, string strTitle, ArrayList nTarget, int nDat)
        {
            frame.doc.DatSet(strTitle, nTarget, nDat, false, false);
            frame.WndDatUpdateAll();
        }

        /// <summary>
        /// Enters text as a user would: the click starts editing, and the Enter key handler, called
        /// by name, commits the typed text.
        /// </summary>
        static void Type(ModLabel label, string str)
        {
            Ui.Click(label, 5, 5);
            label.textBox.Text = str;
            Ui.Call(label, "OnTextKeyDown", label.textBox, new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void StartShowsTheDeviceList()
        {
            Ui.Run(false, frame =>
            {
                // Startup state before any device window opens: 15 modules loaded, and the first
                // user window showing the device list with a 28-pixel client area and its first
                // button named Device 1.
                Assert.Equal(15, frame.doc.nModCount);
                Assert.True(frame.wndUsr[0].Visible);
                Assert.Equal(28, frame.wndUsr[0].ClientSize.Height);
                Assert.Equal("Device 1", Ui.Name(frame.wndUsr[0].modBtn[0]));
            });
        }

        [Fact]
        public void DeviceWindowTitleFillsTarget()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                // The title joins device number, device name and the startup data file, and the
                // firmware version stays empty with no device answering.
                Assert.Equal("Device 1 - DevName  -  File: XStartup_ASP-MG24.xdat [Firmware Version ]", wnd.Text);
                // The trailing pair 0, 1 picks the button of the second input channel, so the PEQ
                // window it opens names In2.
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_ChildID", "%WndGraphPEQControls", 0, 1));
                WndUsr peq = Ui.Wnd(frame, "%WndGraphPEQControls");
                // The title is set after the window opens, so the test waits for it instead of
                // reading it at once.
                Ui.Pump(() => peq.Text == "PEQ - Dev1 In2 Band 1");
            });
        }

        [Fact]
        public void FaderMarkersArrowsAndDrag()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                ModFader fader = wnd.modFader[Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0)];
                // Painted first so that the marker rectangles read next match the fader's current
                // layout.
                fader.Refresh();
                Rectangle rect = (Rectangle)Ui.Field(fader, "rectMax");
                Ui.Click(fader, rect.X + 5, rect.Y + 5);
                // The max marker stores 72 and shows 12.0dB, so a value v reads as v - 60 dB: min
                // shows -60.0dB (value 0), and the null marker stores 60, which is 0 dB.
                Assert.Equal(72, Dat(frame, "Int_GAN0", In1));
                Assert.Equal("12.0dB", fader.strDat);
                rect = (Rectangle)Ui.Field(fader, "rectMin");
                Ui.Click(fader, rect.X + 5, rect.Y + 5);
                Assert.Equal("-60.0dB", fader.strDat);
                rect = (Rectangle)Ui.Field(fader, "rectNull");
                Ui.Click(fader, rect.X + 5, rect.Y + 5);
                Assert.Equal(60, Dat(frame, "Int_GAN0", In1));

                // holding the up arrow steps the value, a drag moves it by the pointer's distance
                fader.Refresh();
                rect = (Rectangle)Ui.Field(fader, "rectUpArrow");
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, rect.Y + rect.Height / 2, 0);
                // Calling OnMouseDown directly does not take mouse capture as a real press does,
                // so capture is set by hand.
                fader.Capture = true;
                Ui.Call(fader, "OnMouseDown", e);
                // Held down, the arrow keeps stepping on its own, so the test waits until the
                // value passes 60 before releasing.
                Ui.Pump(() => Dat(frame, "Int_GAN0", In1) > 60);
                Ui.Call(fader, "OnMouseUp", e);
                // a short press on another fader's arrow steps it once
                ModFader fader2 = wnd.modFader[Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 1)];
                fader2.Refresh();
                rect = (Rectangle)Ui.Field(fader2, "rectDownArrow");
                MouseEventArgs e2 = new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, rect.Y + rect.Height / 2, 0);
                fader2.Capture = true;
                Ui.Call(fader2, "OnMouseDown", e2);
                // Released after 300 ms; the check of 59 shows exactly one step down from the
                // startup value 60.
                Ui.Wait(300);
                Ui.Call(fader2, "OnMouseUp", e2);
                Assert.Equal(59, Dat(frame, "Int_GAN0", new ArrayList { 0, 0, 1, 0 }));
                int nDat = Dat(frame, "Int_GAN0", In1);
                fader.Refresh();
                rect = (Rectangle)Ui.Field(fader, "rectFader");
                // Pos is private; it turns a value into the fader's y pixel, so the press starts
                // at the current value's position and the drag is measured from there.
                int y = (int)typeof(ModFader).GetMethod("Pos", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(fader, new object[] { (double)nDat });
                e = new MouseEventArgs(MouseButtons.Left, 1, rect.X + rect.Width / 2, y, 0);
                fader.Capture = true;
                Ui.Call(fader, "OnMouseDown", e);
                // 16 pixels of a 128-pixel travel are 9 of the 72 steps
                Ui.Call(fader, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, e.X, y - 16, 0));
                // The value stops at the maximum 72, so from 66 the drag gives 72, not 75.
                Ui.Pump(() => Dat(frame, "Int_GAN0", In1) == Math.Min(72, nDat + 9));
                Ui.Call(fader, "OnMouseUp", e);
                // The shown text is the value minus 60 with one decimal, e.g. 72 gives 12.0dB.
                Assert.Equal(Math.Min(72, nDat + 9) - 60 + ".0dB", fader.strDat);
            });
        }

        [Fact]
        public void ShuttleStepsByItsScale()
        {
            Ui.Run(false, frame =>
            {
                // Opens the delay window at index 1, whose value is read at the output target
                // Out1.
                WndUsr delay = Ui.Child(frame, Ui.DevOpen(frame), "%WndDelay", 1);
                ModShuttle shuttle = delay.modShuttle[0];
                shuttle.Refresh();
                // A click at x 56 on the top row stores 48; a click at (5, 35) then stores 47, a
                // single step lower.
                Ui.Click(shuttle, 56, 5);
                Assert.Equal(48, Dat(frame, "Int_DLY0", Out1));
                Ui.Click(shuttle, 5, 35);
                Assert.Equal(47, Dat(frame, "Int_DLY0", Out1));
            });
        }

        [Fact]
        public void MuteButtonTogglesItsModule()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                ModBtn mute = wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Module", "MUT0", 0, 0)];
                Ui.Click(mute, 5, 5);
                // Each click flips the stored value between 1 and 0, and the button's lit state
                // follows it.
                Assert.Equal(1, Dat(frame, "Int_MUT0", In1));
                Assert.True(mute.bOn);
                Ui.Click(mute, 5, 5);
                Assert.Equal(0, Dat(frame, "Int_MUT0", In1));
                Assert.False(mute.bOn);
            });
        }

        [Fact]
        public void LabelStoresTypedValueAndName()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                WndUsr delay = Ui.Child(frame, wnd, "%WndDelay", 1);
                Type(delay.modLabel[0], "1.5");
                // 1.5 maps to step 72, so a step is 1.5 / 72, about 0.02083; typed 0.15 is 7.2
                // steps and is stored as 7.
                Assert.Equal(72, Dat(frame, "Int_DLY0", Out1));
                // 0.15 as step 7 shows it, though its value is 0.1458
                Type(delay.modLabel[0], "0.15");
                Assert.Equal(7, Dat(frame, "Int_DLY0", Out1));
                Type(wnd.modLabel[Ui.Ctl(wnd, "Label", "Str_Module", "NCH0", 0, 0)], "Kick");
                // The name is stored as eight codes, each a character code minus 32 (K is 75,
                // stored as 43), with unused places 0; read back, 0 becomes a space, giving Kick
                // and four spaces.
                Assert.Equal("43,73,67,75,0,0,0,0", frame.doc.dat[0, 0, 0].GetParamRaw("Int_NCH0"));
                Assert.Equal("Kick    ", Ui.Name(wnd.modLabel[Ui.Ctl(wnd, "Label", "Str_Module", "NCH0", 0, 0)]));
            });
        }

        [Fact]
        public void DerivedLabels()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                // The WndStatus text shows in the device window's label whose name is %V_STATUS.
                frame.WndStatus(0, "Checked");
                Assert.Equal("Checked", Ui.Name(wnd.modLabel[Ui.Ctl(wnd, "Label", "Str_Name", "%V_STATUS")]));
                WndUsr delay = Ui.Child(frame, wnd, "%WndDelay", 1);
                Set(frame, "Int_DLY0", Out1, 480);
                // 480 steps of 1.5 / 72 are 10.00 ms; the distance matches 343 m/s, so 10 ms gives
                // 3.43 m.
                Assert.Equal("Delay : 10.00ms (3.43 m)", Ui.Name(delay.modLabel[0]));
                frame.doc.config.SetParamStr("Str_DelayUnit", "ft");
                // A changed config unit needs WndDatUpdateAll before labels show it; 11.24 ft
                // matches 1124 ft/s over 10 ms.
                frame.WndDatUpdateAll();
                Assert.Equal("Delay : 10.00ms (11.24 ft)", Ui.Name(delay.modLabel[0]));
                WndUsr peq = Ui.Child(frame, wnd, "%WndGraphPEQControls", 0);
                // One octave gives Q = sqrt(2) / (2 - 1), about 1.414.
                Assert.Equal("Width : 1.00oct (Q=1.414)", Ui.Name(peq.modLabel[0]));
            });
        }

        [Fact]
        public void ChildWindowsFollowTheirChannelAndBand()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                WndUsr peq = Ui.Child(frame, wnd, "%WndGraphPEQControls", 0);
                ModBtn band3 = peq.modBtn[Ui.Ctl(peq, "Button", "Str_Name", "Band 3")];
                Ui.Click(band3, 5, 5);
                // Bands are counted from 0, so Band 3 sets nEQCtlNum to 2; its button lights and
                // Band 1 goes dark.
                Assert.Equal(2, frame.doc.nEQCtlNum);
                Assert.True(band3.bOn);
                Assert.False(peq.modBtn[Ui.Ctl(peq, "Button", "Str_Name", "Band 1")].bOn);
                // The fader writes to the selected band, hence the band entry 2 in the target.
                peq.FaderSignal(Ui.Ctl(peq, "Fader", "Str_Module", "EQL0"), 40);
                Assert.Equal(40, Dat(frame, "Int_EQL0", new ArrayList { 0, 0, 0, 2 }));
                frame.WndDatUpdateAll();
                // Band 3 now differs from the PEQ reset value 30 and the channel's PEQ button
                // reads 1 PEQ, while the untouched GEQ button reads Bypass.
                Assert.Equal("1 PEQ", Ui.Name(wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Name", "%V_PEQNUM", 0, 0)]));
                Assert.Equal("Bypass", Ui.Name(wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Name", "%V_GEQNUM", 0, 0)]));

                WndUsr xvr = Ui.Child(frame, wnd, "%WndGraphXControls", 1);
                // Crossover type 1 on output channel 1 shows as HP on both the crossover and the
                // PEQ crossover buttons.
                xvr.FaderSignal(Ui.Ctl(xvr, "Fader", "Str_Module", "XRT0"), 1);
                frame.WndDatUpdateAll();
                Assert.Equal("HP", Ui.Name(wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Name", "%V_XVRNUM", 1, 0)]));
                Assert.Equal("HP", Ui.Name(wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Name", "%V_PEQXVRNUM", 1, 0)]));

                WndUsr mix = Ui.Child(frame, wnd, "%WndMix", 1);
                // Channel 1 starts with a point in the first mix slot and none in the second;
                // pressing aux button 1 fills the second.
                Assert.NotEqual(Point.Empty, mix.ptMixStart[0, 0]);
                Assert.Equal(Point.Empty, mix.ptMixStart[0, 1]);
                Ui.Click(mix.modBtn[Ui.Ctl(mix, "Button", "Int_TargetAux", "1", 1, 0)], 5, 5);
                Assert.NotEqual(Point.Empty, mix.ptMixStart[0, 1]);
                Assert.Equal("12", Ui.Name(wnd.modBtn[Ui.Ctl(wnd, "Button", "Str_Name", "%V_MIXNUM", 1, 0)]));

                // the button that opened a window closes it again
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_ChildID", "%WndGraphPEQControls", 0, 0));
                // Hiding happens later, so the test waits for it.
                Ui.Pump(() => !peq.Visible);
            });
        }

        [Fact]
        public void CompressorGraphFollowsThresholdAndKeepsItsPlace()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                Ui.Child(frame, wnd, "%WndComp", 0);
                WndComp comp = frame.wndComp;
                WndUsr controls = Ui.Wnd(frame, "%WndCompControls");
                // Opening the compressor child brings up both the graph window and its controls
                // window, and they appear later, so the test waits for both.
                Ui.Pump(() => comp.Visible && controls.Visible);
                controls.FaderSignal(Ui.Ctl(controls, "Fader", "Str_Module", "CMT0"), 30);
                // DrawToBitmap captures the graph as painted after the threshold change, so single
                // pixels can be checked.
                Bitmap bitmap = new Bitmap(comp.ClientSize.Width, comp.ClientSize.Height);
                comp.DrawToBitmap(bitmap, comp.ClientRectangle);
                Rectangle rect = (Rectangle)Ui.Field(comp, "rectPlot");
                Assert.Equal("Compressor/Limiter Graph - Dev:1 In_Ch:1", comp.Text);
                // the knee of a -10 dB threshold lies halfway along the diagonal, and above it
                // the curve rises by a quarter at the ratio 4:1
                Assert.True(Red(bitmap, rect.Left + rect.Width / 2, rect.Top + rect.Height / 2));
                // Right is exclusive, so Right - 1 is the last column; from the knee the input
                // covers half the plot, and a quarter of that is an eighth of the height above the
                // middle.
                Assert.True(Red(bitmap, rect.Right - 1, rect.Top + rect.Height / 2 - rect.Height / 8));

                comp.Location = new Point(40, 50);
                // Closing the graph also hides the controls window and stores the graph's position
                // in the config entry Rect_WndComp.
                comp.Close();
                Ui.Pump(() => !controls.Visible);
                Assert.Equal(new Point(40, 50), frame.doc.config.GetParamRect("Rect_WndComp").Location);
            });
        }

        /// <summary>
        /// Looks for pure red in the 3x3 block around (x, y), allowing one pixel of rounding; ARGB
        /// values are compared because a Color from GetPixel is not equal to the named Color.Red.
        /// The point must lie at least one pixel inside the bitmap, or GetPixel throws.
        /// </summary>
        static bool Red(Bitmap bitmap, int x, int y)
        {
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (bitmap.GetPixel(x + i, y + j).ToArgb() == Color.Red.ToArgb()) return true;
                }
            }
            return false;
        }

        [Fact]
        public void ResetsRestoreDefaults()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                // Same entries as In1 but its own list; the fourth entry 0 is band 1.
                ArrayList In1Band1 = new ArrayList { 0, 0, 0, 0 };
                WndUsr peq = Ui.Child(frame, wnd, "%WndGraphPEQControls", 0);
                Set(frame, "Int_EQL0", In1Band1, 40);
                peq.BtnSignal(Ui.Ctl(peq, "Button", "Str_Process", "%P_PEQRESET"));
                // Each reset restores its own default: PEQ level 30, GEQ level 24, crossover type
                // 0 and compressor threshold 60.
                Assert.Equal(30, Dat(frame, "Int_EQL0", In1Band1));
                WndUsr geq = Ui.Child(frame, wnd, "%WndGraphGEQControls", 0);
                Set(frame, "Int_EQL1", In1Band1, 40);
                geq.BtnSignal(Ui.Ctl(geq, "Button", "Str_Process", "%P_GEQRESET"));
                Assert.Equal(24, Dat(frame, "Int_EQL1", In1Band1));
                WndUsr xvr = Ui.Child(frame, wnd, "%WndGraphXControls", 1);
                Set(frame, "Int_XRT0", Out1, 2);
                xvr.BtnSignal(Ui.Ctl(xvr, "Button", "Str_Process", "%P_XVRRESET"));
                Assert.Equal(0, Dat(frame, "Int_XRT0", Out1));
                Ui.Child(frame, wnd, "%WndComp", 0);
                WndUsr comp = Ui.Wnd(frame, "%WndCompControls");
                Ui.Pump(() => comp.Visible);
                Set(frame, "Int_CMT0", In1, 10);
                comp.BtnSignal(Ui.Ctl(comp, "Button", "Str_Process", "%P_COMPRESET"));
                Assert.Equal(60, Dat(frame, "Int_CMT0", In1));

                Set(frame, "Int_GAN0", In1, 10);
                // The full reset asks for confirmation, so the OK answer is queued before the
                // press; the question comes during BtnSignal.
                Ui.AnswerMessage(DialogResult.OK);
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Process", "%P_RESET"));
                Assert.Equal(60, Dat(frame, "Int_GAN0", In1));
            });
        }

        [Fact]
        public void DataFilesSaveAndOpen()
        {
            Ui.Run(false, frame =>
            {
                string strFile = Path.Combine(Ui.strTemp, "saved.xdat");
                // Deleted first so that the Exists check proves the save wrote the file;
                // File.Delete does nothing when the file is missing.
                File.Delete(strFile);
                WndUsr wnd = Ui.DevOpen(frame);
                Set(frame, "Int_GAN0", In1, 50);
                // Answers the file dialog the button opens, so it must be set before the press.
                Ui.AnswerFile(strFile);
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Process", "%P_FILESAVE"));
                Assert.True(File.Exists(strFile));
                // Repainted so that the title picks up the new file name.
                wnd.Refresh();
                Assert.Contains("File: saved.xdat", wnd.Text);
                Set(frame, "Int_GAN0", In1, 10);
                Ui.AnswerFile(strFile);
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Process", "%P_FILEOPEN"));
                // Opening brings back the saved 50 over the later 10, shown as 50 - 60 = -10.0dB,
                // and records the file name in strFileName[0].
                Assert.Equal(50, Dat(frame, "Int_GAN0", In1));
                Assert.Equal("-10.0dB", wnd.modFader[Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0)].strDat);
                Assert.Equal("saved.xdat", frame.doc.strFileName[0]);
            });
        }

        [Fact]
        public void OemImportLoadsPartnerFile()
        {
            Ui.Run(false, frame =>
            {
                string strFile = Path.Combine(Ui.strTemp, "partner.xdat");
                string str = File.ReadAllText(Path.Combine(Ui.strBin, "XStartup_ASP-MG24.xdat"));
                // 13 is the length of <Int_GAN0>60<, so the copy swaps 60 for 30 and keeps the
                // rest; if the tag is not found, n is -1 and Substring throws.
                int n = str.IndexOf("<Int_GAN0>60<");
                File.WriteAllText(strFile, str.Substring(0, n) + "<Int_GAN0>30<" + str.Substring(n + 13));
                WndUsr wnd = Ui.DevOpen(frame);
                Ui.AnswerFile(strFile);
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Process", "%P_ATLASIMPORT"));
                // The imported partner file replaces the startup value 60 with its 30.
                Assert.Equal(30, Dat(frame, "Int_GAN0", In1));
            });
        }

        [Fact]
        public void DeviceFunctionsRefusedOffline()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = Ui.DevOpen(frame);
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Process", "%P_PROGRECALL"));
                // The refusal arrives as a message collected in Ui.strMessages, so the test waits
                // for its text.
                Ui.Pump(() => Ui.strMessages.Contains("Function not available in Offline Mode"));
            });
        }
    }
}
