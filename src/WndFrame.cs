/*
 * The constructor creates the document and loads configuration, modules, design and data for all
 * 32 device numbers, and creates a Port for each device. The ports are opened only in OnLoad.
 * wndUsr follows the document's window order, and callers open windows by their Str_ID string;
 * "%WndComp" names a separate WndComp window. A datagram is built in one shared buffer: SendClear,
 * then SendAdd for each entry of one device, then Send(bool), which adds the checksum and end byte
 * and queues it on that device's port. Configuration and design are saved each time the frame
 * closes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace XConsole
{
    // Main MDI window: loads the startup files, keeps the design windows and a port per
    // device, and builds the datagrams that go to the devices

    public class WndFrame : System.Windows.Forms.Form
    {
        public Doc doc;
        /// <summary>
        /// Entries from doc.nWndCount up stay null until a new window is created.
        /// </summary>
        public WndUsr[] wndUsr = new WndUsr[50];
        /// <summary>
        /// One port per device number 0..31. All are created in the constructor, but only those
        /// below Int_DevMax are opened.
        /// </summary>
        public Port[] port = new Port[32];
        public WndComp wndComp;

        private Sys sys = new Sys();
        private DatInfo datInfo = new DatInfo();
        /// <summary>
        /// Holds one datagram at a time; all entries of one datagram must fit in 20000 bytes.
        /// </summary>
        private byte[] nSendBuf = new byte[20000];
        private int nSendLen;
        /// <summary>
        /// Taken from the first SendAdd after SendClear; the nDev of later entries is not used.
        /// </summary>
        private int nSendDev;
        private MainMenu mainMenu;
        private MenuItem menuItemSetup;
        /// <summary>
        /// Captured in the constructor, which runs on the UI thread, so WndStatus can tell when it
        /// is called from a socket thread.
        /// </summary>
        private Thread threadUI = Thread.CurrentThread;

        public WndFrame()
        {
            InitializeComponent();
            doc = new Doc(this);
            // WndCreateAll comes last because it creates one WndUsr for each of the doc.nWndCount
            // windows of the loaded design.
            doc.XmlConfigOpen(true);
            doc.XmlModulesOpen();
            doc.XmlCADOpen(true);
            for (int nDev = 0; nDev < 32; nDev++)
            {
                // Data is loaded for all 32 device slots, whatever Int_DevMax is set to.
                doc.XmlDatOpen(nDev, true, "");
                port[nDev] = new Port(doc, this, nDev);
            }
            WndCreateAll();
        }

        private void InitializeComponent()
        {
            mainMenu = new MainMenu();
            MenuItem menuFile = mainMenu.MenuItems.Add("&File");
            menuFile.MenuItems.Add("Open &Configuration...", new EventHandler(menuConfigOpen_Click));
            menuFile.MenuItems.Add("Save C&onfiguration...", new EventHandler(menuConfigSave_Click));
            menuFile.MenuItems.Add("-");
            menuFile.MenuItems.Add("Open &Design...", new EventHandler(menuCADOpen_Click));
            menuFile.MenuItems.Add("&Save Design...", new EventHandler(menuCADSave_Click));
            menuFile.MenuItems.Add("-");
            menuFile.MenuItems.Add("E&xit", new EventHandler(menuExit_Click));
            MenuItem menuSetup = mainMenu.MenuItems.Add("&Setup");
            menuItemSetup = menuSetup.MenuItems.Add("Setup &Mode", new EventHandler(menuSetup_Click));
            menuSetup.MenuItems.Add("&New Window", new EventHandler(menuWndNew_Click));

            this.Size = Screen.PrimaryScreen.WorkingArea.Size;
            this.IsMdiContainer = true;
            this.Menu = mainMenu;
            this.Name = "WndFrame";
            this.Text = "XConsole";
            this.StartPosition = FormStartPosition.Manual;
            this.Location = new Point(0, 0);
        }

        protected override void OnLoad(EventArgs e)
        {
            // ports open once the window exists, so that their status reaches it
            byte[] nIPAdr = new byte[4];
            // A missing address element gives -1, which the byte cast turns into 255.
            ArrayList nAdr = doc.config.GetParamIntArray("Int_IPAddress");
            for (int i = 0; i < 4; i++)
            {
                nIPAdr[i] = (byte)sys.GetArrayInt(nAdr, i);
            }
            for (int nDev = 0; nDev < doc.config.GetParamInt("Int_DevMax"); nDev++)
            {
                // Int_CommType 0 opens the serial port; any other value opens TCP/IP, with the
                // same address and port for every device.
                if (doc.config.GetParamInt("Int_CommType") == 0)
                {
                    port[nDev].OpenPort(doc.config.GetParamStr("Str_SerialPort"), doc.config.GetParamInt("Int_SerialBaud"));
                }
                else
                {
                    port[nDev].OpenPort(nIPAdr, doc.config.GetParamInt("Int_IPPort"));
                }
            }
            WndShowStart();
            base.OnLoad(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Both the configuration and the design are saved on every close, including a close
            // started by Exit.
            doc.XmlConfigSave(true);
            doc.XmlCADSave(true);
            base.OnFormClosed(e);
        }

        //-------------------------------------------------------------
        // Windows

        private void WndCreateAll()
        {
            for (int n = 0; n < doc.nWndCount; n++)
            {
                wndUsr[n] = new WndUsr(doc, this, n);
            }
        }

        private void WndShowStart()
        {
            // In setup mode every design window opens with target 0,0,0,0. Otherwise only window 0
            // opens, with all targets -1, and then has ChangeDeviceMax called.
            if (doc.bSetup)
            {
                WndShowAll();
            }
            else if (doc.nWndCount > 0)
            {
                WndShowIdx(0, doc.SetTarget(-1, -1, -1, -1));
                wndUsr[0].ChangeDeviceMax();
            }
        }

        private void WndShowIdx(int n, ArrayList nTarget)
        {
            // a closed window is disposed: a new one takes its place
            if (wndUsr[n].IsDisposed)
            {
                // The replacement keeps index n, so it is built from the same design entry.
                wndUsr[n] = new WndUsr(doc, this, n);
            }
            for (int i = 0; i < 4; i++)
            {
                // The four target numbers are copied; a missing one becomes -1. This class uses
                // the first three as device, I/O and channel.
                wndUsr[n].nTarget[i] = sys.GetArrayInt(nTarget, i);
            }
            // A window that is already visible only refreshes its data for the new target; only a
            // hidden or new window needs Show.
            if (wndUsr[n].Visible)
            {
                wndUsr[n].ModCtlDatUpdate();
            }
            else
            {
                wndUsr[n].Show();
            }
            wndUsr[n].BringToFront();
        }

        public void WndShow(string strID, ArrayList nTarget)
        {
            int nDev = sys.GetArrayInt(nTarget, 0);
            // WndComp is created once and again after it has been closed. It is pointed at the
            // device, I/O and channel in nTarget. Then the design window with ID
            // "%WndCompControls" opens with the same target.
            if (strID == "%WndComp")
            {
                if (wndComp == null || wndComp.IsDisposed)
                {
                    wndComp = new WndComp(doc, this);
                }
                wndComp.nDev = nDev;
                wndComp.nIO = sys.GetArrayInt(nTarget, 1);
                wndComp.nCh = sys.GetArrayInt(nTarget, 2);
                wndComp.Show();
                wndComp.Invalidate();
                WndShow("%WndCompControls", nTarget);
                return;
            }
            int n = doc.WndIdx("Str_ID", strID);
            // An ID that matches no design window is ignored.
            if (n < 0) return;
            WndShowIdx(n, nTarget);
            // nDev is checked for being non-negative before the port is indexed. UpSync runs only
            // for a connected port that is not upgrading and whose bUpsyncPass flag is clear.
            if (strID == "%WndDev" && nDev >= 0 && port[nDev].bConnect && !port[nDev].bUpgrade && !doc.bUpsyncPass[nDev])
            {
                port[nDev].UpSync();
            }
        }

        public void WndClose(string strID)
        {
            if (strID == "%WndComp")
            {
                if (wndComp != null && wndComp.Visible) wndComp.Close();
                return;
            }
            int n = doc.WndIdx("Str_ID", strID);
            // Only a visible window is closed; an unknown ID does nothing.
            if (n >= 0 && wndUsr[n].Visible) wndUsr[n].Close();
        }

        public void WndCloseAll()
        {
            if (wndComp != null && wndComp.Visible) wndComp.Close();
            for (int n = 0; n < doc.nWndCount; n++)
            {
                if (wndUsr[n].Visible) wndUsr[n].Close();
            }
        }

        public void WndShowAll()
        {
            for (int n = 0; n < doc.nWndCount; n++)
            {
                WndShowIdx(n, doc.SetTarget(0, 0, 0, 0));
            }
        }

        public void WndDevOpen(int nDev, bool bOpen)
        {
            // A device window opens with only the device set; I/O, channel and the fourth target
            // are -1.
            if (bOpen) WndShow("%WndDev", doc.SetTarget(nDev, -1, -1, -1));
            else WndClose("%WndDev");
        }

        public void WndClosed(string strID)
        {
            // the buttons that opened the window go off
            for (int n = 0; n < doc.nWndCount; n++)
            {
                for (int m = 0; m < wndUsr[n].nBtnCount; m++)
                {
                    // Buttons are matched through the Str_ChildID of their control. This covers
                    // every window, including hidden ones.
                    if (doc.ctl[wndUsr[n].modBtn[m].nCtlID].GetParamStr("Str_ChildID") == strID)
                    {
                        wndUsr[n].modBtn[m].SetOn(false);
                    }
                }
            }
        }

        //-------------------------------------------------------------
        // Updates

        public void WndDatUpdateAll()
        {
            for (int n = 0; n < doc.nWndCount; n++)
            {
                if (wndUsr[n].Visible) wndUsr[n].ModCtlDatUpdate();
            }
            // wndComp is repainted whether or not it is shown, once it has been created.
            if (wndComp != null) wndComp.Invalidate();
        }

        public void UpdateMeters()
        {
            for (int n = 0; n < doc.nWndCount; n++)
            {
                if (wndUsr[n].Visible) wndUsr[n].UpdateMeters();
            }
        }

        public void WndStatus(int nDev, string str)
        {
            // the socket callbacks of Port call this from their own thread
            if (Thread.CurrentThread != threadUI)
            {
                // BeginInvoke posts the same call to the UI thread and returns at once. The status
                // array and the windows are then changed only on the UI thread, and the socket
                // thread does not wait.
                BeginInvoke(new Action<int, string>(WndStatus), nDev, str);
                return;
            }
            doc.strStatus[nDev] = str;
            WndDatUpdateAll();
        }

        public void Block(int nDev, bool bOn)
        {
            for (int n = 0; n < doc.nWndCount; n++)
            {
                // The block state reaches every window, visible or not.
                wndUsr[n].Block(nDev, bOn);
            }
        }

        //-------------------------------------------------------------
        // Device Traffic: 0x01, 'W' or 'R', device, entries, checksum, 0x02
        // An entry: register, 9 I/O, 10 channel, 11 index, 12 address, 16.. value, 31 store

        public void SendClear()
        {
            nSendLen = 0;
        }

        private void SendAddNum(int nToken, int nNum, int nLen)
        {
            // A negative number is left out together with its token, which is how -1 arguments
            // mean "not given". The nLen digits are written most significant first.
            if (nNum < 0) return;
            nSendBuf[nSendLen++] = (byte)nToken;
            for (int i = nLen - 1; i >= 0; i--)
            {
                nSendBuf[nSendLen++] = sys.ConvNumToAsc(nNum, i);
            }
        }

        public void SendAdd(string strMod, int nDev, int nIO, int nCh, int nAux, int nIdx, int nDat)
        {
            int nLen = 1;
            // Only the first entry after SendClear writes the start byte, the direction and the
            // device. The device is one 6-bit digit, and the 'W' is replaced by Send.
            if (nSendLen == 0)
            {
                nSendDev = nDev;
                nSendBuf[nSendLen++] = 0x01;
                nSendBuf[nSendLen++] = (byte)'W';
                nSendBuf[nSendLen++] = sys.ConvNumToAsc(nDev, 0);
            }
            // The token is the register name's length minus 4, plus 3, so a four-character name
            // gives token 3. The name then follows as raw bytes.
            nSendBuf[nSendLen++] = (byte)(strMod.Length - 4 + 3);
            for (int i = 0; i < strMod.Length; i++)
            {
                nSendBuf[nSendLen++] = (byte)strMod[i];
            }
            // I/O, channel, aux and index each take one 6-bit digit, so each must be 0..63; -1
            // leaves the token out.
            SendAddNum(9, nIO, 1);
            SendAddNum(10, nCh, 1);
            SendAddNum(11, nAux, 1);
            SendAddNum(12, nIdx, 1);
            while ((nDat >> (6 * nLen)) > 0) nLen++;
            SendAddNum(16 + nLen - 1, nDat, nLen);
            nSendBuf[nSendLen++] = 31;
        }

        public void Send(bool bWrite)
        {
            byte nCS = 0;
            // An empty buffer sends nothing.
            if (nSendLen == 0) return;
            // The direction is set only here, so the same entries can go out as a write or a read.
            nSendBuf[1] = (byte)(bWrite ? 'W' : 'R');
            for (int i = 0; i < nSendLen; i++)
            {
                // The byte sum runs from the 0x01 start to the last entry and wraps at 256; only
                // its low 6 bits are sent, as one digit. A sum of 0x1C5 wraps to 0xC5, and its low
                // bits 0x05 go out as 0x35.
                nCS += nSendBuf[i];
            }
            nSendBuf[nSendLen++] = sys.ConvNumToAsc(nCS, 0);
            nSendBuf[nSendLen++] = 0x02;
            // A device number outside 0..31 drops the datagram; the buffer is cleared in both
            // cases.
            if (nSendDev >= 0 && nSendDev < 32) port[nSendDev].TxAdd(nSendBuf, nSendLen);
            SendClear();
        }

        public void Send(bool bWrite, string strMod, int nDev, int nIO, int nCh, int nAux, int nIdx, int nDat)
        {
            // Any entries still pending are discarded, so this always sends a datagram with
            // exactly one entry.
            SendClear();
            SendAdd(strMod, nDev, nIO, nCh, nAux, nIdx, nDat);
            Send(bWrite);
        }

        public void SendStr(string strMod, string str, int nDev, int nLen)
        {
            string strValue = sys.StrEncode(str, nLen);
            SendClear();
            for (int i = 0; i < nLen; i++)
            {
                // Each character becomes its own entry, with its position as aux and its device
                // code as value, all in one write. StrEncode stores code+1, so subtracting 1 sends
                // the plain code: "Hi" with nLen 3 sends 40, 73 and 0.
                SendAdd(strMod, nDev, -1, -1, i, -1, strValue[i] - 1);
            }
            Send(true);
        }

        public void SendAll(int nDev, bool bSync)
        {
            // offline there is no device to end the sync, so none is started
            bSync = bSync && port[nDev].bConnect;
            // DownSync(true) and DownSync(false) come before and after the transfer. Each
            // parameter of each of the 2 I/O sides and 8 channels goes as its own datagram, with
            // one entry per array element and that element's position as aux. Every element must
            // be a boxed int for the cast.
            if (bSync) port[nDev].DownSync(true);
            for (int nIO = 0; nIO < 2; nIO++)
            {
                for (int nCh = 0; nCh < 8; nCh++)
                {
                    Dat dat = doc.dat[nDev, nIO, nCh];
                    for (int i = 0; i < dat.strParam.Count; i++)
                    {
                        ArrayList nDat = dat.GetParamIntArray(i);
                        SendClear();
                        for (int nAux = 0; nAux < nDat.Count; nAux++)
                        {
                            SendAdd(dat.GetParamName(i), nDev, nIO, nCh, nAux, -1, (int)nDat[nAux]);
                        }
                        Send(true);
                    }
                }
            }
            if (bSync) port[nDev].DownSync(false);
        }

        public void ReadMeter(int nDev)
        {
            // A read with no I/O, channel, aux, index or value, so only the meter register and the
            // device are sent.
            Send(false, datInfo.GetModFromTitle("Int_MTR0"), nDev, -1, -1, -1, -1, -1);
        }

        public void ProgRecall(int nDev, int nProg)
        {
            // The program number travels as the entry's value.
            Send(true, "%PR0", nDev, -1, -1, -1, -1, nProg);
        }

        public void ProgStore(int nDev, int nProg)
        {
            Send(true, "%PS0", nDev, -1, -1, -1, -1, nProg);
        }

        public void ProgName(int nDev, int nPos, int nCode)
        {
            string str = port[nDev].strProgNameReg;
            // Positions outside the current program-name string are ignored, and codes outside
            // 0..94 are stored as a space.
            if (nPos >= 0 && nPos < str.Length)
            {
                port[nDev].strProgNameReg = str.Remove(nPos, 1).Insert(nPos, sys.CharDecode(nCode).ToString());
            }
        }

        //-------------------------------------------------------------
        // Menu

        private void menuConfigOpen_Click(object sender, EventArgs e)
        {
            // Windows refresh only when a configuration was actually opened.
            if (doc.XmlConfigOpen(false))
            {
                if (!doc.bSetup && doc.nWndCount > 0) wndUsr[0].ChangeDeviceMax();
                WndDatUpdateAll();
            }
        }

        private void menuConfigSave_Click(object sender, EventArgs e)
        {
            doc.XmlConfigSave(false);
        }

        private void menuCADOpen_Click(object sender, EventArgs e)
        {
            // Windows close before the design is reloaded, and WndCreateAll then replaces the
            // array entries with new windows for the new design.
            WndCloseAll();
            doc.XmlCADOpen(false);
            WndCreateAll();
            WndShowStart();
        }

        private void menuCADSave_Click(object sender, EventArgs e)
        {
            // Only visible windows write their control layout back into the document before it is
            // saved.
            for (int n = 0; n < doc.nWndCount; n++)
            {
                if (wndUsr[n].Visible) wndUsr[n].ModCtlSaveWnd();
            }
            doc.XmlCADSave(false);
        }

        private void menuSetup_Click(object sender, EventArgs e)
        {
            // Every window closes when the mode switches, and WndShowStart reopens the set that
            // belongs to the new mode.
            WndCloseAll();
            doc.bSetup = !doc.bSetup;
            menuItemSetup.Checked = doc.bSetup;
            WndShowStart();
        }

        private void menuWndNew_Click(object sender, EventArgs e)
        {
            if (doc.WndNew())
            {
                // After WndNew succeeds, the new window is the last one, index doc.nWndCount - 1;
                // it gets a window object and opens with target 0,0,0,0.
                wndUsr[doc.nWndCount - 1] = new WndUsr(doc, this, doc.nWndCount - 1);
                WndShowIdx(doc.nWndCount - 1, doc.SetTarget(0, 0, 0, 0));
            }
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
