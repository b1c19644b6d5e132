/*
 * Exercises the program's device link end to end against a separate device process on loopback.
 * Each test starts the program through Ui.Run, opens the device window, drives buttons, faders and
 * modal dialogs, and then waits for status text in doc.strStatus or reads values from doc. A value
 * sent to the device is checked by overwriting the local copy and retrieving again, so the
 * assertion can only pass if the device held it. Status steps that come and go within one turn of
 * the message loop are recorded with Ui.Watch and read from Ui.strSeen instead of Ui.Pump.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace XConsole.Tests
{
    // The jobs that talk to the device, against the stand-in on loopback
    public class LinkTests
    {
        /// <summary>
        /// Target list for In1's values, passed to DatGet and DatSet; one static list is reused by
        /// every test in this class.
        /// </summary>
        static ArrayList In1 = new ArrayList { 0, 0, 0, 0 };

        /// <summary>
        /// Reads the program's local copy in frame.doc, so a device value shows here only after it
        /// has been retrieved or sent back by the device.
        /// </summary>
        static int Gain(WndFrame frame)
        {
            return frame.doc.DatGet("Int_GAN0", In1);
        }

        // The device window opened, and its data retrieved from the device
        static WndUsr DevOpen(WndFrame frame)
        {
            WndUsr wnd = Ui.DevOpen(frame);
            // Opening the window is followed by a retrieval; without this wait a test could read
            // local values before the device's arrive.
            Ui.Pump(() => frame.doc.strStatus[0] == "Data Retrieve OK");
            return wnd;
        }

        // Retrieves the device's values again, after the local ones were set to nDat
        static void Retrieve(WndFrame frame, int nDat)
        {
            // The local value is overwritten first so that a later assertion only passes if the
            // device's value replaced it; for example, FaderValueReachesDevice sets 0 here and
            // then expects 70.
            frame.doc.DatSet("Int_GAN0", In1, nDat, false, false);
            frame.port[0].UpSync();
            Ui.Pump(() => frame.doc.strStatus[0] == "Data Retrieve OK");
        }

        /// <summary>
        /// Returns the index in wnd's button array of the button whose Str_Process setting equals
        /// strProcess, ready for BtnSignal; Ui.Ctl throws if no button matches.
        /// </summary>
        static int Btn(WndUsr wnd, string strProcess)
        {
            return Ui.Ctl(wnd, "Button", "Str_Process", strProcess);
        }

        [Fact]
        public void RetrievalShowsProgressThenDeviceData()
        {
            Ui.Run(true, frame =>
            {
                // The watch is set before the window opens, so every status value during the
                // retrieval is kept, including progress text that can vanish inside one DoEvents.
                Ui.Watch(() => frame.doc.strStatus[0]);
                WndUsr wnd = DevOpen(frame);
                Assert.Contains(Ui.strSeen, str => str.StartsWith("Data Retrieve in Progess: "));
                // The device name keeps its padding to 16 characters: "Device" plus 10 spaces.
                Assert.Equal("Device          ", frame.doc.strDevName[0]);
                wnd.Refresh();
                Assert.Equal("Device 1 - Device  -  Program 1  " + new string(' ', 12) + " [Firmware Version 3.01]", wnd.Text);
                // nYear holds only the last two digits of the current year.
                Assert.Equal(DateTime.Now.Year % 100, frame.doc.nYear);
            });
        }

        [Fact]
        public void LinkErrorWhenDeviceFallsSilentAndOkWhenItReturns()
        {
            Ui.Run(false, frame =>
            {
                // two devices, switched on after the program: the refused try is reported, a later one connects
                Ui.Pump(() => frame.doc.strStatus[0] == "TCP Connect CallBack Error");
                // The device process is started on the port the program already tries, so a later
                // attempt succeeds without a restart.
                Ui.DeviceStart(frame.port[0].nIPPort);
                Ui.Pump(() => frame.port[0].bConnect && frame.port[1].bConnect, 30000);
                DevOpen(frame);
                // STOP freezes the process while its sockets stay open, so the ports see silence
                // rather than a closed connection.
                Ui.DeviceSignal("STOP");
                try
                {
                    // half a packet left in the second device's port
                    Ui.Wait(300);
                    // The buffer and its write pointer are reached through reflection by field
                    // name.
                    int nPtr = (int)Ui.Field(frame.port[1], "nRxWrPtr");
                    ((byte[])Ui.Field(frame.port[1], "nRx"))[nPtr] = 1;
                    Ui.SetField(frame.port[1], "nRxWrPtr", nPtr + 1);
                    // Both devices must reach Link Error, with up to 40 s allowed.
                    Ui.Pump(() => frame.doc.strStatus[0] == "Link Error" && frame.doc.strStatus[1] == "Link Error", 40000);
                    // While the link is in error, the meter value reads 0.
                    Assert.Equal(0, frame.doc.DatGet("Int_MTR0", In1));
                }
                finally
                {
                    // Done in finally so the process is not left stopped when an assertion above
                    // fails.
                    Ui.DeviceSignal("CONT");
                }
                Ui.Pump(() => frame.doc.strStatus[0] == "Link OK");
            }, "<Int_DevMax>2</Int_DevMax>");
        }

        [Fact]
        public void SerialPortThatIsNotThereIsReported()
        {
            // With Int_CommType set to 0 the program tries COM1, and the test expects the failure
            // as a message box, with port 0 unconnected.
            Ui.Run(false, frame =>
            {
                Assert.Contains("Serial Port cannot be opened: COM1", Ui.strMessages);
                Assert.False(frame.port[0].bConnect);
            }, "<Int_CommType>0</Int_CommType>");
        }

        [Fact]
        public void BlockedWhileRetrievingAndSending()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = Ui.Wnd(frame, "%WndDev");
                // Each watched value is the status with suffixes for the blocked window and first
                // fader, e.g. "Data Retrieve in Progess: 40% blocked fader blocked".
                Ui.Watch(() => frame.doc.strStatus[0] + (wnd.bBlock ? " blocked" : "") +
                    (wnd.nFaderCount > 0 && wnd.modFader[0].bBlock ? " fader blocked" : ""));
                DevOpen(frame);
                Assert.Contains(Ui.strSeen, str => str.StartsWith("Data Retrieve in Progess: ") && str.EndsWith("% blocked fader blocked"));
                // The last value has no suffix, so both blocks were lifted by the time the
                // retrieval ended.
                Assert.Equal("Data Retrieve OK", Ui.strSeen[Ui.strSeen.Count - 1]);

                // the startup data sent to the device
                Ui.Watch(() => frame.doc.strStatus[0] + (wnd.bBlock ? " blocked" : ""));
                // Queued before the click because the box is modal; OnAnswer gives it to the next
                // message box that appears.
                Ui.AnswerMessage(DialogResult.OK);
                wnd.BtnSignal(Btn(wnd, "%P_RESET"));
                Ui.Pump(() => frame.doc.strStatus[0] == "File Open OK", 30000);
                Assert.Contains(Ui.strSeen, str => str.StartsWith("File Open in Progess: ") && str.EndsWith("% blocked"));
                Assert.False(wnd.bBlock);
            });
        }

        [Fact]
        public void FaderValueReachesDevice()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                // nIO 0 and nCh 0 select In1's GAN0 fader among the window's faders.
                wnd.FaderSignal(Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0), 70);
                // Gives the sent value time to reach the device before the retrieval reads it
                // back.
                Ui.Wait(300);
                Retrieve(frame, 0);
                Assert.Equal(70, Gain(frame));
            });
        }

        [Fact]
        public void MetersFollowDeviceGainAndMute()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                // Ui.Ctl returns the index into modMeter for In1's MTR0 meter.
                ModMeter meter = wnd.modMeter[Ui.Ctl(wnd, "Meter", "Str_Module", "MTR0", 0, 0)];
                // nDat is read through reflection; the wait allows for meter updates arriving from
                // the device.
                Ui.Pump(() => (int)Ui.Field(meter, "nDat") == 212);
                // nIO 0 opens the meter window through In1's strip button.
                WndUsr level = Ui.Child(frame, wnd, "WndMeter", 0);
                Ui.Pump(() => Ui.Name(level.modLabel[0]) == "9.25dBu" && Ui.Name(level.modLabel[1]) == "7.05dBV");
                // Raising the gain to 72 must drive the meter to 255.
                wnd.FaderSignal(Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0), 72);
                Ui.Pump(() => (int)Ui.Field(meter, "nDat") == 255);
                // The mute button for In1 must bring the meter to 0 and the label to its
                // below-range text.
                wnd.BtnSignal(Ui.Ctl(wnd, "Button", "Str_Module", "MUT0", 0, 0));
                Ui.Pump(() => (int)Ui.Field(meter, "nDat") == 0 && Ui.Name(level.modLabel[0]) == "< -41.00dBu");
            });
        }

        [Fact]
        public void ProgramStoredUnderNameIsRecalled()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                // Index 2 is program number 3 in the window title; the answer is taken by the
                // store dialog the click opens.
                Ui.Answer<DlgSetupProg>(dlg => { dlg.comboBoxNum.SelectedIndex = 2; dlg.textBoxName.Text = "Stage"; });
                wnd.BtnSignal(Btn(wnd, "%P_PROGSTORE"));
                // The program name is padded to 12 characters: "Stage" plus 7 spaces.
                Ui.Pump(() => frame.doc.strDevProgName[0, 2] == "Stage       ");
                Ui.Pump(() => frame.doc.strStatus[0] == "Data Retrieve OK");
                // The gain is changed away from the stored 60, so the recall must restore it.
                wnd.FaderSignal(Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0), 10);
                Ui.Answer<DlgSetupProg>(dlg => dlg.comboBoxNum.SelectedIndex = 2);
                wnd.BtnSignal(Btn(wnd, "%P_PROGRECALL"));
                Ui.Pump(() => Gain(frame) == 60 && frame.doc.nProgNum[0] == 2);
                wnd.Refresh();
                Assert.StartsWith("Device 1 - Device  -  Program 3  Stage", wnd.Text);
            });
        }

        [Fact]
        public void AllProgramsUploadAndDownload()
        {
            Ui.Run(true, frame =>
            {
                // The folder is emptied first so the file count below counts only this upload.
                string strFolder = Path.Combine(Ui.strTemp, "upload");
                if (Directory.Exists(strFolder)) Directory.Delete(strFolder, true);
                Directory.CreateDirectory(strFolder);
                WndUsr wnd = DevOpen(frame);
                Ui.Answer<DlgSetupProgAll>(dlg =>
                {
                    ((CheckBox)Ui.Field(dlg, "checkBoxUpload")).Checked = true;
                    ((TextBox)Ui.Field(dlg, "textBoxFolder")).Text = strFolder;
                });
                wnd.BtnSignal(Btn(wnd, "%P_PROGALL"));
                Ui.Pump(() => Ui.strMessages.Contains("Upload Successful"), 60000);
                // The upload writes one XProgram*.xdat file per program, 14 in all.
                Assert.Equal(14, Directory.GetFiles(strFolder, "XProgram*.xdat").Length);

                // program 2 gets a file with In1 at -30 dB, the rest stay
                string strFile = Path.Combine(strFolder, "XProgram02.xdat");
                // The trailing '<' makes the match take the whole value, so only a value of
                // exactly 60 becomes 30.
                File.WriteAllText(strFile, File.ReadAllText(strFile).Replace("<Int_GAN0>60<", "<Int_GAN0>30<"));
                Ui.Answer<DlgSetupProgAll>(dlg =>
                {
                    ((CheckBox)Ui.Field(dlg, "checkBoxDownload")).Checked = true;
                    ((TextBox)Ui.Field(dlg, "textBoxFiles")).Text = "\r\n" + strFile;
                });
                wnd.BtnSignal(Btn(wnd, "%P_PROGALL"));
                Ui.Pump(() => Ui.strMessages.Contains("Download Successful"), 60000);
                // After the download the local gain reads 30.
                Assert.Equal(30, Gain(frame));
                wnd = Ui.Wnd(frame, "%WndDev");
                // The gain is moved to 72 so that recalling program index 1 (Program 2 in the
                // title) must bring back the downloaded 30.
                wnd.FaderSignal(Ui.Ctl(wnd, "Fader", "Str_Module", "GAN0", 0, 0), 72);
                Ui.Wait(300);
                frame.ProgRecall(0, 1);
                Ui.Pump(() => Gain(frame) == 30 && frame.doc.bProg[0]);
                wnd.Refresh();
                // The recalled program's name is taken from the downloaded file's name.
                Assert.StartsWith("Device 1 - Device  -  Program 2  XProgram02", wnd.Text);
            });
        }

        [Fact]
        public void ScheduleShownAndSent()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                Assert.True(frame.doc.bClockEnable);
                Ui.Answer<DlgSetupSchedule>(dlg =>
                {
                    // numClock[2] shows today's day of the month when the dialog opens.
                    Assert.Equal(DateTime.Now.Day, (int)((NumericUpDown[])Ui.Field(dlg, "numClock"))[2].Value);
                    ((NumericUpDown)Ui.Field(dlg, "numSetDays")).Value = 7;
                    ((NumericUpDown[])Ui.Field(dlg, "numRampBypass"))[3].Value = 9;
                });
                wnd.BtnSignal(Btn(wnd, "%P_SCHEDULE"));
                // Local copies are zeroed after the dialog's values have gone out, so the
                // retrieval must bring 7 and 9 back from the device.
                frame.doc.nDevSchedSetDays[0] = 0;
                frame.doc.nDevSchedRampBypass[0, 3] = 0;
                Ui.Wait(500);
                Retrieve(frame, 0);
                Assert.Equal(7, frame.doc.nDevSchedSetDays[0]);
                Assert.Equal(9, frame.doc.nDevSchedRampBypass[0, 3]);
            });
        }

        [Fact]
        public void DeviceSetupSent()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                Ui.Answer<DlgSetupDevice>(dlg =>
                {
                    ((TextBox)Ui.Field(dlg, "textBoxName")).Text = "Stage Left";
                    ((TextBox)Ui.Field(dlg, "textBoxIPAdr")).Text = "10.0.0.5";
                    ((ComboBox)Ui.Field(dlg, "comboBoxPanelNum")).SelectedIndex = 4;
                });
                wnd.BtnSignal(Btn(wnd, "%P_DEVICE"));
                // Same pattern: local values are cleared so the assertions below can only pass
                // from the device's answer.
                frame.doc.strDevName[0] = "";
                frame.doc.nIPAdr[0] = 0;
                frame.doc.nPanelNum = 0;
                Ui.Wait(500);
                Retrieve(frame, 0);
                // "Stage Left" is padded to 16 characters with 6 spaces.
                Assert.Equal("Stage Left      ", frame.doc.strDevName[0]);
                // The address text from the dialog is held as four integers.
                Assert.Equal(new[] { 10, 0, 0, 5 }, frame.doc.nIPAdr);
                Assert.Equal(4, frame.doc.nPanelNum);
            });
        }

        [Fact]
        public void UpgradeThroughBootLoader()
        {
            Ui.Run(true, frame =>
            {
                WndUsr wnd = DevOpen(frame);
                string[] strResult = { "Upgrade Successful. Please turn Device OFF then ON.", "Upgrade Failed" };
                for (int n = 0; n < 2; n++)
                {
                    // Pass 0 writes ID "24", pass 1 writes "25" and expects the upgrade to fail.
                    string strID = n == 0 ? "24" : "25";
                    // The second image is one byte longer; both carry their ID in the two bytes at
                    // 0x7FFFE and 0x7FFFF.
                    byte[] nImage = new byte[0x80000 + n];
                    nImage[0x7FFFE] = (byte)strID[0];
                    nImage[0x7FFFF] = (byte)strID[1];
                    string strFile = Path.Combine(Ui.strTemp, "firmware" + strID + ".img");
                    File.WriteAllBytes(strFile, nImage);
                    // Two Yes answers and a file answer are queued in the order the dialogs are
                    // expected; each answer takes the next dialog it fits.
                    Ui.AnswerMessage(DialogResult.Yes);
                    Ui.AnswerMessage(DialogResult.Yes);
                    Ui.AnswerFile(strFile);
                    // The device window is looked up again on each pass.
                    wnd = Ui.Wnd(frame, "%WndDev");
                    Ui.Watch(() => frame.doc.strStatus[0]);
                    wnd.BtnSignal(Btn(wnd, "%P_UPGRADE"));
                    // bUpgrade is already set when BtnSignal returns, so the upgrade starts inside
                    // the click.
                    Assert.True(frame.port[0].bUpgrade);
                    Ui.Pump(() => !frame.port[0].bUpgrade, 60000);
                    Assert.Equal(strResult[n], frame.doc.strStatus[0]);
                    // A "Programming " status appears only on the first pass.
                    Assert.Equal(n == 0, Ui.strSeen.Exists(str => str.StartsWith("Programming ")));
                }
            });
        }
    }
}
