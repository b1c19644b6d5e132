/*
 * Drives setup mode through the frame's private menu handlers, module context menus and mouse
 * events called by reflection, then checks the design held in frame.doc and the modules'
 * positions. Each dialog a click opens is answered by a Ui.Answer call queued before the click.
 * The last two tests start and stop the program themselves to check that a saved design or
 * configuration ends up in the startup files written when the program closes and is read back by a
 * later start.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace XConsole.Tests
{
    // Setup mode, and the design and configuration files
    public class SetupTests
    {
        static void Menu(WndFrame frame, string strHandler)
        {
            // The handler is private, so it is called by name with a null sender.
            Ui.Call(frame, strHandler, null, EventArgs.Empty);
        }

        static WndUsr SetupMode(WndFrame frame)
        {
            Menu(frame, "menuSetup_Click");
            WndUsr wnd = Ui.Wnd(frame, "%WndDelay");
            // Waits until both the delay window and the device list are shown.
            Ui.Pump(() => wnd.Visible && frame.wndUsr[0].Visible);
            return wnd;
        }

        /// <summary>
        /// Presses at (5,5) and releases at the offset; for dx 20, dy 10 the mouse ends at (25,15)
        /// and the control moves by (20,10).
        /// </summary>
        static void Drag(Control control, int dx, int dy)
        {
            control.Capture = true;
            Ui.Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
            Ui.Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, 5 + dx, 5 + dy, 0));
            Ui.Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5 + dx, 5 + dy, 0));
        }

        static void CtlMenu(ModBase mod, int nItem)
        {
            ((ContextMenu)Ui.Field(mod, "contextMenu")).MenuItems[nItem].PerformClick();
        }

        // A fader for In2's gain, 60 by 100, added to the delay window and moved to 20,10
        static ModFader FaderAdd(WndUsr wnd)
        {
            // Menu item 3 adds a fader, the window's second.
            wnd.menuItem[3].PerformClick();
            Assert.Equal(2, wnd.nFaderCount);
            Ui.Answer<DlgSetupControl>(dlg =>
            {
                // The window rectangle starts at 0,0 so the drag below alone sets the final
                // position.
                dlg.textBoxWnd.Text = "0,0,60,100";
                dlg.comboBoxMod.Text = "GAN0";
                dlg.comboBoxIO.SelectedIndex = 1;
                dlg.comboBoxCh.SelectedIndex = 2;
                dlg.comboBoxAux.SelectedIndex = 1;
            });
            // Item 0 of the new fader's context menu opens the settings dialog answered above.
            CtlMenu(wnd.modFader[1], 0);
            Drag(wnd.modFader[1], 20, 10);
            return wnd.modFader[1];
        }

        [Fact]
        public void ControlsAddedSetMovedCopiedAndDeleted()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = SetupMode(frame);
                // In setup mode every window of the design is shown.
                Assert.Equal(frame.doc.nWndCount, Array.FindAll(frame.wndUsr, w => w != null && w.Visible).Length);
                ModFader fader = FaderAdd(wnd);
                Ctl ctl = frame.doc.ctl[fader.nCtlID];
                Assert.Equal("GAN0", ctl.GetParamStr("Str_Module"));
                Assert.Equal(new Rectangle(20, 10, 60, 100), ctl.GetParamRect("Rect_Window"));
                Assert.Equal(new Point(20, 10), fader.Location);

                // Context item 2 and window item 8 together give a third fader with the same
                // module.
                CtlMenu(fader, 2);
                wnd.menuItem[8].PerformClick();
                Assert.Equal(3, wnd.nFaderCount);
                Assert.Equal("GAN0", frame.doc.ctl[wnd.modFader[2].nCtlID].GetParamStr("Str_Module"));
                // Context item 3 removes that fader again.
                CtlMenu(wnd.modFader[2], 3);
                Assert.Equal(2, wnd.nFaderCount);
                // Items 2, 4, 5 and 6 each add a control, giving the counts below.
                foreach (int n in new[] { 2, 4, 5, 6 })
                {
                    wnd.menuItem[n].PerformClick();
                }
                Assert.Equal(new[] { 1, 2, 2, 1, 2 }, new[] { wnd.nBtnCount, wnd.nFaderCount, wnd.nShuttleCount, wnd.nMeterCount, wnd.nLabelCount });

                // a name that holds a colon, and a length left empty
                Ui.Answer<DlgSetupControl>(dlg => { dlg.textBox1.Text = "Time: 10"; dlg.textBox2.Text = ""; });
                CtlMenu(wnd.modLabel[1], 0);
                // The name is kept whole, colon included.
                Assert.Equal("Time: 10", frame.doc.ctl[wnd.modLabel[1].nCtlID].GetParamStr("Str_Name"));
            });
        }

        [Fact]
        public void SelectedButtonsMoveTogether()
        {
            Ui.Run(false, frame =>
            {
                SetupMode(frame);
                WndUsr wnd = Ui.Wnd(frame, "%WndDev");
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
                // A drag on the window's background from (0,0) to (140,20) selects the buttons
                // inside that area, here buttons 0 and 1 but not 2.
                Ui.Call(wnd, "OnMouseDown", e);
                Ui.Call(wnd, "OnMouseMove", wnd, new MouseEventArgs(MouseButtons.Left, 1, 140, 20, 0));
                Ui.Call(wnd, "OnMouseUp", wnd, new MouseEventArgs(MouseButtons.Left, 1, 140, 20, 0));
                Assert.True(wnd.modBtn[0].bSelect && wnd.modBtn[1].bSelect && !wnd.modBtn[2].bSelect);
                // Dragging one selected button moves every selected one: button 0 goes from (4,4)
                // to (14,44), button 1 from (72,4) to (82,44).
                Drag(wnd.modBtn[1], 10, 40);
                Assert.Equal(new Point(14, 44), wnd.modBtn[0].Location);
                Assert.Equal("82,44,66,22", frame.doc.ctl[wnd.modBtn[1].nCtlID].GetParamRaw("Rect_Window"));
                Assert.Equal(new Point(140, 4), wnd.modBtn[2].Location);
                // The selection is cleared once the drag ends.
                Assert.False(wnd.modBtn[0].bSelect);
            });
        }

        [Fact]
        public void WindowsSetNewCopiedAndDeleted()
        {
            Ui.Run(false, frame =>
            {
                WndUsr wnd = SetupMode(frame);
                Ui.Answer<DlgSetupUsrWnd>(dlg =>
                {
                    ((TextBox)Ui.Field(dlg, "textBoxName")).Text = "Delay Out";
                    ((TextBox)Ui.Field(dlg, "textBoxWnd")).Text = "100,120,400,140";
                });
                wnd.menuItem[0].PerformClick();
                Assert.Equal("Delay Out", frame.doc.wnd[wnd.nWndID].GetParamStr("Str_Name"));
                Assert.Equal(new Rectangle(100, 120, 400, 140), frame.doc.wnd[wnd.nWndID].GetParamRect("Rect_Window"));

                // Item 9 copies the window's controls to the clipboard, faders first.
                wnd.menuItem[9].PerformClick();
                Assert.Equal("Fader", ((ArrayList)Clipboard.GetDataObject().GetData("ASP-MG24"))[0]);
                int nCount = frame.doc.nWndCount;
                Menu(frame, "menuWndNew_Click");
                Assert.Equal(nCount + 1, frame.doc.nWndCount);
                // The new window is appended, so its index equals the old count.
                WndUsr wndNew = frame.wndUsr[nCount];
                Ui.Pump(() => wndNew.Visible);
                // Item 8 pastes the copied controls into the new window.
                wndNew.menuItem[8].PerformClick();
                Assert.Equal(new[] { 0, 1, 1, 0, 1 }, new[] { wndNew.nBtnCount, wndNew.nFaderCount, wndNew.nShuttleCount, wndNew.nMeterCount, wndNew.nLabelCount });
                for (int n = 0; n < 3; n++)
                {
                    // Each pasted control has exactly the same settings text as its source.
                    Assert.Equal(frame.doc.ctl[(int)frame.doc.wnd[wnd.nWndID].nChildCtlID[n]].strParam, frame.doc.ctl[(int)frame.doc.wnd[wndNew.nWndID].nChildCtlID[n]].strParam);
                }
                Assert.Equal(new Point(4, 94), wndNew.modLabel[0].Location);
                // The Yes answer confirms the window deletion asked by item 10.
                Ui.AnswerMessage(DialogResult.Yes);
                wndNew.menuItem[10].PerformClick();
                Assert.Equal(nCount, frame.doc.nWndCount);
                // After deletion the previous window is shown and the deleted one hidden.
                Ui.Pump(() => !wndNew.Visible && frame.wndUsr[nCount - 1].Visible);
            });
        }

        [Fact]
        public void DesignSavedAndOpenedAgain()
        {
            Ui.Run(() =>
            {
                string strFile = Path.Combine(Ui.strTemp, "design.xcad");
                // Deleted first so the save has to create the file.
                File.Delete(strFile);
                WndFrame frame = Ui.Start(false);
                FaderAdd(SetupMode(frame));
                Ui.AnswerFile(strFile);
                Menu(frame, "menuCADSave_Click");
                Ui.Stop(frame);
                // After the program closes, the startup design file holds the dragged fader's
                // rectangle.
                Assert.Contains("<Rect_Window>20,10,60,100</Rect_Window>", File.ReadAllText(Path.Combine(Ui.strBin, "XStartup_ASP-MG24.xcad")));

                // a file that is no design leaves none, which is saved at exit and started with
                frame = Ui.Start(false);
                string strWrong = Path.Combine(Ui.strTemp, "wrong.xcad");
                // A configuration file is offered as a design to provoke the error.
                File.Copy(Path.Combine(Ui.strBin, "XStartup.xcfg"), strWrong, true);
                Ui.AnswerFile(strWrong);
                Menu(frame, "menuCADOpen_Click");
                Assert.Contains("CAD Design File Error!", Ui.strMessages);
                Ui.Stop(frame);
                // A bare WndFrame, not Ui.Start, so the startup files left by the last close are
                // used as they are, not refreshed.
                frame = new WndFrame();
                try
                {
                    frame.Show();
                    Ui.Wait(300);
                    Assert.Empty(Ui.errors);
                    // That startup design holds no windows after the failed open.
                    Assert.Equal(0, frame.doc.nWndCount);
                    Assert.Empty(frame.MdiChildren);
                    Ui.AnswerFile(strFile);
                    Menu(frame, "menuCADOpen_Click");
                    // nIO 1 opens the delay window through Out1's strip button.
                    WndUsr wnd = Ui.Child(frame, Ui.DevOpen(frame), "%WndDelay", 1);
                    Assert.Equal(new Point(20, 10), wnd.modFader[1].Location);
                    wnd.FaderSignal(1, 70);
                    // Fader index 1 is the one FaderAdd created, targeting 0,0,1,0.
                    Assert.Equal(70, frame.doc.DatGet("Int_GAN0", new ArrayList { 0, 0, 1, 0 }));
                }
                finally
                {
                    Ui.Stop(frame);
                }
            });
        }

        [Fact]
        public void ConfigurationSavedAndOpenedAgain()
        {
            Ui.Run(() =>
            {
                string strFile = Path.Combine(Ui.strTemp, "config.xcfg");
                File.Delete(strFile);
                WndFrame frame = Ui.Start(false);
                frame.doc.config.SetParamStr("Str_DelayUnit", "ft");
                Ui.AnswerFile(strFile);
                Menu(frame, "menuConfigSave_Click");
                Ui.Stop(frame);
                // Closing the program writes the changed configuration into the startup file.
                Assert.Contains("<Str_DelayUnit>ft</Str_DelayUnit>", File.ReadAllText(Path.Combine(Ui.strBin, "XStartup.xcfg")));

                frame = Ui.Start(false);
                try
                {
                    // Ui.Start copies fresh startup files first, so the unit is back to "m" until
                    // the saved file is opened.
                    Assert.Equal("m", frame.doc.config.GetParamStr("Str_DelayUnit"));
                    Ui.AnswerFile(strFile);
                    Menu(frame, "menuConfigOpen_Click");
                    Assert.Equal("ft", frame.doc.config.GetParamStr("Str_DelayUnit"));
                }
                finally
                {
                    Ui.Stop(frame);
                }
            });
        }
    }
}
