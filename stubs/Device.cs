// Stand-in for the networked audio processor: answers the program's datagrams on TCP 127.0.0.1:<port>
// for devices 0..31 and runs the boot loader handshake of a firmware upgrade.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Store = System.Collections.Generic.SortedDictionary<string, System.Collections.Generic.SortedDictionary<int, int>>;

public class Device
{
    private const int nBootID = 0x24;
    private const int nBlockMax = 128;
    private const int nBlockSize = 0x802;
    private const string strSpecial = " %ND0 %NV0 %PN0 %Pn0 %CL0 %CE0 %SU0 %PS0 %PR0 %SD0 %PU0 %PD0 %RS0 ";
    private static byte[] nAck = { (byte)'<', (byte)'A', (byte)'C', (byte)'K', (byte)'>' };
    private static object lockState = new object();
    private static Dictionary<int, Dev> devs = new Dictionary<int, Dev>();
    private static Store datStartup = new Store(StringComparer.Ordinal);

    // State of one device
    private class Dev
    {
        public Store dat;
        public Store[] datProg = new Store[14];
        public int[,] nProgName = new int[14, 12];
        public int[] nPendName = new int[12];
    }

    // One entry of a datagram, taken at its 31
    private struct Entry
    {
        public string strReg;
        public int nIO, nCh, nIdx, nVal;
        public bool bVal;
    }

    public static void Main(string[] args)
    {
        int nPort = int.Parse(args[0]);
        if (args.Length > 1)
        {
            XdatLoad(args[1]);
        }
        TcpListener listener = new TcpListener(IPAddress.Loopback, nPort);
        listener.Start();
        Console.WriteLine("Device stand-in listening on 127.0.0.1:" + nPort);
        while (true)
        {
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start(listener.AcceptSocket());
        }
    }

    private static void XdatLoad(string strFile)
    {
        XmlDocument xdoc = new XmlDocument();
        xdoc.Load(strFile);
        foreach (XmlNode nodeCh in xdoc.SelectNodes("/Root/Audio/*"))
        {
            int nIO = nodeCh.Name.StartsWith("In") ? 0 : 1;
            int nCh = int.Parse(nodeCh.Name.Substring(nIO == 0 ? 2 : 3)) - 1;
            foreach (XmlNode node in nodeCh.ChildNodes)
            {
                if (node.Name.StartsWith("Int_"))
                {
                    string[] strVal = node.InnerText.Split(',');
                    for (int i = 0; i < strVal.Length; i++)
                    {
                        int n;
                        int.TryParse(strVal[i].Trim(), out n);
                        Set(datStartup, node.Name.Substring(4), nIO, nCh, i, n);
                    }
                }
            }
        }
    }

    private static string Key(string strReg, int nIO, int nCh)
    {
        return strReg + " " + nIO + " " + nCh;
    }

    private static void Set(Store dat, string strReg, int nIO, int nCh, int nIdx, int nVal)
    {
        string strKey = Key(strReg, nIO, nCh);
        if (!dat.ContainsKey(strKey))
        {
            dat[strKey] = new SortedDictionary<int, int>();
        }
        dat[strKey][nIdx] = nVal;
    }

    private static bool IsAudio(string strKey)
    {
        return strKey[0] != '%' && !strKey.StartsWith("SC") && !strKey.StartsWith("MTR0 ");
    }

    private static Store Copy(Store dat, bool bAudio)
    {
        Store datCopy = new Store(StringComparer.Ordinal);
        foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dat)
        {
            if (!bAudio || IsAudio(kv.Key))
            {
                datCopy[kv.Key] = new SortedDictionary<int, int>(kv.Value);
            }
        }
        return datCopy;
    }

    private static Dev GetDev(int nDev)
    {
        Dev dev;
        if (!devs.TryGetValue(nDev, out dev))
        {
            dev = new Dev();
            dev.dat = Copy(datStartup, false);
            string strName = "Device          ";
            for (int i = 0; i < 16; i++)
            {
                Set(dev.dat, "%ND0", -1, -1, i, strName[i] - 0x20);
            }
            string strVer = "0301";
            for (int i = 0; i < 4; i++)
            {
                Set(dev.dat, "%NV0", -1, -1, i, strVer[i]);
            }
            Set(dev.dat, "%CE0", -1, -1, 0, 1);
            Set(dev.dat, "%Pn0", -1, -1, 0, 0);
            devs[nDev] = dev;
        }
        return dev;
    }

    private static void Receive(Socket sock, List<byte> buf)
    {
        byte[] nRead = new byte[4096];
        int n = sock.Receive(nRead);
        if (n <= 0)
        {
            throw new IOException("closed");
        }
        for (int i = 0; i < n; i++)
        {
            buf.Add(nRead[i]);
        }
    }

    private static void Serve(object objSock)
    {
        Socket sock = (Socket)objSock;
        List<byte> buf = new List<byte>();
        try
        {
            while (true)
            {
                Receive(sock, buf);
                while (true)
                {
                    int nStart = buf.IndexOf(1);
                    buf.RemoveRange(0, nStart < 0 ? buf.Count : nStart);
                    int nEnd = buf.IndexOf(2);
                    if (nEnd < 0)
                    {
                        break;
                    }
                    byte[] rx = buf.GetRange(0, nEnd + 1).ToArray();
                    buf.RemoveRange(0, nEnd + 1);
                    if (Handle(sock, rx))
                    {
                        Boot(sock, buf);
                    }
                }
            }
        }
        catch (Exception)
        {
        }
        sock.Close();
    }

    // Walks the tokens as Port.OnTimer0 does; one Entry per 31
    private static List<Entry> Parse(byte[] rx)
    {
        List<Entry> entries = new List<Entry>();
        Entry e = new Entry();
        e.strReg = "";
        e.nIO = e.nCh = e.nIdx = -1;
        int n = 3;
        while (n < rx.Length - 2)
        {
            byte nTmp = rx[n++];
            if (nTmp >= 3 && nTmp < 8)
            {
                e.strReg = "";
                for (int i = 0; i < nTmp - 3 + 4; i++)
                {
                    e.strReg += (char)rx[n++];
                }
            }
            else if (nTmp == 9)
            {
                e.nIO = AscToNum(rx, n++, 1);
            }
            else if (nTmp == 10)
            {
                e.nCh = AscToNum(rx, n++, 1);
            }
            else if (nTmp == 11)
            {
                e.nIdx = AscToNum(rx, n++, 1);
            }
            else if (nTmp == 12)
            {
                n++;
            }
            else if (nTmp >= 16 && nTmp < 31)
            {
                e.nVal = AscToNum(rx, n, nTmp - 16 + 1);
                e.bVal = true;
                n += nTmp - 16 + 1;
            }
            else if (nTmp == 31)
            {
                entries.Add(e);
                e.bVal = false;
            }
        }
        return entries;
    }

    // Answers one datagram; true when the boot loader is to be entered
    private static bool Handle(Socket sock, byte[] rx)
    {
        byte nDevAsc = rx[2];
        List<Entry> entries = Parse(rx);
        Entry eLast = new Entry();
        eLast.strReg = "";
        eLast.nIO = eLast.nCh = -1;
        if (entries.Count > 0)
        {
            eLast = entries[entries.Count - 1];
        }
        string strReg = eLast.strReg;
        List<byte> tx = new List<byte>();
        lock (lockState)
        {
            Dev dev = GetDev(AscToNum(rx, 2, 1));
            if (rx[1] == 'W')
            {
                foreach (Entry e in entries)
                {
                    if (e.bVal && e.strReg == "%PN0")
                    {
                        if (e.nIdx >= 0 && e.nIdx < 12)
                        {
                            dev.nPendName[e.nIdx] = e.nVal;
                        }
                    }
                    else if (e.bVal)
                    {
                        Set(dev.dat, e.strReg, e.nIO, e.nCh, Math.Max(e.nIdx, 0), e.nVal);
                    }
                }
                int nProg = eLast.nVal;
                if (strReg == "%PS0" && nProg >= 0 && nProg < 14)
                {
                    dev.datProg[nProg] = Copy(dev.dat, true);
                    for (int i = 0; i < 12; i++)
                    {
                        dev.nProgName[nProg, i] = dev.nPendName[i];
                    }
                    tx.AddRange(rx);
                }
                else if (strReg == "%PR0" && nProg >= 0 && nProg < 14)
                {
                    if (dev.datProg[nProg] != null)
                    {
                        Store dat = Copy(dev.datProg[nProg], false);
                        foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dev.dat)
                        {
                            if (!IsAudio(kv.Key))
                            {
                                dat[kv.Key] = kv.Value;
                            }
                        }
                        dev.dat = dat;
                    }
                    Set(dev.dat, "%Pn0", -1, -1, 0, nProg);
                    tx.AddRange(rx);
                }
                else if ((strReg == "%SD0" && nProg == 0) || strReg == "%PU0" || strReg == "%PD0")
                {
                    tx.AddRange(rx);
                }
                else if (strReg == "%RS0" && nProg == 0x5F)
                {
                    return true;
                }
                else
                {
                    tx.AddRange(End(Begin(nDevAsc)));
                }
            }
            else if (strReg == "%SU0")
            {
                foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dev.dat)
                {
                    if (IsAudio(kv.Key))
                    {
                        tx.AddRange(Datagram(nDevAsc, kv.Key, kv.Value));
                    }
                }
                tx.AddRange(Datagram(nDevAsc, Key("%ND0", -1, -1), dev.dat[Key("%ND0", -1, -1)]));
                tx.AddRange(Datagram(nDevAsc, Key("%NV0", -1, -1), dev.dat[Key("%NV0", -1, -1)]));
                for (int p = 0; p < 14; p++)
                {
                    SortedDictionary<int, int> vals = new SortedDictionary<int, int>();
                    for (int i = 0; i < 12; i++)
                    {
                        vals[i] = dev.nProgName[p, i];
                    }
                    tx.AddRange(Datagram(nDevAsc, Key("%PN0", -1, p), vals));
                }
                tx.AddRange(Datagram(nDevAsc, Key("%Pn0", -1, -1), dev.dat[Key("%Pn0", -1, -1)]));
                DateTime now = DateTime.Now;
                int[] nClock = { now.Year % 100, now.Month - 1, now.Day - 1, (int)now.DayOfWeek, now.Hour, now.Minute, now.Second };
                SortedDictionary<int, int> valsClock = new SortedDictionary<int, int>();
                for (int i = 0; i < 7; i++)
                {
                    valsClock[i] = nClock[i];
                }
                tx.AddRange(Datagram(nDevAsc, Key("%CL0", -1, -1), valsClock));
                tx.AddRange(Datagram(nDevAsc, Key("%CE0", -1, -1), dev.dat[Key("%CE0", -1, -1)]));
                foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dev.dat)
                {
                    string strKeyReg = kv.Key.Split(' ')[0];
                    if ((kv.Key[0] == '%' || kv.Key.StartsWith("SC")) && !strSpecial.Contains(" " + strKeyReg + " "))
                    {
                        tx.AddRange(Datagram(nDevAsc, kv.Key, kv.Value));
                    }
                }
                tx.AddRange(Datagram(nDevAsc, Key("%SU0", -1, -1), null));
            }
            else if (strReg == "MTR0")
            {
                List<byte> txMtr = Begin(nDevAsc);
                AddReg(txMtr, "MTR0");
                foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dev.dat)
                {
                    string[] strKey = kv.Key.Split(' ');
                    if (strKey[0] == "GAN0")
                    {
                        int nGain, nMute;
                        kv.Value.TryGetValue(0, out nGain);
                        SortedDictionary<int, int> valsMute;
                        dev.dat.TryGetValue(Key("MUT0", int.Parse(strKey[1]), int.Parse(strKey[2])), out valsMute);
                        if (valsMute == null || !valsMute.TryGetValue(0, out nMute))
                        {
                            nMute = 0;
                        }
                        AddNum(txMtr, 9, int.Parse(strKey[1]));
                        AddNum(txMtr, 10, int.Parse(strKey[2]));
                        AddNum(txMtr, 11, 0);
                        // In this stub the meter level is computed from the stored gain and mute,
                        // not measured, whereas a real processor's meters follow the audio signal.
                        AddVal(txMtr, nMute > 0 ? 0 : Math.Min(255, nGain * 255 / 72));
                        txMtr.Add(31);
                    }
                }
                tx.AddRange(End(txMtr));
            }
            else
            {
                foreach (KeyValuePair<string, SortedDictionary<int, int>> kv in dev.dat)
                {
                    string[] strKey = kv.Key.Split(' ');
                    if (strKey[0] == strReg && (eLast.nIO < 0 || int.Parse(strKey[1]) == eLast.nIO) && (eLast.nCh < 0 || int.Parse(strKey[2]) == eLast.nCh))
                    {
                        tx.AddRange(Datagram(nDevAsc, kv.Key, kv.Value));
                    }
                }
                if (tx.Count == 0)
                {
                    tx.AddRange(End(Begin(nDevAsc)));
                }
            }
        }
        sock.Send(tx.ToArray());
        return false;
    }

    // Boot loader: 0x02 every 100 ms until 0x02 id 0x03, then <ACK> and 128 blocks when the id is ours
    private static void Boot(Socket sock, List<byte> buf)
    {
        int i = -1;
        while (i < 0)
        {
            sock.Send(new byte[] { 2 });
            Thread.Sleep(100);
            if (sock.Available > 0)
            {
                Receive(sock, buf);
            }
            for (int j = 0; j + 2 < buf.Count && i < 0; j++)
            {
                if (buf[j] == 2 && buf[j + 2] == 3)
                {
                    i = j;
                }
            }
        }
        int nID = buf[i + 1];
        buf.RemoveRange(0, i + 3);
        if (nID != nBootID)
        {
            return;
        }
        sock.Send(nAck);
        for (int nBlock = 0; nBlock < nBlockMax; nBlock++)
        {
            while (buf.Count < nBlockSize)
            {
                Receive(sock, buf);
            }
            // In this stub each block is dropped unread, so an upgrade changes nothing, whereas a
            // real boot loader keeps the firmware it is sent.
            buf.RemoveRange(0, nBlockSize);
            sock.Send(nAck);
        }
    }

    private static int AscToNum(byte[] buf, int nOffset, int nLen)
    {
        int n = 0;
        for (int i = 0; i < nLen; i++)
        {
            n = (n << 6) | ((buf[nOffset + i] - 0x30) & 0x3F);
        }
        return n;
    }

    private static byte NumToAsc(int n, int nDigit)
    {
        return (byte)(0x30 + ((n >> (6 * nDigit)) & 0x3F));
    }

    private static List<byte> Begin(byte nDevAsc)
    {
        return new List<byte> { 1, (byte)'A', nDevAsc };
    }

    private static void AddReg(List<byte> tx, string strReg)
    {
        tx.Add((byte)(strReg.Length - 4 + 3));
        foreach (char c in strReg)
        {
            tx.Add((byte)c);
        }
    }

    private static void AddNum(List<byte> tx, int nToken, int n)
    {
        tx.Add((byte)nToken);
        tx.Add(NumToAsc(n, 0));
    }

    private static void AddVal(List<byte> tx, int n)
    {
        int nLen = 1;
        while (nLen < 6 && (n >> (6 * nLen)) != 0)
        {
            nLen++;
        }
        tx.Add((byte)(16 + nLen - 1));
        for (int j = nLen - 1; j >= 0; j--)
        {
            tx.Add(NumToAsc(n, j));
        }
    }

    private static byte[] End(List<byte> tx)
    {
        byte nCS = 0;
        foreach (byte b in tx)
        {
            nCS += b;
        }
        tx.Add(NumToAsc(nCS, 0));
        tx.Add(2);
        return tx.ToArray();
    }

    // One answer datagram: register, [9 io], [10 ch], then 11 index, value, 31 per stored index (none when vals is null)
    private static byte[] Datagram(byte nDevAsc, string strKey, SortedDictionary<int, int> vals)
    {
        string[] str = strKey.Split(' ');
        List<byte> tx = Begin(nDevAsc);
        AddReg(tx, str[0]);
        if (int.Parse(str[1]) >= 0)
        {
            AddNum(tx, 9, int.Parse(str[1]));
        }
        if (int.Parse(str[2]) >= 0)
        {
            AddNum(tx, 10, int.Parse(str[2]));
        }
        if (vals != null)
        {
            foreach (KeyValuePair<int, int> kv in vals)
            {
                AddNum(tx, 11, kv.Key);
                AddVal(tx, kv.Value);
                tx.Add(31);
            }
        }
        return End(tx);
    }
}
