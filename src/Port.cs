/*
 * Runs one device link over a serial port or a TCP socket, passing bytes through two 20000-byte
 * ring buffers: TxAdd and Tx queue outgoing frames, and PortRx appends incoming bytes. A 20 ms
 * timer, OnTimer0, reconnects the socket, sends one queued frame per reply or per 10 s timeout,
 * polls meters when idle, and parses up to ten received frames into Doc and into this form's
 * register strings. The same timer runs a firmware upgrade that streams a file in blocks, while a
 * second timer, OnTimer1, uploads or downloads 14 programs. Both state machines keep their step in
 * nMode and their countdown in nModeTime, set through ModeSet.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace XConsole
{
    /// <summary>
    /// Derives from Form so that its designer container owns the two timers and the serial port;
    /// closing the form closes both transports through OnClose.
    /// </summary>
    public class Port : System.Windows.Forms.Form
    {
        /// <summary>
        /// Size of the upgrade image buffer nFile; Upgrade copies at most this many bytes of the
        /// file and fills the rest.
        /// </summary>
        private const int nFileSize = 524288;
        /// <summary>
        /// File offset of the two characters that Upgrade turns into nDevID with sys.HexToNum; the
        /// seek is done in the file itself, not in nFile.
        /// </summary>
        private const int nDevIDAdr = 0x7FFFE;
        /// <summary>
        /// Number of blocks the upgrade sends; at nFileBlockSize 0x802 (2050) bytes each, 128 ×
        /// 2050 = 262400 bytes of nFile are sent, inside nFileSize.
        /// </summary>
        private const int nBlockMax = 128;
        /// <summary>
        /// Bytes per upgrade block; also the size of OnTimer0's scratch buffer nBuf, which is why
        /// received number fields of up to 15 characters fit in it.
        /// </summary>
        private const int nFileBlockSize = 0x802;
        private Doc doc;
        private WndFrame parent;
        private Sys sys = new Sys();
        private DatInfo datInfo = new DatInfo();
        /// <summary>
        /// Transmit ring. nTxRdPtr is the next byte to send and nTxWrPtr the next free slot; equal
        /// pointers mean empty, so at most 19999 bytes can be queued.
        /// </summary>
        private byte[] nTx = new byte[20000];
        /// <summary>
        /// Receive ring, filled by PortRx and consumed through RxPeek, RxEat and RxControl under
        /// the same equal-means-empty rule.
        /// </summary>
        private byte[] nRx = new byte[20000];
        /// <summary>
        /// Device number this port serves; WndStatus always reports under it.
        /// </summary>
        private int nDev;
        /// <summary>
        /// Selects the transport that PortRx and PortTx use; whichever OpenPort overload runs sets
        /// it.
        /// </summary>
        private bool bPortSerial = true;
        /// <summary>
        /// Recreated on each SocketConnect call; ClosePort closes whichever instance is current.
        /// </summary>
        private System.Net.Sockets.Socket portSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        private int nTxWrPtr;
        private int nTxRdPtr;
        private int nRxWrPtr;
        private int nRxRdPtr;
        /// <summary>
        /// Set when 10 s pass without a reply; cleared, with a Link OK status, when the next
        /// frame-closing byte 2 is received.
        /// </summary>
        private bool bCommError;
        /// <summary>
        /// True once a frame end has been received since the last send, which allows OnTimer0 to
        /// send the next queued frame; it starts true so the first frame goes out at once.
        /// </summary>
        private bool bCommActive = true;
        /// <summary>
        /// Ticks of timer0 since the last send window, capped at nSecTick * 10, which is 500 ticks
        /// or 10 s at 20 ms.
        /// </summary>
        private int nTimerCtr;
        private System.Windows.Forms.Timer timer0;
        public int nTimerStatus;
        /// <summary>
        /// True while the transport is usable; TxAdd drops frames while it is false, and for TCP
        /// OnTimer0 copies Socket.Connected into it on every tick.
        /// </summary>
        public bool bConnect;
        /// <summary>
        /// Counts send windows with nothing sent, so meters are polled only while the queue is
        /// idle.
        /// </summary>
        private int nMeterCtr;
        /// <summary>
        /// Register strings that OnTimer0 rebuilds one character at a time from %NV0, %ND0, %PN0
        /// and %LP0 frames and copies into Doc when the frame ends.
        /// </summary>
        public String strDevVerReg = "";
        public String strDevNameReg = "";
        public String strProgNameReg = "";
        public String strLockPasswordReg = "";
        /// <summary>
        /// IPv4 address as four bytes, and port, of the TCP device; every reconnect reuses them.
        /// </summary>
        public byte[] nIPAdr = new byte[4];
        public int nIPPort;
        /// <summary>
        /// True while an asynchronous connect is pending, so OnTimer0 does not start a second one.
        /// </summary>
        private bool bSocketTrying = false;
        /// <summary>
        /// Ticks waited before a reconnect attempt; 500 ticks of 20 ms is 10 s.
        /// </summary>
        private int nTimerSocketRetry = 0;
        /// <summary>
        /// Set during sync, upload and download; it suppresses meter polling and display refreshes
        /// and turns incoming frame ends into progress messages.
        /// </summary>
        private bool bBlock;
        /// <summary>
        /// Transfer flags: nLoadProg is the 0-based program index (0 to 13), and the pass flags are
        /// set by OnTimer0 when the device answers the step OnTimer1 is waiting on.
        /// </summary>
        private bool bUpload;
        private bool bDownload;
        private int nLoadProg;
        private bool bUploadPass;
        private bool bDownloadPass;
        /// <summary>
        /// Folder that Upload saves each program file into.
        /// </summary>
        private String strUploadFolder = "";
        /// <summary>
        /// Fourteen program file paths for Download, one per program; an empty string skips that
        /// program.
        /// </summary>
        private String[] strDownloadFileList = new String[14];
        /// <summary>
        /// Frames received during a sync, used for the percentage OnTimer0 shows.
        /// </summary>
        private int nSyncCtr;
        /// <summary>
        /// Chooses the progress divisor and the status text: true for a data retrieve (UpSync),
        /// false for a file open (DownSync).
        /// </summary>
        private bool bUpSync = true;
        /// <summary>
        /// While true, OnTimer0 runs only the upgrade state machine and skips normal frame traffic.
        /// </summary>
        public bool bUpgrade;
        /// <summary>
        /// Index of the next upgrade block, from 0 to nBlockMax - 1.
        /// </summary>
        private int nBlock;
        /// <summary>
        /// Value sent as one char between byte 2 and byte 3 in the upgrade handshake.
        /// </summary>
        private int nDevID;
        private System.IO.Ports.SerialPort portSerial;
        private System.Windows.Forms.Timer timer1;
        /// <summary>
        /// Step of each state machine: index 0 for the upgrade on timer0, index 1 for upload and
        /// download on timer1.
        /// </summary>
        private int[] nMode = new int[2];
        /// <summary>
        /// Ticks left before the current step times out, counted down once per tick of the matching
        /// timer; 0 means expired, or no limit for steps that do not test it.
        /// </summary>
        private int[] nModeTime = new int[2];
        /// <summary>
        /// Upgrade image; bytes past the end of the file keep the fill value Upgrade writes first.
        /// </summary>
        private byte[] nFile = new byte[nFileSize];
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Stores the owner objects and pads strProgNameReg to twelve spaces, so program-name
        /// characters from %PN0 frames replace positions 0 to 11 instead of growing the string.
        /// Nothing is opened here; an OpenPort call starts timer0.
        /// </summary>
        public Port(Doc _doc, WndFrame _parent, int _nDev)
        {
            doc = _doc;
            parent = _parent;
            nDev = _nDev;
            int i;
            for (i = 0; i < 2; i++)
            {
                nMode[i] = 0;
                nModeTime[i] = 0;
            };

            for (i = 0; i < 12; i++)
            {
                strProgNameReg = strProgNameReg + " ";
            };

            InitializeComponent();
        }

        /// <summary>
        /// Disposing the container also disposes both timers and the serial port.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            };
            base.Dispose(disposing);
        }

        /// <summary>
        /// timer0 ticks every 20 ms and runs the link; timer1 starts at 1000 ms, and Upload and
        /// Download set its interval before they start it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer0 = new System.Windows.Forms.Timer(this.components);
            this.portSerial = new System.IO.Ports.SerialPort(this.components);
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // timer0
            // 
            this.timer0.Interval = 20;
            this.timer0.Tick += new System.EventHandler(this.OnTimer0);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.OnTimer1);
            // 
            // Port
            // 
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Name = "Port";
            this.FormClosed += new FormClosedEventHandler(this.OnClose);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Opens the named port at 8 data bits, no parity, two stop bits and no handshake, but only
        /// if SerialPort.GetPortNames lists that name. On success it sets bConnect and starts
        /// timer0. If no listed port of that name opens, the loop runs past the end, timer0 is
        /// stopped, a message box is shown and false is returned.
        /// </summary>
        public bool OpenPort(string strPort, int nBaud)
        {
            bPortSerial = true;
            int i;
            String[] ports = SerialPort.GetPortNames();
            for (i = 0; i < ports.Length; i++)
            {
                if (ports[i] == strPort)
                {
                    portSerial.PortName = strPort;
                    portSerial.BaudRate = nBaud;
                    portSerial.DataBits = 8;
                    portSerial.Parity = Parity.None;
                    portSerial.StopBits = StopBits.Two;
                    portSerial.Handshake = Handshake.None;
                    portSerial.ReadBufferSize = 4096;
                    try
                    {
                        portSerial.Open();
                    }
                    catch
                    {
                        continue;
                    };
                    bConnect = true;
                    timer0.Start();
                    break;
                };
            };

            if (i >= ports.Length)
            {
                timer0.Stop();
                MessageBox.Show("Serial Port cannot be opened: " + strPort);
                return false;
            };
            return true;
        }

        /// <summary>
        /// Switches the port to TCP: copies the first four bytes of nAdr as the IPv4 address,
        /// begins an asynchronous connect and starts timer0, which sets bConnect once the socket
        /// reports Connected. It returns before the connect completes, and nAdr needs at least four
        /// elements.
        /// </summary>
        public void OpenPort(byte[] nAdr, int nPort)
        {
            for (int i = 0; i < nIPAdr.Length; i++)
            {
                nIPAdr[i] = nAdr[i];
            };
            nIPPort = nPort;
            bPortSerial = false;
            SocketConnect();
            timer0.Start();
        }

        /// <summary>
        /// Each attempt creates a fresh socket and begins an asynchronous connect to nIPAdr and
        /// nIPPort. bSocketTrying stays true until SocketConnectCallback runs, so OnTimer0 does not
        /// overlap attempts. Only exceptions thrown while starting the connect reach the message
        /// box.
        /// </summary>
        public void SocketConnect()
        {
            try
            {
                bSocketTrying = true;
                portSocket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                portSocket.BeginConnect(new IPAddress(nIPAdr), nIPPort, new AsyncCallback(SocketConnectCallback), portSocket);
            }
            catch
            {
                MessageBox.Show("TCP Connect Error", "Error");
            }
        }

        /// <summary>
        /// Called when the connect attempt ends; EndConnect throws if it failed, and that case is
        /// reported as status. Success needs no action here because OnTimer0 checks
        /// Socket.Connected on every tick.
        /// </summary>
        private void SocketConnectCallback(IAsyncResult ar)
        {
            bSocketTrying = false;
            try
            {
                Socket socket = (Socket)ar.AsyncState;
                socket.EndConnect(ar);
            }
            catch
            {
                parent.WndStatus(nDev, "TCP Connect CallBack Error");
            }
        }

        /// <summary>
        /// Closes both transports, whichever one is in use.
        /// </summary>
        public void ClosePort()
        {
            portSerial.Close();
            portSocket.Close();
        }

        /// <summary>
        /// Moves up to 500 waiting bytes from the active transport into the receive ring. For
        /// serial, read exceptions are caught and ignored.
        /// </summary>
        private void PortRx()
        {
            byte[] nBuf = new byte[500];
            int i;
            int nSize = 0;
            if (bPortSerial)
            {
                try
                {
                    nSize = portSerial.BytesToRead;
                    if (nSize > 500)
                    {
                        nSize = 500;
                    };
                    if (nSize > 0)
                    {
                        portSerial.Read(nBuf, 0, nSize);
                    };
                }
                catch
                {
                }
            }
            else
            {
                nSize = portSocket.Available;

                if (nSize > 500)
                {
                    nSize = 500;
                };
                if (nSize > 0)
                {
                    portSocket.Receive(nBuf, 0, nSize, SocketFlags.None);
                };
            };

            // The chunk is copied only if it fits in the free space; otherwise all of it is
            // dropped. When rd < wr the free space is rd + 20000 - wr: rd 100 and wr 19900 leave
            // 200, so a 300-byte read is discarded. The strict test keeps one slot free, and equal
            // pointers count as empty and accept any chunk.
            if (nRxRdPtr == nRxWrPtr || (nRxRdPtr < nRxWrPtr && nSize < nRxRdPtr + 20000 - nRxWrPtr) || (nRxRdPtr > nRxWrPtr && nSize < nRxRdPtr - nRxWrPtr))
            {
                for (i = 0; i < nSize; i++)
                {
                    nRx[nRxWrPtr] = nBuf[i];
                    if (++nRxWrPtr >= 20000)
                    {
                        nRxWrPtr = 0;
                    };
                };
            };

        }

        /// <summary>
        /// Bytes waiting, counted across the wrap: wr 50 and rd 19950 give 50 + 20000 - 19950 =
        /// 100.
        /// </summary>
        private int RxCount()
        {
            if (nRxWrPtr >= nRxRdPtr)
            {
                return nRxWrPtr - nRxRdPtr;
            };

            return nRxWrPtr + 20000 - nRxRdPtr;
        }

        /// <summary>
        /// Reads the byte nOffset places after the read pointer without consuming it, wrapping
        /// once; callers keep nOffset below RxCount, since this method does not check it.
        /// </summary>
        private byte RxPeek(int nOffset)
        {
            int n = nRxRdPtr + nOffset;
            if (n >= 20000)
            {
                n -= 20000;
            };
            return nRx[n];
        }

        /// <summary>
        /// Consumes nCount bytes by moving the read pointer forward with one wrap; nCount should
        /// not exceed RxCount.
        /// </summary>
        private void RxEat(int nCount)
        {
            nRxRdPtr += nCount;
            if (nRxRdPtr >= 20000)
            {
                nRxRdPtr -= 20000;
            };

        }

        /// <summary>
        /// Empties the ring by resetting both pointers; the stored bytes stay but are no longer
        /// counted.
        /// </summary>
        public void RxClr()
        {
            nRxRdPtr = 0;
            nRxWrPtr = 0;
        }

        /// <summary>
        /// Drops everything queued but not yet sent.
        /// </summary>
        public void TxClr()
        {
            nTxWrPtr = 0;
            nTxRdPtr = 0;
        }

        /// <summary>
        /// Bytes queued but not yet sent, counted across the wrap as in RxCount.
        /// </summary>
        private int TxCount()
        {
            if (nTxWrPtr >= nTxRdPtr)
            {
                return nTxWrPtr - nTxRdPtr;
            };

            return nTxWrPtr + 20000 - nTxRdPtr;
        }

        /// <summary>
        /// Byte nOffset places after the next byte to send; TxAdd and OnTimer0 use it to find frame
        /// boundaries.
        /// </summary>
        private byte TxPeek(int nOffset)
        {
            int n = nTxRdPtr + nOffset;
            if (n >= 20000)
            {
                n -= 20000;
            };

            return nTx[n];
        }

        /// <summary>
        /// Appends nSize bytes at nOffset past the write pointer and then moves the write pointer
        /// to just after them. The call is refused only when nOffset + TxCount() reaches 20000.
        /// Otherwise each byte whose slot would make the ring full is dropped, so a full ring cuts
        /// the frame short instead of overwriting unsent data. Every caller shown passes nOffset 0.
        /// </summary>
        private void Tx(byte[] nBuf, int nOffset, int nSize)
        {
            if (nOffset + TxCount() >= 20000)
            {
                return;
            };

            int n = nTxWrPtr + nOffset;
            if (n >= 20000)
            {
                n -= 20000;
            };

            for (int i = 0; i < nSize; i++)
            {
                // A byte is written at n only if the slot after n is not the read pointer; slot
                // 19999 is handled apart because its next slot is 0. One slot always stays free,
                // so a full ring never looks empty.
                if ((n != 19999 && n + 1 != nTxRdPtr) || (n == 19999 && nTxRdPtr != 0))
                {
                    nTx[n++] = nBuf[i];
                    if (n >= 20000)
                    {
                        n = 0;
                    };
                };
            };

            nTxWrPtr = n;
        }

        /// <summary>
        /// Overwrites nSize bytes starting nOffset places after the read pointer and leaves both
        /// pointers alone; TxAdd uses it to update a queued frame in place.
        /// </summary>
        private void TxReplace(byte[] nBuf, int nOffset, int nSize)
        {
            int n = nTxRdPtr + nOffset;
            if (n >= 20000)
            {
                n -= 20000;
            };

            for (int i = 0; i < nSize; i++)
            {
                nTx[n++] = nBuf[i];
                if (n >= 20000)
                {
                    n = 0;
                };
            };
        }

        /// <summary>
        /// Sends nCount bytes from the read pointer and then advances the pointer past them. A span
        /// that runs past slot 19999 is sent as two writes: rd 19990 and nCount 30 give 10 bytes
        /// from 19990 and then 20 bytes from 0. Socket send exceptions are reported as status, and
        /// the pointer advances in either case.
        /// </summary>
        private void PortTx(int nCount)
        {
           
            if (nTxRdPtr + nCount < 20000)
            {
                if (bPortSerial)
                {
                    portSerial.Write(nTx, nTxRdPtr, nCount);
                }
                else
                {
                    try
                    {
                        portSocket.Send(nTx, nTxRdPtr, nCount, SocketFlags.None);
                    }
                    catch
                    {
                        parent.WndStatus(nDev, "TCP Send Error");
                    }
                };
            }
            else
            {
                int n1 = 20000 - nTxRdPtr;
                int n2 = nCount - n1;
                if (bPortSerial)
                {
                    if (n1 > 0)
                    {
                        portSerial.Write(nTx, nTxRdPtr, n1);
                    };
                    if (n2 > 0)
                    {
                        portSerial.Write(nTx, 0, n2);
                    };
                }
                else
                {
                    try
                    {
                        if (n1 > 0)
                        {
                            portSocket.Send(nTx, nTxRdPtr, n1, SocketFlags.None);
                        };
                        if (n2 > 0)
                        {
                            portSocket.Send(nTx, 0, n2, SocketFlags.None);
                        };
                    }
                    catch
                    {
                        parent.WndStatus(nDev, "TCP Send Error");
                    }
                };

            };

            nTxRdPtr += nCount;
            if (nTxRdPtr >= 20000)
            {
                nTxRdPtr -= 20000;
            };

        }

        /// <summary>
        /// Sends a string outside the transmit ring, for the upgrade handshake. For serial,
        /// SerialPort.Write encodes it; for TCP each char is cast to its low byte in a 1000-byte
        /// buffer, and i bytes, the string length, are sent.
        /// </summary>
        private void PortTx(String str)
        {
            if (bPortSerial)
            {
                portSerial.Write(str);
            }
            else
            {
                int i;
                byte[] nBuf = new byte[1000];
                for (i = 0; i < str.Length; i++)
                {
                    nBuf[i] = (byte)str[i];
                };
                try
                {
                    portSocket.Send(nBuf, i, SocketFlags.None);
                }
                catch
                {
                    parent.WndStatus(nDev, "TCP Send Error");
                }
            };
        }

        /// <summary>
        /// Queues a frame, or drops it if the link is down. It first looks for a queued frame, from
        /// a byte 1 to the next byte 2, of the same length whose byte four places after the start
        /// is not '%'. If that frame matches nTxBuf outside its skipped stretches, TxReplace
        /// overwrites it, so repeated writes of one register leave a single queued frame with the
        /// newest value.
        /// </summary>
        public void TxAdd(byte[] nTxBuf, int nSize)
        {
            int i, j;
            int n1 = 0;
            int n2;
            bool bRead = true;
            if (!bConnect)
            {
                return;
            };

            // n1 keeps the latest start byte seen, so i - n1 + 1 is the length of the frame ending
            // at i: a start at 40 and an end at 55 give 16 bytes.
            for (i = 0; i < TxCount(); i++)
            {
                if (TxPeek(i) == 1)
                {
                    n1 = i;
                };
                if (TxPeek(i) == 2 && i - n1 + 1 == nSize && TxPeek(n1 + 4) != '%')
                {
                    bool bMatch = true;
                    // Comparison pauses after a byte 0x10 to 0x1F, the range OnTimer0 reads as
                    // number-field tags in received frames, and resumes at a byte below 0x10.
                    // Traced: 0x05 sets bRead true, 0x10 sets it false, 0x11 sets it true and then
                    // false, and bytes 0x20 and up leave it unchanged.
                    for (j = 0; j < nSize; j++)
                    {
                        n2 = nTxBuf[j];
                        if (n2 < 0x20 && n2 != 0x10)
                        {
                            bRead = true;
                        };
                        if (n2 >= 0x10 && n2 <= 0x1F)
                        {
                            bRead = false;
                        };
                        if (bRead && n2 != TxPeek(n1 + j))
                        {
                            bMatch = false;
                        };
                    };
                    if (bMatch)
                    {
                        TxReplace(nTxBuf, n1, nSize);
                        return;
                    }
                };
            };
            Tx(nTxBuf, 0, nSize);

        }

        /// <summary>
        /// Reports status under this port's own device number, not the one named in a frame.
        /// </summary>
        private void WndStatus(String str)
        {
            parent.WndStatus(nDev, str);
        }

        /// <summary>
        /// Bounds test used before indexing Doc arrays with a device number taken from a received
        /// frame.
        /// </summary>
        private static bool InRange(int nIndex, int nLength)
        {
            return nIndex >= 0 && nIndex < nLength;
        }
        
        /// <summary>
        /// Looks for strRx at the read pointer and discards one byte at a time until it matches. On
        /// a match the text is consumed and true is returned; otherwise bytes are eaten until fewer
        /// than strRx.Length remain and false is returned, so a partial match at the end is kept
        /// for the next call. Each byte is compared as one char.
        /// </summary>
        private bool RxControl(String strRx)
        {
            int n;
            int nSize;

            nSize = RxCount();
            while (nSize >= strRx.Length)
            {
                n = 0;
                string str = "";
                while (n < strRx.Length)
                {
                    str = str + (char)RxPeek(n);
                    n++;
                };
                if (str == strRx)
                {
                    RxEat(strRx.Length);
                    return true;
                };
                RxEat(1);
                nSize = RxCount();
            };
            return false;
        }

        /// <summary>
        /// Starts a data retrieve: blocks input for the device, sends %SU0 and resets the progress
        /// count. The %SU0 frame end handled in OnTimer0 lifts the block and marks the device's
        /// data as present.
        /// </summary>
        public void UpSync()
        {
            parent.Block(nDev, true);
            bBlock = true;
            parent.Send(false, "%SU0", nDev, -1, -1, -1, -1, -1);
            parent.WndStatus(nDev, "Data Retrieve in progress");
            bUpSync = true;
            nSyncCtr = 0;
        }
        
        /// <summary>
        /// With bOn true it starts a file open: blocks input, sends %SD0 with value 1 and leaves
        /// the unblocking to the %SD0 frame end in OnTimer0. With bOn false it only sends %SD0 with
        /// value 0. Either way, progress switches to the file-open divisor.
        /// </summary>
        public void DownSync(bool bOn)
        {
            if (bOn)
            {
                parent.Block(nDev, true);
                bBlock = true;
                parent.Send(true, "%SD0", nDev, -1, -1, -1, -1, 1);
                parent.WndStatus(nDev, "File Open in progress");
            }
            else
            {
                parent.Send(true, "%SD0", nDev, -1, -1, -1, -1, 0);
            };

            bUpSync = false;
            nSyncCtr = 0;
        }

        /// <summary>
        /// Starts uploading the 14 programs into strFolder, with OnTimer1 stepping at 100 ms;
        /// bBlock is set later, when the first %SU0 request goes out. ModeSet runs before the
        /// interval change, and the order does not matter there because a zero time stays zero.
        /// </summary>
        public void Upload(String strFolder)
        {
            strUploadFolder = strFolder;
            parent.Block(nDev, true);
            bUpload = true;
            nLoadProg = 0;
            ModeSet(1, 0, 0);
            timer1.Interval = 100;
            timer1.Start();
        }

        /// <summary>
        /// Shared finish for success and timeout; stopping timer1 here is what ends OnTimer1's
        /// upload steps.
        /// </summary>
        private void UploadEnd(bool bFlag)
        {
            parent.Block(nDev, false);
            bBlock = false;
            bUpload = false;
            if (bFlag)
            {
                WndStatus("Upload Successful");
                MessageBox.Show("Upload Successful", "Message");
            }
            else
            {
                WndStatus("Upload Failed");
                MessageBox.Show("Upload Failed", "Message");
            };
            timer1.Stop();
        }

        /// <summary>
        /// Starts downloading up to 14 programs; strFileList needs at least 14 entries. OnTimer1
        /// steps once per second, so a 120 s wait in ModeSet is 120 ticks.
        /// </summary>
        public void Download(String[] strFileList)
        {
            parent.Block(nDev, true);
            bBlock = true;
            bDownload = true;
            nLoadProg = 0;
            ModeSet(1, 0, 0);
            for (int i = 0; i < 14; i++)
            {
                strDownloadFileList[i] = strFileList[i];
            };
            timer1.Interval = 1000;
            timer1.Start();
        }

        /// <summary>
        /// Sends one program. After parent.SendAll, the 12-character program name taken from the
        /// file name is stored through parent.ProgName and queued as twelve %PN0 frames, which
        /// parent.Send(true) flushes. Last, %PS0 with nProg asks the device to store the data, and
        /// the %PS0 frame end that comes back sets bDownloadPass.
        /// </summary>
        public void DownloadProc(int nProg)
        {
            parent.SendAll(nDev, false);

            String strTitle = strDownloadFileList[nProg];
            // Takes the text between the last path separator and the last dot:
            // "Progs\\Stage1.xdat" gives "Stage1". A path with no separator, no dot, or a dot
            // before the last separator gives an empty name.
            int n0 = strTitle.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar }) + 1;
            int n1 = strTitle.LastIndexOf('.');
            if (n0 < n1 && n0 > 0 && n1 > 0)
            {
                strTitle = strTitle.Substring(n0, n1 - n0);
            }
            else 
            {
                strTitle = "";
            };

            parent.SendClear();
            // Pads with spaces or cuts to exactly 12 characters, the length of strProgNameReg.
            for (int i = 0; i < 12; i++)
            {
                char c;
                if (i < strTitle.Length)
                {
                    c = strTitle[i];
                }
                else
                {
                    c = ' ';
                };
                parent.ProgName(nDev, i, sys.CharEncode(c));
                parent.SendAdd("%PN0", nDev, 0, 0, i, 0, sys.CharEncode(c));
            };
            parent.Send(true);

            parent.Send(true, "%PS0", nDev, -1, -1, -1, -1, nProg);

        }

        /// <summary>
        /// Shared finish for download success and failure; stopping timer1 ends OnTimer1's download
        /// steps.
        /// </summary>
        private void DownloadEnd(bool bFlag)
        {
            parent.Block(nDev, false);
            bBlock = false;
            bDownload = false;
            if (bFlag)
            {
                WndStatus("Download Successful");
                MessageBox.Show("Download Successful", "Message");
            }
            else
            {
                WndStatus("Download Failed");
                MessageBox.Show("Download Failed", "Message");
            };
            timer1.Stop();
        }

        /// <summary>
        /// Prepares a firmware upgrade: clears the transmit ring, sends %RS0 through parent.Send,
        /// closes the device windows, opens device 0 blocked, loads strFile into nFile and reads
        /// nDevID from it. Whatever is queued after the clear is flushed by OnTimer0's first
        /// upgrade step. The file is opened with FileShare.None, and an exception from File.Open
        /// reaches the caller.
        /// </summary>
        public void Upgrade(String strFile)
        {
            long i;
            byte[] nBuf = new byte[2];
            TxClr();
            parent.Send(true, "%RS0", nDev, -1, -1, -1, -1, 0x5f);
            bUpgrade = true;
            parent.WndCloseAll();
            parent.WndDevOpen(0, true);
            parent.Block(0, true);

            long n = 0;

            using (FileStream fileIn = File.Open(strFile, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                n = 0;
                // The whole buffer is filled first, so any part the file does not cover holds the
                // fill byte; the file is then copied one byte at a time, up to nFileSize bytes.
                for (i = 0; i < nFileSize; i++)
                {
                    nFile[i] = 0x46;
                };
                while (n < nFileSize && fileIn.Read(nBuf, 0, 1) > 0)
                {
                    nFile[n++] = nBuf[0];
                };

                // Reads the two characters at nDevIDAdr straight from the file and converts them
                // with sys.HexToNum.
                fileIn.Seek(nDevIDAdr, SeekOrigin.Begin);
                fileIn.Read(nBuf, 0, 2);
                nDevID = sys.HexToNum((char)nBuf[0], (char)nBuf[1]);
            };

            // Step 0 makes the next timer0 tick begin the upgrade handshake.
            ModeSet(0, 0, 0);
        }
 
        /// <summary>
        /// Shared finish for the upgrade; clearing both rings and bUpgrade returns OnTimer0 to
        /// normal traffic on the next tick.
        /// </summary>
        private void UpgradeEnd(bool bFlag)
        {
            if (bFlag)
            {
                WndStatus("Upgrade Successful. Please turn Device OFF then ON.");
            }
            else
            {
                WndStatus("Upgrade Failed");
            };
            TxClr();
            RxClr();
            bUpgrade = false;
        }

        /// <summary>
        /// Sets a state machine's step and turns nSec seconds into ticks of its timer: 2 s on
        /// timer0 at 20 ms is 2000 / 20 = 100 ticks, and 10 s on timer1 at 100 ms is also 100
        /// ticks. nSec 0 gives 0, and no step reached with 0 tests its time.
        /// </summary>
        private void ModeSet(int nTimer, int _nMode, int nSec)
        {
            nMode[nTimer] = _nMode;
            if (nTimer == 0)
            {
                nModeTime[0] = nSec * 1000 / timer0.Interval;
            }
            else
            {
                nModeTime[1] = nSec * 1000 / timer1.Interval;
            };
        }

        /// <summary>
        /// Main 20 ms tick. For TCP it first checks the socket and, while it is disconnected, waits
        /// 500 ticks between reconnect attempts. With a live link it reads the transport, then runs
        /// either the upgrade state machine alone or normal traffic: send one frame when allowed,
        /// poll meters when idle, and parse received frames.
        /// </summary>
        private void OnTimer0(Object sender, EventArgs e)
        {
            int i, j;
            int n;
            byte nTmp, nCS;
            int nIntLen;
            int nStrLen;
            int nDat;
            int nAdr;
            int nOffsetHex;
            // Ticks per second: 1000 / 20 = 50, so the 10 s limits below are nSecTick * 10 = 500
            // ticks.
            int nSecTick = 1000 / timer0.Interval;
            byte[] nBuf = new byte[nFileBlockSize];
            String str;
            bool bSent = false;

            if (!bPortSerial)
            {
            
                // The retry counter only runs while disconnected, so after a drop the first
                // attempt comes about 10 s later, and a pending attempt is not duplicated.
                if (!portSocket.Connected)
                {
                    bConnect = false;
                    if (nTimerSocketRetry < 500)
                    {
                        nTimerSocketRetry++;
                        return;
                    };
                    nTimerSocketRetry = 0;
                    if (!bSocketTrying)
                    {
                        SocketConnect();
                    };
                    return;
                }
                else
                {
                    bConnect = true;
                };
            };

            if (!bConnect)
            {
                return;
            };

            // Counts down on every connected tick, upgrade or not.
            if (nModeTime[0] > 0)
            {
                nModeTime[0]--;
            };

            PortRx();

            // The upgrade steps are tested in order within one tick, so a step that moves to the
            // next lets that one run at once: after <ACK> in step 3, step 4 sends block 0 in the
            // same tick.
            if (bUpgrade)
            {
                // Step 0 flushes everything queued in the transmit ring, discards received bytes,
                // starts at block 0 and allows 2 s for a reply.
                if (nMode[0] == 0)
                {
                    WndStatus("Upgrade in progress");
                    PortTx(TxCount());
                    RxClr();
                    nBlock = 0;
                    ModeSet(0, 1, 2);
                };

                // A byte 2 within those 2 s moves on with 4 s to spare; with no reply the user is
                // asked to switch the device off and on, and gets 15 s.
                if (nMode[0] == 1)
                {
                    if (nModeTime[0] == 0)
                    {
                        WndStatus("Please turn power OFF to ON");
                        ModeSet(0, 2, 15);

                    }
                    else
                    {
                        if (RxControl("\u0002"))
                        {
                            ModeSet(0, 2, 4);
                        };
                    };
                };

                // On the next byte 2 it answers with byte 2, nDevID as one char and byte 3, then
                // allows 4 s for "<ACK>".
                if (nMode[0] == 2)
                {
                    if (nModeTime[0] == 0)
                    {
                        UpgradeEnd(false);
                    }
                    else
                    {
                        if (RxControl("\u0002"))
                        {
                            str = "\u0002";
                            str = str +(char)nDevID;
                            str = str + "\u0003";
                            PortTx(str);
                            ModeSet(0, 3, 4);
                        };
                    };
                };

                if (nMode[0] == 3)
                {
                    if (nModeTime[0] == 0)
                    {
                        UpgradeEnd(false);
                    }
                    else
                    {
                        if (RxControl("<ACK>"))
                        {
                            ModeSet(0, 4, 0);
                        };
                    };
                };
                // Sends block nBlock, the bytes from nBlock * 2050 up to the next block, and
                // allows 6 s for "<ACK>". Progress is nBlock * 100 / 128, so block 64 shows 50%.
                // Received bytes are cleared first, so only a reply to this block can match.
                if (nMode[0] == 4)
                {
                    str = "Programming " + sys.NumToStr(nBlock * 100 / nBlockMax) + "%";
                    WndStatus(str);
                    RxClr();
                    for (i = 0; i < nFileBlockSize; i++)
                    {
                        nBuf[i] = nFile[nBlock * nFileBlockSize + i];
                    };
                    Tx(nBuf, 0, nFileBlockSize);
                    PortTx(nFileBlockSize);
                    ModeSet(0, 5, 6);

                };
                // Each <ACK> advances the block, and after the 128th the upgrade succeeds. Step 4
                // was already tested in this tick, so the next block goes out on the following
                // tick.
                if (nMode[0] == 5)
                {
                    if (nModeTime[0] == 0)
                    {
                        UpgradeEnd(false);
                    }
                    else
                    {
                        if (RxControl("<ACK>"))
                        {
                            if (++nBlock < nBlockMax)
                            {
                                ModeSet(0, 4, 0);
                            }
                            else
                            {
                                UpgradeEnd(true);
                            };
                        };
                    };
                };

                // No normal traffic and no frame parsing run during an upgrade.
                return;

            }
            else
            {
                // Counts toward the 10 s reply timeout and stops at 500.
                if (nTimerCtr < nSecTick * 10)
                {
                    nTimerCtr++;
                };

                // No reply for 10 s: the link is marked down and Int_MTR0 is set to 0 for 2 × 8
                // targets of this device. The send test below also fires at 500 and resets
                // nTimerCtr, so this repeats every 10 s until a reply arrives.
                if (!bCommActive && nTimerCtr >= nSecTick * 10)
                {
                    bCommError = true;
                    WndStatus("Link Error");
                    for (i = 0; i < 2; i++)
                    {
                        for (j = 0; j < 8; j++)
                        {
                            doc.DatSet("Int_MTR0", doc.SetTarget(nDev, i, j, 0), 0, false, false);
                        };
                    };
                    parent.UpdateMeters();
                };

                // One frame goes out per reply, or again after the timeout: the queue is sent up
                // to and including its first byte 2. Queued bytes without any byte 2 are dropped.
                if (bCommActive || (nTimerCtr >= nSecTick * 10))
                {
                    nTimerCtr = 0;
                    for (i = 0; i < TxCount(); i++)
                    {
                        if (TxPeek(i) == 2)
                        {
                            PortTx(i + 1);
                            bCommActive = false;
                            bSent = true;
                            break;
                        };
                    };

                    if (i != 0 && !bSent)
                    {
                        TxClr();
                    };
                    // nTimerCtr was just set to 0, so any send resets the meter counter. With
                    // nothing queued, bCommActive stays true, every tick is a window, and the
                    // counter, tested before it increments, first exceeds nSecTick / 5 = 10 on the
                    // twelfth tick, about 240 ms. The poll is skipped during sync, upload or
                    // download.
                    if (bSent && nTimerCtr < nSecTick * 10)
                    {
                        nMeterCtr = 0;
                    }
                    else
                    {
                        if (nMeterCtr++ > nSecTick / 5)
                        {
                            nMeterCtr = 0;
                            if (!bBlock && !bDownload && !bUpload)
                            {
                                parent.ReadMeter(nDev);
                            };
                        };
                    };
                };

                // Parses at most ten frames per tick. Each pass finds the first byte 2, and the
                // bytes up to it form one frame, consumed whether or not it starts with byte 1 or
                // passes the checksum; bCommActive is set either way. If no byte 2 has arrived
                // yet, the partial frame waits for a later tick.
                for (int nPacket = 0; nPacket < 10; nPacket++)
                {
                    if (RxCount() <= 0)
                    {
                        break;
                    };
                    String strReg = "";
                    int nRegAdr = 0;
                    nAdr = 0;
                    nOffsetHex = 0;
                    nDat = 0;
                    // the device that the packet names; the port's own nDev stays as it is
                    int nDev = 0;
                    int nPacketLen = 0;
                    for (i = 0; i < RxCount(); i++)
                    {
                        if (RxPeek(i) == 2)
                        {
                            if (bCommError)
                            {
                                bCommError = false;
                                WndStatus("Link OK");
                            };
                            nPacketLen = i + 1;
                            // The checksum is the byte-wrapping sum of every byte before the last
                            // two, converted with sys.ConvNumToAsc and compared with the byte just
                            // before the closing 2.
                            if (RxPeek(0) == 1)
                            {
                                i = 0;
                                nCS = 0;
                                while (i < nPacketLen - 2)
                                {
                                    nCS += RxPeek(i);
                                    i++;
                                };
                                if (sys.ConvNumToAsc(nCS, 0) == RxPeek(nPacketLen - 2))
                                {
                                    nBuf[0] = RxPeek(2);
                                    nDev = sys.ConvAscToNum(nBuf, 0, 1);
                                    // Fields start at offset 3, after the start byte, a byte not
                                    // read here and the device character. Each field begins with a
                                    // tag byte, and any other byte is skipped one at a time.
                                    n = 3;
                                    while (n < nPacketLen)
                                    {
                                        nTmp = RxPeek(n);
                                        n++;
                                        // Tags 3 to 7 carry a register name of tag - 3 + 4
                                        // characters: tag 3 means four characters, such as %NV0,
                                        // and tag 7 means eight.
                                        if (nTmp >= 3 && nTmp < 8)
                                        {
                                            nStrLen = nTmp - 3 + 4;
                                            i = 0;
                                            strReg = "";
                                            while (i < nStrLen)
                                            {
                                                strReg = strReg + (char)RxPeek(n);
                                                n++;
                                                i++;
                                            };

                                        }
                                        else if (nTmp == 9)
                                        {
                                            // Tags 9, 10 and 11 each carry one character,
                                            // converted into nAdr, nOffsetHex and nRegAdr; the
                                            // character after tag 12 is converted but not kept.
                                            nBuf[0] = RxPeek(n);
                                            n++;
                                            nAdr = sys.ConvAscToNum(nBuf, 0, 1);
                                            
                                        }
                                        else if (nTmp == 10)
                                        {
                                            nBuf[0] = RxPeek(n);
                                            n++;
                                            nOffsetHex = sys.ConvAscToNum(nBuf, 0, 1);
                                        }
                                        else if (nTmp == 11)
                                        {
                                            nBuf[0] = RxPeek(n);
                                            n++;
                                            nRegAdr = sys.ConvAscToNum(nBuf, 0, 1);
                                        }
                                        else if (nTmp == 12)
                                        {
                                            nBuf[0] = RxPeek(n);
                                            n++;
                                            sys.ConvAscToNum(nBuf, 0, 1);
                                        }
                                        else if (nTmp >= 16 && nTmp < 31)
                                        {
                                            // Tags 16 to 30 carry a number of tag - 16 + 1
                                            // characters, one to fifteen; a negative result is
                                            // raised by 0x100 until it is not negative, so -1
                                            // becomes 255.
                                            nIntLen = nTmp - 16 + 1;
                                            for (i = 0; i < nIntLen; i++)
                                            {
                                                nBuf[i] = RxPeek(n++);
                                            };
                                            nDat = sys.ConvAscToNum(nBuf, 0, nIntLen);
                                            while (nDat < 0)
                                            {
                                                nDat += 0x100;
                                            };

                                        }
                                        else if (nTmp == 31)
                                        {
                                            // Tag 31 applies nDat to the register named by strReg,
                                            // using the name and addresses set by the fields
                                            // before it in the frame.
                                            if (strReg == "%NV0")
                                            {
                                                // Character registers replace the character at
                                                // nRegAdr by inserting the new one and removing the
                                                // next: "ABC" with nRegAdr 1 and 'x' becomes "AxBC",
                                                // then "AxC". At nRegAdr equal to the length the
                                                // character is appended, so a string that starts
                                                // empty, like strDevVerReg, grows as positions
                                                // arrive in order.
                                                if (nRegAdr >= 0 && nRegAdr <= strDevVerReg.Length)
                                                {
                                                    strDevVerReg = strDevVerReg.Insert(nRegAdr, Convert.ToString((char)nDat));
                                                };
                                                if (nRegAdr >= 0 && nRegAdr < strDevVerReg.Length - 1)
                                                {
                                                    strDevVerReg = strDevVerReg.Remove(nRegAdr + 1, 1);
                                                };
                                            }
                                            else if (strReg == "%ND0")
                                            {
                                                if (nRegAdr >= 0 && nRegAdr <= strDevNameReg.Length)
                                                {
                                                    // Name, program-name and password characters pass
                                                    // through sys.CharDecode, while version characters
                                                    // are taken as raw char codes.
                                                    strDevNameReg = strDevNameReg.Insert(nRegAdr, Convert.ToString(sys.CharDecode(nDat)));
                                                };
                                                if (nRegAdr >= 0 && nRegAdr < strDevNameReg.Length - 1)
                                                {
                                                    strDevNameReg = strDevNameReg.Remove(nRegAdr + 1, 1);
                                                };                                            
                                            }
                                            else if (strReg == "%PN0")
                                            {
                                                if (nRegAdr >= 0 && nRegAdr <= strProgNameReg.Length)
                                                {
                                                    strProgNameReg = strProgNameReg.Insert(nRegAdr, Convert.ToString(sys.CharDecode(nDat)));
                                                };
                                                if (nRegAdr >= 0 && nRegAdr < strProgNameReg.Length - 1)
                                                {
                                                    strProgNameReg = strProgNameReg.Remove(nRegAdr + 1, 1);
                                                };                                            
                                            }
                                            else if (strReg == "%LP0")
                                            {
                                                if (nRegAdr >= 0 && nRegAdr <= strLockPasswordReg.Length)
                                                {
                                                    strLockPasswordReg = strLockPasswordReg.Insert(nRegAdr, Convert.ToString(sys.CharDecode(nDat)));
                                                };
                                                if (nRegAdr >= 0 && nRegAdr < strLockPasswordReg.Length - 1)
                                                {
                                                    strLockPasswordReg = strLockPasswordReg.Remove(nRegAdr + 1, 1);
                                                };                                            
                                            }
                                            else if (strReg == "%CL0")
                                            {
                                                // Clock fields use nRegAdr 0 to 6; a value outside
                                                // its range is ignored, not clamped.
                                                if (nRegAdr == 0 && nDat < 100)
                                                {
                                                    doc.nYear = nDat;
                                                }
                                                else if (nRegAdr == 1 && nDat < 12)
                                                {
                                                    doc.nMonth = nDat;
                                                }
                                                else if (nRegAdr == 2 && nDat < 31)
                                                {
                                                    doc.nDayOfMonth = nDat;
                                                }
                                                else if (nRegAdr == 3 && nDat < 7)
                                                {
                                                    doc.nDayOfWeek = nDat;
                                                }
                                                else if (nRegAdr == 4 && nDat < 24)
                                                {
                                                    doc.nHour = nDat;
                                                }
                                                else if (nRegAdr == 5 && nDat < 60)
                                                {
                                                    doc.nMin = nDat;
                                                }
                                                else if (nRegAdr == 6 && nDat < 60)
                                                {
                                                    doc.nSec = nDat;
                                                };
                                            }
                                            else if (strReg == "%CE0")
                                            {
                                                // Only a 1 sets the clock flag; any other value
                                                // leaves it as it was.
                                                if (nDat == 1)
                                                {
                                                    doc.bClockEnable = true;
                                                };
                                            }
                                            else if (strReg == "%DT0")
                                            {
                                                // Daylight-saving fields are taken only within 1 to
                                                // 12 for months and 1 to 5 for weeks.
                                                if (nRegAdr == 0 && nDat >= 1 && nDat <= 12)
                                                {
                                                    doc.nDaylightSummerMonth = nDat;
                                                }
                                                else if (nRegAdr == 1 && nDat >= 1 && nDat <= 5)
                                                {
                                                    doc.nDaylightSummerWeek = nDat;
                                                }
                                                else if (nRegAdr == 2 && nDat >= 1 && nDat <= 12)
                                                {
                                                    doc.nDaylightWinterMonth = nDat;
                                                }
                                                else if (nRegAdr == 3 && nDat >= 1 && nDat <= 5)
                                                {
                                                    doc.nDaylightWinterWeek = nDat;
                                                };
                                            }
                                            else if (strReg == "%DE0")
                                            {
                                                if (nDat == 1)
                                                {
                                                    doc.bDaylightEnable = true;
                                                }
                                                else
                                                {
                                                    doc.bDaylightEnable = false;
                                                };
                                            }
                                            else if (strReg == "%EN0")
                                            {
                                                // nRegAdr 0 to 3, 4 to 7 and 8 to 11 fill the
                                                // address, gateway and subnet bytes in order; values
                                                // of 256 and up are ignored.
                                                if (nRegAdr == 0 && nDat < 256)
                                                {
                                                    doc.nIPAdr[0] = nDat;
                                                };
                                                if (nRegAdr == 1 && nDat < 256)
                                                {
                                                    doc.nIPAdr[1] = nDat;
                                                };
                                                if (nRegAdr == 2 && nDat < 256)
                                                {
                                                    doc.nIPAdr[2] = nDat;
                                                };
                                                if (nRegAdr == 3 && nDat < 256)
                                                {
                                                    doc.nIPAdr[3] = nDat;
                                                };

                                                if (nRegAdr == 4 && nDat < 256)
                                                {
                                                    doc.nIPGateway[0] = nDat;
                                                };
                                                if (nRegAdr == 5 && nDat < 256)
                                                {
                                                    doc.nIPGateway[1] = nDat;
                                                };
                                                if (nRegAdr == 6 && nDat < 256)
                                                {
                                                    doc.nIPGateway[2] = nDat;
                                                };
                                                if (nRegAdr == 7 && nDat < 256)
                                                {
                                                    doc.nIPGateway[3] = nDat;
                                                };

                                                if (nRegAdr == 8 && nDat < 256)
                                                {
                                                    doc.nIPSubnet[0] = nDat;
                                                };
                                                if (nRegAdr == 9 && nDat < 256)
                                                {
                                                    doc.nIPSubnet[1] = nDat;
                                                };
                                                if (nRegAdr == 10 && nDat < 256)
                                                {
                                                    doc.nIPSubnet[2] = nDat;
                                                };
                                                if (nRegAdr == 11 && nDat < 256)
                                                {
                                                    doc.nIPSubnet[3] = nDat;
                                                };

                                            }
                                            else if (strReg == "%nN0")
                                            {
                                                if (nRegAdr == 0)
                                                {
                                                    doc.nDevNetworkID = nDat;
                                                };


                                            }
                                            else if (strReg == "%XP0")
                                            {
                                                if (nRegAdr == 0 && nDat <= 1)
                                                {
                                                    doc.nPanelMode = nDat;
                                                }
                                                else if (nRegAdr == 1 && nDat < 32)
                                                {
                                                    doc.nPanelNum = nDat;
                                                };
                                            }
                                            else if (strReg == "SCR0")
                                            {
                                                // Schedule registers index Doc arrays by the frame's
                                                // device, checked with InRange, so a device
                                                // character out of range is ignored.
                                                if (nDat <= 1 && InRange(nDev, doc.nDevSchedRun.Length))
                                                {
                                                    doc.nDevSchedRun[nDev] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCS0")
                                            {
                                                if (InRange(nDev, doc.nDevSchedStartLevel.Length))
                                                {
                                                    doc.nDevSchedStartLevel[nDev] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCB0")
                                            {
                                                if (InRange(nDev, doc.nDevSchedBypass.Length))
                                                {
                                                    doc.nDevSchedBypass[nDev] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCb0")
                                            {
                                                // The offset is stored shifted down by 2, so offset
                                                // 2 writes column 0, and offsets below 2 are
                                                // ignored.
                                                if (nOffsetHex >= 2 && InRange(nDev, doc.nDevSchedRampBypass.GetLength(0)) && InRange(nOffsetHex - 2, doc.nDevSchedRampBypass.GetLength(1)))
                                                {
                                                    doc.nDevSchedRampBypass[nDev, nOffsetHex - 2] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCD0")
                                            {
                                                if (nRegAdr >= 0 && nRegAdr < 3 && InRange(nDev, doc.nDevSchedStartDate.GetLength(0)))
                                                {
                                                    doc.nDevSchedStartDate[nDev, nRegAdr] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCd0")
                                            {
                                                if (InRange(nDev, doc.nDevSchedSetDays.Length))
                                                {
                                                    doc.nDevSchedSetDays[nDev] = nDat;
                                                };

                                            }
                                            else if (strReg == "SCr0")
                                            {
                                                if (InRange(nDev, doc.nDevSchedDaysRemain.Length))
                                                {
                                                    doc.nDevSchedDaysRemain[nDev] = nDat;
                                                };

                                            }
                                            else 
                                            {
                                                // Any other register is mapped to a Doc title
                                                // through datInfo and stored at the target built
                                                // from device, address, offset and register address.
                                                // For the meter register at nRegAdr 0, values above
                                                // 255 are clamped to 255 first.
                                                if (strReg == datInfo.GetModFromTitle("Int_MTR0") && nRegAdr == 0 && nDat > 255)
                                                {
                                                    nDat = 255;
                                                };
                                                doc.DatSet(datInfo.GetTitleFromMod(strReg), doc.SetTarget(nDev, nAdr, nOffsetHex, nRegAdr), nDat, false, false);

                                            };

                                        }
                                        else if (nTmp == 2) //End of datagram string
                                        {
                                            // The closing byte is reached as the last field of the
                                            // frame, and the register named last in the frame
                                            // decides which finishing action runs.
                                            if (strReg == datInfo.GetModFromTitle("Int_MTR0"))
                                            {
                                                if (!bBlock)
                                                {
                                                    parent.UpdateMeters();
                                                };

                                            }
                                            else if (strReg == "%PS0")
                                            {
                                                // During a download a %PS0 or %SD0 reply only sets
                                                // bDownloadPass for OnTimer1; outside a download a
                                                // %PS0 reply starts a data retrieve by itself.
                                                if (bDownload)
                                                {
                                                    bDownloadPass = true;
                                                }
                                                else
                                                {
                                                    WndStatus("Program Store OK");
                                                    UpSync();
                                                };

                                            }
                                            else if (strReg == "%SD0")
                                            {
                                                if (bDownload)
                                                {
                                                    bDownloadPass = true;
                                                }
                                                else
                                                {
                                                    parent.Block(nDev, false);
                                                    bBlock = false;
                                                    WndStatus("File Open OK");
                                                };
                                                nSyncCtr = 0;
                                            }
                                            else if (strReg == "%PR0")
                                            {
                                                // During an upload a %PR0 or %SU0 reply only sets
                                                // bUploadPass. Outside an upload a %PR0 reply
                                                // requests %SU0 at once, and a %SU0 reply ends the
                                                // retrieve and marks the device's data as present
                                                // and synced.
                                                if (bUpload)
                                                {
                                                    bUploadPass = true;
                                                }
                                                else
                                                {
                                                    WndStatus("Program Recall OK");
                                                    parent.Send(false, "%SU0", nDev, -1, -1, -1, -1, -1);
                                                };

                                            }
                                            else if (strReg == "%SU0")
                                            {
                                                if (bUpload)
                                                {
                                                    bUploadPass = true;
                                                }
                                                else
                                                {
                                                    parent.Block(nDev, false);
                                                    bBlock = false;
                                                    WndStatus("Data Retrieve OK");
                                                    if (InRange(nDev, doc.bProg.Length) && InRange(nDev, doc.bUpsyncPass.Length))
                                                    {
                                                        doc.bProg[nDev] = true;
                                                        doc.bUpsyncPass[nDev] = true;
                                                    };
                                                    parent.WndDatUpdateAll();
                                                };
                                                nSyncCtr = 0;
                                            }
                                            else if (strReg == "%LP0")
                                            {
                                                // The password is copied into Doc only for device 0,
                                                // after sys.StrShrink.
                                                if (nDev == 0)
                                                {
                                                    doc.strDevPassword = sys.StrShrink(strLockPasswordReg);
                                                };
                                            }
                                            else if (strReg == "%NV0")
                                            {
                                                // A four-character version gets a dot after its
                                                // second character, so "0123" becomes "01.23", and
                                                // one starting with '0' is then passed through
                                                // sys.SubString from index 1.
                                                doc.strDevVer = strDevVerReg;
                                                if (doc.strDevVer.Length == 4)
                                                {
                                                    doc.strDevVer = doc.strDevVer.Insert(2, ".");
                                                    if (doc.strDevVer[0] == '0')
                                                    {
                                                        doc.strDevVer = sys.SubString(doc.strDevVer, 1, -1);
                                                    };
                                                };
                                            }
                                            else if (strReg == "%ND0")
                                            {
                                                if (InRange(nDev, doc.strDevName.Length))
                                                {
                                                    doc.strDevName[nDev] = strDevNameReg;
                                                };
                                            
                                            }
                                            else if (strReg == "%Pn0")
                                            {
                                                if (InRange(nDev, doc.nProgNum.Length))
                                                {
                                                    doc.nProgNum[nDev] = nDat;
                                                };
                                            }
                                            else if (strReg == "%PN0")
                                            {
                                                // The program name goes into the column nOffsetHex,
                                                // 0 to 13, one per program.
                                                if (nOffsetHex >= 0 && nOffsetHex < 14 && InRange(nDev, doc.strDevProgName.GetLength(0)))
                                                {
                                                    doc.strDevProgName[nDev, nOffsetHex] = strProgNameReg;
                                                };
                                            }
                                            else if (!bBlock)
                                            {
                                                parent.WndDatUpdateAll();
                                            };

                                            // While a sync blocks input, every frame end advances
                                            // the progress estimate: a retrieve expects about 150
                                            // frames and a file open about 80. With nSyncCtr 75
                                            // before the increment a retrieve shows 7500 / 150 =
                                            // 50%, and the value stops at 100.
                                            if (bBlock && !bUpload && !bDownload)
                                            {
                                                int nDivisor = 0;
                                                if (bUpSync)
                                                {
                                                    nDivisor = 150;
                                                }
                                                else
                                                {
                                                    nDivisor = 80;
                                                };
                                                int nProg = nSyncCtr++ * 100 / nDivisor;
                                                if (nProg > 100)
                                                {
                                                    nProg = 100;
                                                };
                                                if (bUpSync)
                                                {
                                                    parent.WndStatus(nDev, "Data Retrieve in Progess: " + sys.NumToStr(nProg) + "%");
                                                }
                                                else
                                                {
                                                    parent.WndStatus(nDev, "File Open in Progess: " + sys.NumToStr(nProg) + "%");
                                                };
                                            };
                                        };
                                    };
                                };
                            };
                            // Consuming exactly nPacketLen bytes leaves any following frame at the
                            // read pointer for the next pass of the outer loop.
                            RxEat(nPacketLen);
                            bCommActive = true;
                            break;
                        };
                    };
                    if (nPacketLen == 0)
                    {
                        break;
                    };
                };
            };
        }

        /// <summary>
        /// Advances the upload or download state machine once per timer1 tick, after counting down
        /// nModeTime[1]. Upload ticks every 100 ms and download every second.
        /// </summary>
        private void OnTimer1(Object sender, EventArgs e)
        {
            if (nModeTime[1] > 0)
            {
                nModeTime[1]--;
            };

            if (bUpload)
            {
                // For each program, upload recalls it with %PR0 and waits 10 s for the reply,
                // requests its data with %SU0 and waits 20 s, then saves it. Each step returns, so
                // only one step runs per tick.
                if (nMode[1] == 0)
                {
                    WndStatus("Upload: Initiating");
                    parent.Send(true, "%PU0", nDev, -1, -1, -1, -1, 1);
                    ModeSet(1, 1, 0);
                    return;
                };

                if (nMode[1] == 1)
                {
                    WndStatus("Upload: Recalling Program " + sys.NumToStr(nLoadProg+1));
                    parent.Send(true, "%PR0", nDev, -1, -1, -1, -1, nLoadProg);
                    bUploadPass = false;
                    ModeSet(1, 2, 10);
                    return;
                };

                if (nMode[1] == 2)
                {
                    if (nModeTime[1] == 0)
                    {
                        UploadEnd(false);
                        return;
                    };
                    if (bUploadPass)
                    {
                        WndStatus("Upload: UpSyncing Program " + sys.NumToStr(nLoadProg+1));
                        bUploadPass = false;
                        parent.Send(false, "%SU0", nDev, -1, -1, -1, -1, -1);
                        // Blocking here stops OnTimer0 from polling meters while the data retrieve
                        // runs.
                        bBlock = true;
                        ModeSet(1, 3, 20);
                        return;
                    };

                }
                else if (nMode[1] == 3)
                {
                    if (nModeTime[1] == 0)
                    {
                        UploadEnd(false);
                        return;
                    };
                    if (bUploadPass)
                    {
                        bUploadPass = false;
                        // Each file is named from the 1-based program number, formatted with
                        // sys.NumToStr(n, 2, 0), inside strUploadFolder; after program 14, %PU0
                        // with 0 closes the session.
                        doc.XmlDatSave(nDev, strUploadFolder + "\\" + "XProgram" + sys.NumToStr(nLoadProg + 1, 2, 0) + ".xdat");
                        if (++nLoadProg >= 14)
                        {
                            parent.Send(true, "%PU0", nDev, -1, -1, -1, -1, 0);
                            UploadEnd(true);
                            return;
                        };
                        ModeSet(1, 1, 0);
                        return;
                    };
                };
                return;
            };

            if (bDownload)
            {
                // Download steps do not return after changing step, so step 0 falls through to
                // step 1, and a skipped program passes step 2 in the same tick.
                if (nMode[1] == 0)
                {
                    WndStatus("Download: Initiating");
                    parent.Send(true, "%PD0", nDev, -1, -1, -1, -1, 1);
                    ModeSet(1, 1, 0);
                }; 

                if (nMode[1] == 1)
                {
                    WndStatus("Download: Downloading Program " + sys.NumToStr(nLoadProg + 1));
                    String strFile = strDownloadFileList[nLoadProg];
                    // An empty path, or a file doc.XmlDatOpen cannot open, is skipped by marking
                    // it passed with a 2 s limit; an opened file gets 120 s for the device to
                    // answer the store.
                    if (strFile != "")
                    {
                        if (doc.XmlDatOpen(nDev, false, strFile))
                        {
                            bDownloadPass = false;
                            DownloadProc(nLoadProg);
                            ModeSet(1, 2, 120);
                        }
                        else
                        {
                            bDownloadPass = true;
                            ModeSet(1, 2, 2);
                        };
                    }
                    else
                    {
                        bDownloadPass = true;
                        ModeSet(1, 2, 2);
                    };

                };

                if (nMode[1] == 2)
                {
                    if (nModeTime[1] == 0)
                    {
                        DownloadEnd(false);
                        return;
                    };
                    // After program 14, %PD0 with 0 ends the session.
                    if (bDownloadPass)
                    {
                        if (++nLoadProg >= 14)
                        {
                            parent.Send(true, "%PD0", nDev, -1, -1, -1, -1, 0);
                            DownloadEnd(true);
                            return;
                        };
                        ModeSet(1, 1, 0);
                    };

                };
            };


        }

        /// <summary>
        /// Closing the form closes both transports through ClosePort.
        /// </summary>
        private void OnClose(object sender, FormClosedEventArgs e)
        {
            ClosePort();
        }
    }


}
