/*
 * Holds the whole working state in fixed-size arrays: setting indices per device, direction and
 * channel, system settings per device, module definitions, windows and their controls. It loads
 * and saves that state as XML files. Each reader keeps a stack of open element names as the
 * current path. When a start tag completes a known path, it sets a flag so that the next text node
 * goes to the right parameter. Settings are stored as step indices: DatGetUsr turns an index into
 * a user value through up to three linear sections defined by a module, and DatSet clamps an index
 * and sends it through the frame. Modules must be loaded first, because the data file reader, the
 * value lookups and DatSet all resolve a setting through ModIdx over the loaded modules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Xml;// XmlDocument

namespace XConsole
{
    // Document stores all currently defined data

    public class Doc
    {
        // Attributes

        WndFrame wndFrame;	// handle for objects that call Doc

        /// <summary>
        /// Supplies the folder-path patterns the XML readers match against, plus the string and
        /// number helpers (SubString, StrToInt32, NumToStr, GetArrayInt) used throughout.
        /// </summary>
        private Sys         sys = new Sys();
        private DatInfo     datInfo = new DatInfo();
        private CtlInfo     ctlInfo = new CtlInfo();

        public Color        colorBack = Color.LightGray;
        public int          nCtlCount, nWndCount, nModCount;
        public bool         bSetup, bSecurityOn = true;
        public string       strDevVer;
        public bool         bGraphPlotPhase;
        public int          nEQCtlNum;
        public int          nXCtlNum;
        public bool         bPortConnect;
        public int          nYear, nMonth, nDayOfMonth, nDayOfWeek,
                            nHour, nMin, nSec;
        public bool         bClockEnable;
        public int          nDevNetworkID;
        public int          nPanelMode, nPanelNum;
        public int          nDaylightSummerMonth, nDaylightSummerWeek,
                            nDaylightWinterMonth, nDaylightWinterWeek;
        public bool         bDaylightEnable;
        public Config       config = new Config();

        /// <summary>
        /// The control, window and module arrays have fixed capacities of 1000, 50 and 100. Only
        /// the first nCtlCount, nWndCount and nModCount slots are live. CtlNew, WndNew and ModNew
        /// return false once these are full, and the delete methods keep the live slots packed from
        /// index zero.
        /// </summary>
        public Ctl[]        ctl = new Ctl[1000];         // Window Control Objects
        public Wnd[]        wnd = new Wnd[50];          // Windows
        public Mod[]        mod = new Mod[100];         // Control Modules
        public string[]     strStatus = new string[32];
        /// <summary>
        /// Indexed as [device 0-31, direction 0-1, channel 0-7]. Data files write direction 0 as
        /// In1..In6 and direction 1 as Out1..Out4, so the other channel slots are never saved.
        /// </summary>
        public Dat[,,]      dat = new Dat[32,2,8];      // Current Settings
        public DatSys[]     datSys = new DatSys[32];    // System Settings
        public bool[]       bProg = new bool[32];       // Upload Download Flag
        public int[]        nProgNum = new int[32];
        public string[]     strFileName = new string[32];
        public bool         bGraphPlotMag = true;
        public bool[]       bGraphPlotCh = new bool[8];
        public string[]     strLinkName = new string[32];
        public int[]        nLinkIO = new int[32];
        public int[,]       nLinkDev = new int[32,8];
        public int[,]       nLinkCh = new int[32,8];
        public ArrayList[]  nWndUsrTarget = new ArrayList[50];
        public string       strDevPassword = "\x02", strLogOnPassword = "";
        public string[]     strDevName = new string[32];
        /// <summary>
        /// Fifteen program-name slots per device. ProgName reads this table only for program
        /// numbers below 14.
        /// </summary>
        public string[,]    strDevProgName = new string[32,15];
        public int[]        nDevSampling = new int[32];
        public int[]        nDevSchedRun = new int[32];
        public int[]        nDevSchedStartLevel = new int[32];
        public int[]        nDevSchedBypass = new int[32];
        public int[,]       nDevSchedRampBypass = new int[32,4];
        public int[,]       nDevSchedStartDate = new int[32,3];
        public int[]        nDevSchedSetDays = new int[32];
        public int[]        nDevSchedDaysRemain = new int[32];
        public int[]        nIPAdr = new int[4];
        public int[]        nIPGateway = new int[4];
        public int[]        nIPSubnet = new int[4];
        public bool[]       bUpsyncPass = new bool[32];

        // Document constructor
        //
        public Doc(WndFrame _wndFrame)
        {
            wndFrame = _wndFrame;

            config.Init();

            // Every device, direction, channel, window, control and module slot gets an object
            // here, so later code can index any slot without a null check. Direction row 0 is
            // initialised with false and row 1 with true.
            for(int nDev=0; nDev<32; nDev++)
            {
                bProg[nDev] = false;

                datSys[nDev] = new DatSys();
                datSys[nDev].Init(nDev);

                for(int Out_In=0; Out_In<2; Out_In++)
                {
                    for(int nCh=0; nCh<8; nCh++)
                    {
                        dat[nDev, Out_In, nCh] = new Dat();
                        if(Out_In == 0) dat[nDev, Out_In, nCh].Init(false);
                        else            dat[nDev, Out_In, nCh].Init(true);
                    }
                }
            }

            for(int i=0; i<50; i++) wnd[i] = new Wnd();
            for(int i=0; i<1000; i++) ctl[i] = new Ctl();
            for(int i=0; i<100; i++) mod[i] = new Mod();
        }
        //-------------------------------------------------------------
        // XML File Browser

        public void XmlFileView()
        {
            // Lets the user pick a data file and passes its path to an external browser process
            // for viewing. Nothing is loaded into the document.
            OpenFileDialog open = new OpenFileDialog();
            open.Filter = "Data files (*.xdat)|*.xdat";
            if(open.ShowDialog() == DialogResult.OK)
            {
                System.Diagnostics.Process.Start("IExplore.exe", open.FileName);
            }
        }

        // XML Folder Match Function
        //
        public bool XmlFolderMatch(ArrayList strMatch1, string[] strMatch2, int nLevel)
        {
            // Compares only the first nLevel names of the current element path with a stored
            // pattern. For example, a path of five names matched at level 4 ignores the fifth
            // name. Either list being shorter than nLevel gives false.
            if(strMatch1.Count >= nLevel && strMatch2.Length >= nLevel)
            {
                for(int i=0; i<nLevel; i++)
                {
                    if(strMatch2[i] != (string)strMatch1[i]) return false;
                }
                return true;
            }
            return false;
        }

        // XML Create Node Function
        //
        private XmlElement XmlCreateElement(
            XmlDocument doc, string strElem, string strValue, XmlElement parent)
        {
            // Appends the new element to the parent before setting its text, and returns it so
            // callers can nest further elements under it.
            XmlElement elem = doc.CreateElement(strElem);
            parent.AppendChild(elem);
            elem.InnerText = strValue;
            return elem;
        }

        // XML Configuration Open Method
        //
        public bool XmlConfigOpen(bool bStartup)
        {
            // nSysIdx carries the configuration parameter index from the start tag that found it
            // to the text node that supplies its value.
            int nSysIdx = -1;
            string value, strCfgFile;
            bool bKeyInFolder = false;
            bool bKeyInFormat = false;
            bool bKeyInVersion = false;
            bool bConfigFormat = false;
            bool bConfigVersion = false;
            bool bInSysKeyFolder = false;
            XmlTextReader reader;




            // Works as a stack of open element names: start tags push and end tags pop. Its Count
            // is therefore the nesting depth of the current node, and the keyword checks below
            // dispatch on that depth.
            ArrayList strKeyFolder = new ArrayList();

            // At startup the file name is fixed to XStartup.xcfg in the program folder. Otherwise
            // a cancelled dialog returns false before anything is read.
            if(!bStartup)
            {
                OpenFileDialog open = new OpenFileDialog();
                open.Filter = "Configuration files (*.xcfg)|*.xcfg";
                if(open.ShowDialog() == DialogResult.OK)
                {
                    strCfgFile = open.FileName;
                }
                else return false;
            }
            else strCfgFile = Application.StartupPath+"\\XStartup.xcfg";
     
            reader = new XmlTextReader(strCfgFile);
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // Without a resolver the reader does not fetch external references named in the file.
            // Whitespace nodes are skipped, so a Text node is always a real value.
            reader.XmlResolver = null;

            try
            {
                while(reader.Read())
                {
                    // bKeyInFolder stays true from a start tag until the next end tag. The depth
                    // checks below therefore run both on the start tag and on the text node that
                    // follows it.
                    if(reader.NodeType == XmlNodeType.Element)
                    {
                        bKeyInFolder = true;
                        strKeyFolder.Add(reader.Name);
                    }
                    else if(reader.NodeType == XmlNodeType.Text)
                    {
                        // Each pending flag consumes exactly one text value and is then cleared. A
                        // value is written only if the matching start tag was recognised on the
                        // previous step.
                        value = reader.Value;

                        if(bKeyInFormat)
                        {
                            if(value == "XConfig") bConfigFormat = true;
                            bKeyInFormat = false;
                        }
                        if(bKeyInVersion)
                        {
                            if(value == "3.01") bConfigVersion = true;
                            bKeyInVersion = false;
                        }
                        if(bInSysKeyFolder)
                        {
                            config.SetParamRaw(nSysIdx, value);
                            bInSysKeyFolder = false;
                        }
                    }
                    else if(reader.NodeType == XmlNodeType.EndElement)
                    {
                        // Clearing the flags here means that an element with no text node does not
                        // pass its pending target on to a later element.
                        bKeyInFolder = false;
                        bInSysKeyFolder = false;
                        strKeyFolder.RemoveAt(strKeyFolder.Count-1);
                    }

                    // check for keyword & process
                    if(strKeyFolder.Count == 2)
                    {
                        // The Format and Version values sit two levels deep, directly under the
                        // root, which is where XmlConfigSave writes them.
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderFormat, 2))
                        {
                            bKeyInFormat = true;
                        }
                    }
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderVersion, 2))
                        {
                            bKeyInVersion = true;
                        }
                    }
                    else if(strKeyFolder.Count == 3)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderSys, 2))
                        {
                            // Only names that config already knows get a value. An unknown System
                            // entry is skipped, unlike the data and module readers, which append
                            // unknown names.
                            if((nSysIdx = 
                                config.GetParamIdx((string)strKeyFolder[2])) >= 0)
                            {
                                bInSysKeyFolder = true;
                            }
                        }
                    }
                } // end while loop
            }
            catch
            {
                // Any exception during reading, including a missing or malformed file, ends the
                // load with a message and false. The finally block still closes the reader.
                MessageBox.Show("Configuration File Error", "Error");
                return false;
            }
            finally
            {
                if(reader != null) reader.Close();
            }
            // The version flag is forced true before the check, so only the Format text decides
            // the result. Values already read have been applied to config even when false is
            // returned.
            bConfigVersion = true;
            if(!bConfigFormat || !bConfigVersion)
            {
                MessageBox.Show("Configuration File Error!", "Error");
            }
            if(bConfigFormat) return bConfigVersion;
            else return false;
        }
        // XML Configuration Save Method
        //
        public void XmlConfigSave(bool bAuto)
        {
            int i;
            string strCfgFile;
            
            XmlElement sysElem;
          
            XmlDocument xdoc = new XmlDocument();
            XmlTextWriter writer;
            SaveFileDialog save;

            // With bAuto set, the file is written straight to the startup file that XmlConfigOpen
            // reads at startup. Otherwise a cancelled dialog leaves without writing.
            if(!bAuto)
            {
                // prompt user for config file
                save = new SaveFileDialog();
                save.Filter = "Configuration files (*.xcfg)|*.xcfg";
                if(save.ShowDialog() == DialogResult.OK)
                {
                    strCfgFile = save.FileName;
                }
                else return;
            }
            else strCfgFile = Application.StartupPath+"\\XStartup.xcfg";

            
            // save config file
            writer = new XmlTextWriter(strCfgFile, null);
            writer.Formatting = Formatting.Indented;
            // Writes indented output and uses single quotes around attribute values, such as the
            // namespace declaration on the root.
            writer.QuoteChar = '\'';


            // Parsing a fixed root string gives the document a DocumentElement to attach children
            // to. It also carries the namespace declaration onto the saved root.
            string xmlstr = "<Root xmlns:id='XConfig_v1.00'>" +
                                "</Root>";

            xdoc.Load(new StringReader(xmlstr));

            XmlCreateElement(xdoc, "Format", "XConfig", xdoc.DocumentElement);
            XmlCreateElement(xdoc, "Version", "3.01", xdoc.DocumentElement);

            sysElem = XmlCreateElement(xdoc, "System", "", xdoc.DocumentElement);
            
            // Each configuration parameter becomes one element under System, named by its title
            // and holding its raw text. This is the depth-three layout that XmlConfigOpen reads
            // back.
            for(i=0; i<config.strParam.Count; i++)
            {
                XmlCreateElement(xdoc, config.GetParamTitle(i), config.GetParamRaw(i), sysElem);
            }
            
            xdoc.Save(writer);
            writer.Close();
        }
        //-------------------------------------------------------------
        // DAT File Operation
        //
        // XML Dat File Open Method
        //
        public bool XmlDatOpen(int nDev, bool bStartup, string strFile)
        {
            int nParamIdx = -1;
            int Out_In = 0, nCh = 0;
            string value;
            bool bKeyInFolder = false;
            bool bKeyInFormat = false;
            bool bKeyInVersion = false;
            bool bDataFormat = false;
            bool bDataVersion = false;
            bool bInSysKeyFolder = false;
            bool bInAudioKeyFolder = false;
            XmlTextReader reader;


            ArrayList strKeyFolder = new ArrayList();

            // An empty strFile opens a dialog, while a given path is used as is. At startup, any
            // passed path is replaced by the fixed startup data file.
            if(!bStartup)
            {
                if(strFile == "")
                {
                    OpenFileDialog open = new OpenFileDialog();
                    open.Filter = "Data files (*.xdat)|*.xdat";
                    if(open.ShowDialog() == DialogResult.OK)
                    {
                        strFile = open.FileName;
                    }
                    else return false;
                }
            }
            else strFile = Application.StartupPath+"\\XStartup_ASP-MG24.xdat";
     
            reader = new XmlTextReader(strFile);
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.XmlResolver = null;

            try
            {
                while(reader.Read())
                {
                    if(reader.NodeType == XmlNodeType.Element)
                    {
                        bKeyInFolder = true;
                        strKeyFolder.Add(reader.Name);
                    }
                    else if(reader.NodeType == XmlNodeType.Text)
                    {
                        value = reader.Value;

                        if(bKeyInFormat)
                        {
                            if(value == "XData") bDataFormat = true;
                            bKeyInFormat = false;
                        }
                        if(bKeyInVersion)
                        {
                            if(value == "3.01") bDataVersion = true;
                            bKeyInVersion = false;
                        }
                        // System values go to this device's system settings. Audio values go to
                        // the dat slot chosen by the last recognised InN or OutN element.
                        if(bInSysKeyFolder)
                        {
                            datSys[nDev].SetParamRaw(nParamIdx, value);
                            bInSysKeyFolder = false;
                        }
                        if(bInAudioKeyFolder)
                        {
                            dat[nDev, Out_In, nCh].SetParamRaw(nParamIdx, value);
                            bInAudioKeyFolder = false;
                        }
                    }
                    else if(reader.NodeType == XmlNodeType.EndElement)
                    {
                        bKeyInFolder = false;
                        bInSysKeyFolder = false;
                        bInAudioKeyFolder = false;
                        strKeyFolder.RemoveAt(strKeyFolder.Count-1);
                    }

                    // check for keyword & process
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderFormat, 2))
                        {
                            bKeyInFormat = true;
                        }
                    }
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderVersion, 2))
                        {
                            bKeyInVersion = true;
                        }
                    }
                    else if(strKeyFolder.Count == 3)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderSys, 2))
                        {
                            // A System name the device's settings do not know is appended as a
                            // name-plus-colon entry, and its index is taken from the new end of
                            // the list. The value is therefore kept, and XmlDatSave writes it
                            // again.
                            if((nParamIdx = datSys[nDev].GetParamIdx(
                                (string)strKeyFolder[2])) < 0)
                            {
                                // for backwards compatibility
                                datSys[nDev].strParam.Add((string)strKeyFolder[2]+":");
                                nParamIdx = datSys[nDev].strParam.Count - 1;
                            }
                            bInSysKeyFolder = true;
                        }
                    }
                    else if(strKeyFolder.Count == 4)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderAudio, 2))
                        {
                            // Audio parameters sit four levels deep (Root, Audio, channel element,
                            // parameter). A channel element named In followed by digits selects
                            // direction 0.
                            if(((string)strKeyFolder[2]).Length >= 3 &&
                                sys.SubString((string)strKeyFolder[2], 0, 2) == "In")
                            {
                                Out_In = 0;
                                // The digits after the prefix become the channel, lowered by one,
                                // so In1 selects channel 0 and In6 selects channel 5.
                                nCh = sys.StrToInt32(sys.SubString((string)strKeyFolder[2], 2, -1)) - 1;
                                // A parameter is read only if its title maps to a module that is
                                // currently loaded. XmlModulesOpen must therefore run before this
                                // reader, or every audio value is skipped.
                                if(ModIdx(datInfo.GetModFromTitle((string)strKeyFolder[3])) >= 0)
                                {
                                    if((nParamIdx = dat[nDev, Out_In, nCh].GetParamIdx(
                                        (string)strKeyFolder[3])) < 0)
                                    {
                                        // for backwards compatibility
                                        dat[nDev, Out_In, nCh].strParam.Add((string)strKeyFolder[3]+":");
                                        nParamIdx = dat[nDev, Out_In, nCh].strParam.Count - 1;
                                    }
                                    bInAudioKeyFolder = true;
                                }
                            }
                            // A channel element named Out followed by digits selects direction 1.
                            // For example, Out2 selects channel 1.
                            if(((string)strKeyFolder[2]).Length >= 4 &&
                                sys.SubString((string)strKeyFolder[2], 0, 3) == "Out")
                            {
                                Out_In = 1;
                                nCh = sys.StrToInt32(sys.SubString((string)strKeyFolder[2], 3, -1)) - 1;
                                if(ModIdx(datInfo.GetModFromTitle((string)strKeyFolder[3])) >= 0)
                                {
                                    if((nParamIdx = dat[nDev, Out_In, nCh].GetParamIdx(
                                        (string)strKeyFolder[3])) < 0)
                                    {
                                        // for backwards compatibility
                                        dat[nDev, Out_In, nCh].strParam.Add((string)strKeyFolder[3]+":");
                                        nParamIdx = dat[nDev, Out_In, nCh].strParam.Count - 1;
                                    }
                                    bInAudioKeyFolder = true;
                                }
                            }
                        }
                    }
                } // end while loop
            }
            catch
            {
                MessageBox.Show("Data File Error", "Error");
                return false;
            }
            finally
            {
                if(reader != null) reader.Close();
            }
            // clean up filename
            int n = strFile.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
            // Keeps only the part after the last path separator as the device's displayed file
            // name. For example, a path ending in \data\a.xdat stores a.xdat.
            if(n < 0) n = 0;
            strFileName[nDev] = sys.SubString(strFile, n+1, -1);
            bProg[nDev] = false;
            // As in the other readers, only the Format text decides the result. The settings have
            // already been changed, the file name recorded and the upload/download flag cleared,
            // even when false is returned.
            bDataVersion = true;
            if(!bDataFormat || !bDataVersion)
            {
                MessageBox.Show("Data File Error", "Error");
            }
            if(bDataFormat) return bDataVersion;
            else return false;
        }
        // XML Dat File Save Method
        //
        public void XmlDatSave( int nDev, string strFile)
        {
            int i, j;
            XmlElement sysElem, audioElem,
                audioInElem, audioOutElem;
            XmlDocument xdoc = new XmlDocument();
            XmlTextWriter writer;
            SaveFileDialog save;

            // An empty file name opens a save dialog, and cancelling it writes nothing. Any other
            // name is overwritten without a prompt.
            if(strFile == "")
            {
                // prompt user for dat file
                save = new SaveFileDialog();
                save.Filter = "Data files (*.xdat)|*.xdat";
                if(save.ShowDialog() == DialogResult.OK)
                {
                    strFile = save.FileName;
                }
                else return;
            }
            

            // save dat file
            writer = new XmlTextWriter(strFile, null);
            writer.Formatting = Formatting.Indented;
            writer.QuoteChar = '\'';

            string xmlstr = "<Root xmlns:id='XData_v1.00'>" +
                                "</Root>";

            xdoc.Load(new StringReader(xmlstr));

            XmlCreateElement(xdoc, "Format", "XData", xdoc.DocumentElement);
            XmlCreateElement(xdoc, "Version", "3.01", xdoc.DocumentElement);

            sysElem = XmlCreateElement(xdoc, "System", "", xdoc.DocumentElement);
           
            audioElem = XmlCreateElement(xdoc, "Audio", "", xdoc.DocumentElement);
            
            
            // System parameters go under System, each as an element named by its title with its
            // raw text. The InN and OutN blocks below go under Audio, giving the depths that
            // XmlDatOpen expects.
            for(i=0; i<datSys[nDev].strParam.Count; i++)
            {
                XmlCreateElement(xdoc, datSys[nDev].GetParamTitle(i),
                    datSys[nDev].GetParamRaw(i), sysElem);
            }

            // Only input channels 0-5 are written, named In1..In6 so that XmlDatOpen maps them
            // back to the same slots.
            for(j=0; j<6; j++)
            {
                audioInElem = XmlCreateElement(xdoc, "In"+sys.NumToStr(j+1), "", audioElem);
                for(i=0; i<dat[nDev, 0, j].strParam.Count; i++)
                {
                    XmlCreateElement(xdoc, dat[nDev, 0, j].GetParamTitle(i),
                        dat[nDev, 0, j].GetParamRaw(i), audioInElem);
                }
            }
            // Only output channels 0-3 are written, named Out1..Out4.
            for(j=0; j<4; j++)
            {
                audioOutElem = XmlCreateElement(xdoc, "Out"+sys.NumToStr(j+1), "", audioElem);
                for(i=0; i<dat[nDev, 1, j].strParam.Count; i++)
                {
                    XmlCreateElement(xdoc, dat[nDev, 1, j].GetParamTitle(i),
                        dat[nDev, 1, j].GetParamRaw(i), audioOutElem);
                }
            }

            xdoc.Save(writer);
            writer.Close();
            // clean up filename
            int n = strFile.LastIndexOfAny(new char[] { '\\', Path.DirectorySeparatorChar });
            if(n < 0) n = 0;
            // After a save, the device records the bare file name and clears its upload/download
            // flag, as it does after a load.
            strFileName[nDev] = sys.SubString(strFile, n+1, -1);
            bProg[nDev] = false;
        }
        //-------------------------------------------------------------
        // CAD Window File Operation
        //
        // XML File Open Method
        //
        public bool XmlCADOpen(bool bStartup)
        {
            int nParamIdx = -1;
            string value, strCadFile;
            bool bKeyInFolder = false;
            bool bKeyInFormat = false;
            bool bKeyInVersion = false;
            bool bCADFormat = false;
            bool bCADVersion = false;
            bool bInOwnKeyFolder = false;
            bool bCtlKeyInFolder = false;
            XmlTextReader reader;


            ArrayList strKeyFolder = new ArrayList();

            if(!bStartup)
            {
                OpenFileDialog open = new OpenFileDialog();
                open.Filter = "CAD Design files (*.xcad)|*.xcad";
                if(open.ShowDialog() == DialogResult.OK)
                {
                    strCadFile = open.FileName;
                }
                else return false;
            }
            else strCadFile = Application.StartupPath+"\\XStartup_ASP-MG24.xcad";

            // Clear all window data
            nWndCount = 0;
            // The counts are reset before reading, so WndNew and CtlNew refill the slots from
            // zero. All window slots are re-initialised here, while each control slot is
            // re-initialised by CtlNew as the reader reaches it.
            nCtlCount = 0;

            for(int i=0; i<50; i++) wnd[i].Init(i);

            // create XmlTextReader object
            reader = new XmlTextReader(strCadFile);
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.XmlResolver = null;

            try
            {
                while(reader.Read())
                {
                    if(reader.NodeType == XmlNodeType.Element)
                    {
                        bKeyInFolder = true;
                        strKeyFolder.Add(reader.Name);
                    }
                    else if(reader.NodeType == XmlNodeType.Text)
                    {
                        value = reader.Value;

                        if(bKeyInFormat)
                        {
                            if(value == "XCAD") bCADFormat = true;
                            bKeyInFormat = false;
                        }
                        if(bKeyInVersion)
                        {
                            if(value == "3.01") bCADVersion = true;
                            bKeyInVersion = false;
                        }
                        if(bInOwnKeyFolder)
                        {
                            // Window parameters always go to the most recently created window,
                            // nWndCount-1. This relies on a Window start tag always coming before
                            // its parameters.
                            if(nParamIdx >= 0)
                                wnd[nWndCount-1].SetParamRaw(nParamIdx, value);
                            bInOwnKeyFolder = false;
                        }
                        // Control parameters go to the most recently created control, nCtlCount-1.
                        // That control is the one made for the enclosing control-type element.
                        if(bCtlKeyInFolder)
                        {
                            if(nParamIdx >= 0)
                                ctl[nCtlCount-1].SetParamRaw(nParamIdx, value);
                            bCtlKeyInFolder = false;
                        }
                    }
                    else if(reader.NodeType == XmlNodeType.EndElement)
                    {
                        bKeyInFolder = false;
                        bInOwnKeyFolder = false;
                        bCtlKeyInFolder = false;
                        strKeyFolder.RemoveAt(strKeyFolder.Count-1);
                    }

                    // check for keyword & process
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderFormat, 2))
                        {
                            bKeyInFormat = true;
                        }
                    }
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderVersion, 2))
                        {
                            bKeyInVersion = true;
                        }
                    }
                    else if(strKeyFolder.Count == 3)
                    {
                        // Each Window element at depth three (Root, Child, Window) creates a new
                        // window slot.
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderWindow, 3))
                        {
                            WndNew();
                        }
                    }
                    else if(strKeyFolder.Count == 5)
                    {
                        // At depth five under a window's Own element, the fifth name is looked up
                        // as a window parameter. Unknown names are ignored.
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderWindowOwn, 4))
                        {
                            if((nParamIdx = wnd[nWndCount-1].GetParamIdx(
                                (string)strKeyFolder[4])) >= 0)
                            {
                                bInOwnKeyFolder = true;
                            }
                        }
                        // At depth five under a window's Child element, the fifth name is a
                        // control type. A control is created only if CtlInfo accepts the type, and
                        // it is attached to the latest window.
                        if(XmlFolderMatch(strKeyFolder, sys.strXmlFolderWindowChild, 4))
                        {
                            if(bKeyInFolder && ctlInfo.StrTypeValid((string)strKeyFolder[4]))
                            {
                                CtlNew(nWndCount-1, (string)strKeyFolder[4]);
                            }
                        }
                    }
                    else if(strKeyFolder.Count == 6)
                    {
                        // At depth six, the sixth name is a parameter of the control just created.
                        // Unknown names are ignored rather than appended.
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderWindowChild, 4))
                        {
                            if((nParamIdx = ctl[nCtlCount-1].GetParamIdx(
                                (string)strKeyFolder[5])) >= 0)
                            {
                                bCtlKeyInFolder = true;
                            }
                        }
                    }
                } // end while loop
            }
            catch
            {
                MessageBox.Show("CAD Design File Error", "Error");
                return false;
            }
            finally
            {
                if(reader != null) reader.Close();
            }
            // Rebuilds the per-type counters and ordinals of every loaded window once all its
            // controls are attached.
            for(int i=0; i<nWndCount; i++)
            {
                WndUpdate(i);
            }
            bCADVersion = true;
            if(!bCADFormat || !bCADVersion)
            {
                MessageBox.Show("CAD Design File Error!", "Error");
            }
            if(bCADFormat) return bCADVersion;
            else return false;
        }
        //
        // XML CAD Save Method
        //
        public void XmlCADSave(bool bAuto)
        {
            int i, j, k;
            string strCadFile;
            XmlElement ownElem, childElem, windowElem,
                        windowOwnElem, windowChildElem, ctlElem;
            XmlDocument xdoc = new XmlDocument();
            XmlTextWriter writer;
            SaveFileDialog save;

            if(!bAuto)
            {
                // prompt user for cad file
                save = new SaveFileDialog();
                save.Filter = "CAD Design files (*.xcad)|*.xcad";
                if(save.ShowDialog() == DialogResult.OK)
                {
                    strCadFile = save.FileName;
                }
                else return;
            }
            else strCadFile = Application.StartupPath+"\\XStartup_ASP-MG24.xcad";

            
            // save cad file
            writer = new XmlTextWriter(strCadFile, null);
            writer.Formatting = Formatting.Indented;
            writer.QuoteChar = '\'';

            string xmlstr = "<Root xmlns:id='XCAD_v1.00'>" +
                                "</Root>";

            xdoc.Load(new StringReader(xmlstr));

            XmlCreateElement(xdoc, "Format", "XCAD", xdoc.DocumentElement);
            XmlCreateElement(xdoc, "Version", "3.01", xdoc.DocumentElement);

            // Writes an empty top-level Own, then a Child holding one Window per live window. Each
            // Window has Own, with the window parameters, and Child, with one element per control
            // named by its type. This matches the depths XmlCADOpen reads: 3, 5 and 6.
            ownElem = XmlCreateElement(xdoc, "Own", "", xdoc.DocumentElement);

            childElem = XmlCreateElement(xdoc, "Child", "", xdoc.DocumentElement);

            for(i=0; i<nWndCount; i++)
            {
                windowElem = XmlCreateElement(xdoc, "Window", "", childElem);
                
                windowOwnElem = XmlCreateElement(xdoc, "Own", "", windowElem);
               
                windowChildElem = XmlCreateElement(xdoc, "Child", "", windowElem);

                for(j=0; j<wnd[i].strParam.Count; j++)
                {
                    XmlCreateElement(xdoc, wnd[i].GetParamTitle(j), wnd[i].GetParamRaw(j), windowOwnElem);
                }
                // Controls are written in the order of the window's child-ID list, so reloading
                // recreates them in that order with new consecutive IDs.
                for(j=0; j<wnd[i].nChildCtlID.Count; j++)
                {
                    int nCtlID = (int)wnd[i].nChildCtlID[j];
                    ctlElem = XmlCreateElement(xdoc, ctl[nCtlID].strType, "", windowChildElem);
                    
                    for(k=0; k<ctl[nCtlID].strParam.Count; k++)
                    {
                        XmlCreateElement(xdoc, ctl[nCtlID].GetParamTitle(k), ctl[nCtlID].GetParamRaw(k), ctlElem);
                    }
                }
            }
            xdoc.Save(writer);
            writer.Close();
        }
        
        
        
        // XML Systems Module File Open Method
        //
        public bool XmlModulesOpen()
        {
            int nParamIdx = -1;
            string value;
            bool bKeyInFolder = false;
            bool bKeyInFormat = false;
            bool bKeyInVersion = false;
            bool bSysFormat = false;
            bool bSysVersion = false;
            bool bSysKeyFolder = false;
            XmlTextReader reader;


            ArrayList strKeyFolder = new ArrayList();

            // Only the count is reset. Each module slot is re-initialised by ModNew as its element
            // is read, and any older slots beyond the new count are no longer searched by ModIdx.
            nModCount = 0;      // Clear all module data

            // The module file is always read from XStartup.xmod in the program folder, with no
            // dialog.
            reader = new XmlTextReader(Application.StartupPath+"\\XStartup.xmod");
            reader.WhitespaceHandling = WhitespaceHandling.None;
            reader.XmlResolver = null;

            try
            {
                while(reader.Read())
                {
                    if(reader.NodeType == XmlNodeType.Element)
                    {
                        bKeyInFolder = true;
                        strKeyFolder.Add(reader.Name);
                    }
                    else if(reader.NodeType == XmlNodeType.Text)
                    {
                        value = reader.Value;

                        if(bKeyInFormat)
                        {
                            if(value == "XModules") bSysFormat = true;
                            bKeyInFormat = false;
                        }
                        if(bKeyInVersion)
                        {
                            if(value == "3.01") bSysVersion = true;
                            bKeyInVersion = false;
                        }
                        if(bSysKeyFolder)
                        {
                            if(nParamIdx >= 0)
                                mod[nModCount-1].SetParamRaw(nParamIdx, value);
                            bSysKeyFolder = false;
                        }
                    }
                    else if(reader.NodeType == XmlNodeType.EndElement)
                    {
                        bKeyInFolder = false;
                        bSysKeyFolder = false;
                        strKeyFolder.RemoveAt(strKeyFolder.Count-1);
                    }

                    // check for keyword & process
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderFormat, 2))
                        {
                            bKeyInFormat = true;
                        }
                    }
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderVersion, 2))
                        {
                            bKeyInVersion = true;
                        }
                    }
                    // A Module element directly under the root starts a new module slot. Its child
                    // elements then fill that slot.
                    if(strKeyFolder.Count == 2)
                    {
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderModule, 2))
                        {
                            ModNew();
                        }
                    }
                    else if(strKeyFolder.Count == 3)
                    {
                        // Parameters three levels deep go to the latest module. Names it lacks are
                        // appended as name-plus-colon entries, so fields added to the file are
                        // still kept.
                        if(bKeyInFolder && XmlFolderMatch(
                            strKeyFolder, sys.strXmlFolderModule, 2))
                        {
                            if((nParamIdx = mod[nModCount-1].GetParamIdx(
                                (string)strKeyFolder[2])) < 0)
                            {
                                // in case module item added
                                mod[nModCount-1].strParam.Add((string)strKeyFolder[2]+":");
                                nParamIdx = mod[nModCount-1].strParam.Count - 1;
                            }
                            bSysKeyFolder = true;
                        }
                    }
                } // end while loop
            }
            catch
            {
                MessageBox.Show("Module File Error", "Error");
                return false;
            }
            finally
            {
                if(reader != null) reader.Close();
            }
            bSysVersion = true;
            if(!bSysFormat || !bSysVersion)
            {
                MessageBox.Show("Modules File Error!", "Error");
            }
            if(bSysFormat) return bSysVersion;
            else return false;
        }
        //-------------------------------------------------------------
        // Settings

        public ArrayList SetTarget(int nDev, int nIO, int nCh, int nAux)
        {
            // Packs a target as a four-element list in the fixed order device, direction, channel,
            // aux. Every target reader uses this order.
            ArrayList arrayTarget = new ArrayList();

            arrayTarget.Add(nDev);
            arrayTarget.Add(nIO);
            arrayTarget.Add(nCh);
            arrayTarget.Add(nAux);

            return arrayTarget;
        }
        // Target Get Function
        public ArrayList TargetGet(int nCtlID)
        {
            int i, j;
            int nWndID=0;
            // A negative stored value on the control means take that field from the window's user
            // target.
            int nDev = ctl[nCtlID].GetParamInt("Int_TargetDev");
            int nIO = ctl[nCtlID].GetParamInt("Int_TargetIO");
            int nCh = ctl[nCtlID].GetParamInt("Int_TargetCh");
            int nAux = ctl[nCtlID].GetParamInt("Int_TargetAux");

            // Finds the window whose child list holds this control.
            for(i=0; i<nWndCount; i++)
            {
                for(j=0; j<wnd[i].nChildCtlID.Count; j++)
                {
                    if(ctl[(int)wnd[i].nChildCtlID[j]].nID == nCtlID)
                    {
                        nWndID = i;
                        break;
                    }
                }
            }
            if(nWndID < nWndCount)
            {
                // Uses the open form named WndFrame to fetch that window's user target. For
                // example, a control storing device -1 and channel 3 in a window targeting device
                // 5, channel 0 yields device 5 and channel 3.
                for(i=0; i<Application.OpenForms.Count; i++)
                {
                    Form frmTemp = Application.OpenForms[i];
                    if(frmTemp.Name == "WndFrame")
                    {
                        if(nDev < 0) nDev = (int)((WndFrame)frmTemp).wndUsr[nWndID].nTarget[0];
                        if(nIO < 0) nIO = (int)((WndFrame)frmTemp).wndUsr[nWndID].nTarget[1];
                        if(nCh < 0) nCh = (int)((WndFrame)frmTemp).wndUsr[nWndID].nTarget[2];
                        if(nAux < 0) nAux = (int)((WndFrame)frmTemp).wndUsr[nWndID].nTarget[3];
                        break;
                    }
                }
            }
            return SetTarget(nDev, nIO, nCh, nAux);
        }
        public ArrayList TargetGetCtl(int nCtlID, ArrayList nTarget)
        {
            // Same override rule as TargetGet, but the fallback is the target passed in. For
            // example, control values (-1, 0, 2, -1) with target (5, 1, 7, 0) give (5, 0, 2, 0).
            int nDev = ctl[nCtlID].GetParamInt("Int_TargetDev");
            int nIO = ctl[nCtlID].GetParamInt("Int_TargetIO");
            int nCh = ctl[nCtlID].GetParamInt("Int_TargetCh");
            int nAux = ctl[nCtlID].GetParamInt("Int_TargetAux");

            if(nDev < 0) nDev = sys.GetArrayInt(nTarget, 0);
            if(nIO < 0) nIO = sys.GetArrayInt(nTarget, 1);
            if(nCh < 0) nCh = sys.GetArrayInt(nTarget, 2);
            if(nAux < 0) nAux = sys.GetArrayInt(nTarget, 3);
            
            return SetTarget(nDev, nIO, nCh, nAux);
        }


        // Dat Get Function
        //
        public double DatGetUsr(string strTitle, ArrayList nTarget)
        {
            // Uses alternate set 0 for every module parameter lookup.
            return DatGetUsr(strTitle, nTarget, 0);
        }
        public double DatGetUsr(string strTitle, ArrayList nTarget, int nAlter)
        {
            double d1, d2, d3;      // data
            double dataMax1, dataMax2, dataMax3;
            int n = 0, nMax1, nMax2, nMax3;  // controller settings
            // Any target field outside 0-31, 0-1, 0-7, or a negative aux, returns 0 rather than
            // the -10000 sentinel.
            int nDev = sys.GetArrayInt(nTarget, 0);
            int nIO = sys.GetArrayInt(nTarget, 1);
            int nCh = sys.GetArrayInt(nTarget, 2);
            int nAux = sys.GetArrayInt(nTarget, 3);
            // check settings validity
            if(nDev < 0 || nDev >= 32 || nIO < 0 || nIO >= 2 || nCh < 0 || nCh >= 8 || nAux < 0)
            {
                return 0;
            }
            // The title's module name, taken from the dat entry, picks the module whose sections
            // define the value scale.
            string strMod = dat[nDev, nIO, nCh].GetParamName(strTitle);
            // -10000 is returned when the module is not loaded or the stored index is not below
            // ModDatMax. DatGetStr turns text starting with this value into Off.
            double ret = -10000.0;
            // get values
            n = dat[nDev, nIO, nCh].GetParamInt(strTitle, nAux);
            int i;
            // check selections max
            if((i = ModIdx(strMod)) >= 0 && n < ModDatMax(nDev, strMod))
            {
                // The parameters ending in _96 are used only when both the module's Int_Sampling
                // and the device's nDevSampling equal 1. Each lookup passes nAlter to select an
                // alternate parameter set.
                if(mod[i].GetParamInt("Int_Sampling") == 1 && nDevSampling[nDev] == 1)
                {
                    d1 = mod[i].GetParamDbl("Dbl_DataMin1_96", nAlter);
                    dataMax1 = mod[i].GetParamDbl("Dbl_DataMax1_96", nAlter);
                    nMax1 = mod[i].GetParamInt("Int_DataSteps1_96", nAlter)-1;
                    d2 = mod[i].GetParamDbl("Dbl_DataMin2_96", nAlter);
                    dataMax2 = mod[i].GetParamDbl("Dbl_DataMax2_96", nAlter);
                    nMax2 = mod[i].GetParamInt("Int_DataSteps2_96", nAlter)-1;
                    d3 = mod[i].GetParamDbl("Dbl_DataMin3_96", nAlter);
                    dataMax3 = mod[i].GetParamDbl("Dbl_DataMax3_96", nAlter);
                    nMax3 = mod[i].GetParamInt("Int_DataSteps3_96", nAlter)-1;
                }
                else
                {
                    d1 = mod[i].GetParamDbl("Dbl_DataMin1", nAlter);
                    dataMax1 = mod[i].GetParamDbl("Dbl_DataMax1", nAlter);
                    nMax1 = mod[i].GetParamInt("Int_DataSteps1", nAlter)-1;
                    d2 = mod[i].GetParamDbl("Dbl_DataMin2", nAlter);
                    dataMax2 = mod[i].GetParamDbl("Dbl_DataMax2", nAlter);
                    nMax2 = mod[i].GetParamInt("Int_DataSteps2", nAlter)-1;
                    d3 = mod[i].GetParamDbl("Dbl_DataMin3", nAlter);
                    dataMax3 = mod[i].GetParamDbl("Dbl_DataMax3", nAlter);
                    nMax3 = mod[i].GetParamInt("Int_DataSteps3", nAlter)-1;
                }
                // The first section covers indices 0..nMax1 and uses double arithmetic. For
                // example, Min -80, Max 0 and 81 steps give nMax1 = 80, so index 40 maps to
                // 80*40/80 - 80 = -40. A section of one step returns its minimum.
                if(n <= nMax1)
                {
                    if(nMax1 > 0)
                        ret = ((dataMax1-d1) * n / nMax1) + d1;
                    else ret = d1;
                }
                else if(n <= (nMax1+nMax2+1))
                {
                    // The second section starts at index nMax1+1. For example, with nMax1 = 80,
                    // Min2 1, Max2 10 and 20 steps (nMax2 = 19), index 90 maps to 9*9/19 + 1 ≈
                    // 5.26.
                    if(nMax2 > 0) 
                        ret = ((dataMax2-d2) * (n-nMax1-1) / nMax2) + d2;
                    else ret = d2;
                }
                else
                {
                    // The third section starts at index nMax1+nMax2+2. For example, with nMax1 =
                    // 80 and nMax2 = 19, index 101 maps to Min3.
                    if(nMax3 > 0)
                        ret = ((dataMax3-d3) * (n-nMax1-nMax2-2) / nMax3) + d3;
                    else ret = d3;
                }
            }
            return ret;
        }
        public double DatGetUsr(int nCtlID, ArrayList nTarget)
        {
            string strModule = ctl[nCtlID].GetParamStr("Str_Module");
            // Resolves the control's module to its dat title, and fills negative target fields
            // from nTarget first.
            return DatGetUsr(datInfo.GetTitleFromMod(strModule), TargetGetCtl(nCtlID, nTarget));
        }


        // Dat Get Function (str)
        //
        public string DatGetStr(string strTitle, ArrayList nTarget,
            int nDecimal, bool bUnit)
        {
            // Returns an empty string for an out-of-range target, and also when the module is not
            // loaded.
            int nDev = sys.GetArrayInt(nTarget, 0);
            int nIO = sys.GetArrayInt(nTarget, 1);
            int nCh = sys.GetArrayInt(nTarget, 2);
            int nAux = sys.GetArrayInt(nTarget, 3);
            // check settings validity
            if(nDev < 0 || nDev >= 32 || nIO < 0 || nIO >= 2 || nCh < 0 || nCh >= 8 || nAux < 0)
            {
                return "";
            }
            int n = dat[nDev, nIO, nCh].GetParamInt(strTitle, nAux);
            string strMod = dat[nDev, nIO, nCh].GetParamName(strTitle);
            string s = "";
            // check selections max
            int i = ModIdx(strMod);
            if(i >= 0)
            {
                int a;
                // Alternate set 1 is chosen when this module is the one behind the Int_EQB0 title
                // and the Int_EQT0 setting on the same target exceeds 3. The choice is used for
                // both the number and the unit, so they agree.
                if(mod[i].GetParamStr("Str_Module") == datInfo.GetModFromTitle("Int_EQB0") &&
                    dat[nDev, nIO, nCh].GetParamInt("Int_EQT0", nAux) > 3)
                {
                    a = 1;
                }
                else a = 0;

                // Named selection text for the index takes precedence. Only when it is empty is
                // the scaled number formatted with nDecimal places.
                if((s = mod[i].GetSelectionStr(n)) == "")
                {
                    s = sys.NumToStr(DatGetUsr(strTitle, nTarget, a), nDecimal);
                }
                // The unit text is appended after the number or selection. Afterwards, any text
                // that begins with the formatted -10000 sentinel is replaced by Off, which also
                // drops the unit.
                if(bUnit) s += mod[i].GetParamStr("Str_Unit", a);
            }
            // mute override
            if(s.Length >= sys.NumToStr(-10000).Length
                && (sys.SubString(s, 0, sys.NumToStr(-10000).Length) ==
                sys.NumToStr(-10000))) s = "Off";
            return s;
        }
        // Control Dat Get Function
        //
        public string DatGetStr(int nCtlID, ArrayList nTarget, bool bUnit)
        {
            string s = "";
            string strModule = ctl[nCtlID].GetParamStr("Str_Module");

            // Returns an empty string when the control's module is not loaded. Otherwise, the
            // module's Int_Decimal sets the number of decimal places.
            int nModIdx = ModIdx(strModule);
            if(nModIdx >= 0)
            {
                s = DatGetStr(datInfo.GetTitleFromMod(strModule),
                    TargetGetCtl(nCtlID, nTarget), 
                    mod[nModIdx].GetParamInt("Int_Decimal"),
                    bUnit);
            }
            return s;
        }




        // Dat Get Function
        //
        public int DatGet(string strTitle, ArrayList nTarget)
        {
            // Only negative fields are rejected here, so callers must keep the device below 32,
            // the direction below 2 and the channel below 8.
            int nDev = sys.GetArrayInt(nTarget, 0);
            int nIO = sys.GetArrayInt(nTarget, 1);
            int nCh = sys.GetArrayInt(nTarget, 2);
            int nAux = sys.GetArrayInt(nTarget, 3);

            // check settings validity
            if(nDev < 0 || nIO < 0 || nCh < 0 || nAux < 0)
            {
                return -10000;
            }
            string strMod = dat[nDev, nIO, nCh].GetParamName(strTitle);
            int n = dat[nDev, nIO, nCh].GetParamInt(strTitle, nAux);

            // check settings validity
            if(n < 0) return -10000;
            // check selections max
            if(n < ModDatMax(nDev, strMod))
            {
                // A stored index inside the module's range is returned as is. A negative stored
                // index returns -10000, and one at or above the range returns the module default.
                return n;
            }
            return ModDatDefault(nDev, strMod);
        }
        // Control Dat Get Function
        //
        public int DatGet(int nCtlID, ArrayList nTarget)
        {
            string strModule = ctl[nCtlID].GetParamStr("Str_Module");
            // Resolves the target through the control before reading, as the other control
            // overloads do.
            ArrayList usrTarget = TargetGetCtl(nCtlID, nTarget);
            return DatGet(datInfo.GetTitleFromMod(strModule), usrTarget);
        }
        //-----------------------------------------
        // Dat Set Function
        //
        public int DatSet(string strTitle, ArrayList nTarget, 
            int nDat, bool bCommOut, bool bLinkEnable)
        {
            int nDev = sys.GetArrayInt(nTarget, 0);
            int nIO = sys.GetArrayInt(nTarget, 1);
            int nCh = sys.GetArrayInt(nTarget, 2);
            int nAux = sys.GetArrayInt(nTarget, 3);

            // check settings validity
            if(nDev < 0 || nIO < 0 || nCh < 0 || nAux < 0)
            {
                return 0;
            }
            // A title whose module is not loaded changes nothing and returns 0, as does a negative
            // target field.
            int nModIdx = ModIdx(datInfo.GetModFromTitle(strTitle));
            // check selections max
            if(nModIdx >= 0)
            {
                // check settings validity
                if(nDat < 0) nDat = 0;
                // Clamps to 0..DatMax-1. For example, with 81 steps, 95 is stored as 80 and -3 as
                // 0.
                int nDatMax = DatMax(nDev, strTitle);
                if(nDat >= nDatMax) nDat = nDatMax - 1;

                dat[nDev, nIO, nCh].SetParamInt(strTitle, nDat, nAux);

                if(bCommOut)
                {
                    // Only the clamped value is sent, keyed by the title's module name and the
                    // full target.
                    wndFrame.Send(true, datInfo.GetModFromTitle(
                        strTitle), nDev, nIO, nCh, nAux, -1, nDat);
                }
                return nDat;
            }
            return 0;
        }
        public void DatSet(int nCtlID, ArrayList nTarget, int nDat)
        {
            string strModule = ctl[nCtlID].GetParamStr("Str_Module");
            ArrayList usrTarget = TargetGetCtl(nCtlID, nTarget);
            // Always sends the value out, because bCommOut is passed as true.
            nDat = DatSet(datInfo.GetTitleFromMod(strModule),
                usrTarget, nDat, true, true);
        }
        public void DatSet(int nCtlID, ArrayList nTarget, string str)
        {
            // Maps typed text back to a step index by scanning each section for the first step
            // whose rounded value is at or above the text's value.
            double data = sys.StrToDouble(str);
            int idx = ModIdx(ctl[nCtlID].GetParamStr("Str_Module"));
            if(idx >= 0)
            {
                double d1 = mod[idx].GetParamDbl("Dbl_DataMin1");
                double m1 = mod[idx].GetParamDbl("Dbl_DataMax1");
                int nMax1 = mod[idx].GetParamInt("Int_DataSteps1");
                double d2 = mod[idx].GetParamDbl("Dbl_DataMin2");
                double m2 = mod[idx].GetParamDbl("Dbl_DataMax2");
                int nMax2 = mod[idx].GetParamInt("Int_DataSteps2");
                double d3 = mod[idx].GetParamDbl("Dbl_DataMin3");
                double m3 = mod[idx].GetParamDbl("Dbl_DataMax3");
                int nMax3 = mod[idx].GetParamInt("Int_DataSteps3");
                int nDecimal = mod[idx].GetParamInt("Int_Decimal");
                // For example, Min1 -80, Max1 0, 81 steps, 0 decimals and text -39.6: step 40
                // rounds to -40, which is below the value, and step 41 gives -39, so index 41 is
                // set. A value above every step sets nothing.
                for(int i=0; i<nMax1; i++)
                {
                    if(data <= Math.Round(((m1 - d1) * i / (nMax1 - 1)) + d1, nDecimal, MidpointRounding.AwayFromZero))
                    {
                        DatSet(nCtlID, TargetGetCtl(nCtlID,
                            nTarget), i);
                        return;
                    }
                }
                // Indices in the second section are offset by the first section's step count.
                // Indices in the third section are offset by the first two counts.
                for(int i=0; i<nMax2; i++)
                {
                    if(data <= Math.Round(((m2 - d2) * i / (nMax2 - 1)) + d2, nDecimal, MidpointRounding.AwayFromZero))
                    {
                        DatSet(nCtlID, TargetGetCtl(nCtlID,
                            nTarget), i + nMax1);
                        return;
                    }
                }
                for(int i=0; i<nMax3; i++)
                {
                    if(data <= Math.Round(((m3 - d3) * i / (nMax3 - 1)) + d3, nDecimal, MidpointRounding.AwayFromZero))
                    {
                        DatSet(nCtlID, TargetGetCtl(nCtlID,
                            nTarget), i + nMax1 + nMax2);
                        return;
                    }
                }
            }
        }
        //
        // Dat Get No. Selections Function
        //
        public int DatGetCount(string strTitle, ArrayList nTarget)
        {
            int nDev = sys.GetArrayInt(nTarget, 0);
            int nIO = sys.GetArrayInt(nTarget, 1);
            int nCh = sys.GetArrayInt(nTarget, 2);
            // check settings validity
            if(nDev < 0 || nIO < 0 || nCh < 0)
            {
                return 0;
            }
            // The aux field of the target is not used by this count.
            return dat[nDev, nIO, nCh].GetParamCount(strTitle);
        }
        //
        // Control Dat Get No. Selections Function
        //
        public int DatGetCount(int nCtlID, ArrayList nTarget)
        {
            string strModule = ctl[nCtlID].GetParamStr("Str_Module");
            return DatGetCount(datInfo.GetTitleFromMod(strModule),
                TargetGetCtl(nCtlID, nTarget));
        }
        //-------------------------------------------------------------
        // Module Processing Functions

        public int DatMax(int nDev, string strTitle)
        {
            // DatMax, DatMin and DatDefault map a dat title to its module name and defer to the
            // matching Mod method for that device.
            return ModDatMax(nDev, datInfo.GetModFromTitle(strTitle));
        }
        public int DatMin(int nDev, string strTitle)
        {
            return ModDatMin(nDev, datInfo.GetModFromTitle(strTitle));
        }
        public int DatDefault(int nDev, string strTitle)
        {
            return ModDatDefault(nDev, datInfo.GetModFromTitle(strTitle));
        }
        public string ProgName(int nDev)
        {
            // Program numbers 14 and above report Memory. Lower numbers index the device's name
            // table.
            if(nProgNum[nDev] >= 14) return "Memory";
            return strDevProgName[nDev, nProgNum[nDev]];
        }
        //-------------------------------------------------------------
        // Window Processing Functions

        // Update Window Data Function
        //
        public void WndUpdate(int nWndID)
        {
            // clear data
            wnd[nWndID].nBtnCount = 0;
            wnd[nWndID].nFaderCount = 0;
            wnd[nWndID].nShuttleCount = 0;
            wnd[nWndID].nMeterCount = 0;
            wnd[nWndID].nLabelCount = 0;
            // nChildUsrID is rebuilt in step with nChildCtlID. Each entry is the control's ordinal
            // among controls of the same type, so children Button, Fader, Button get 0, 0, 1.
            wnd[nWndID].nChildUsrID.Clear();

            // load counters & IDs
            for(int i=0; i<wnd[nWndID].nChildCtlID.Count; i++)
            {
                if(ctl[(int)wnd[nWndID].nChildCtlID[i]].strType == "Button")
                {
                    wnd[nWndID].nChildUsrID.Add(wnd[nWndID].nBtnCount);
                    wnd[nWndID].nBtnCount ++;
                }
                if(ctl[(int)wnd[nWndID].nChildCtlID[i]].strType == "Fader")
                {
                    wnd[nWndID].nChildUsrID.Add(wnd[nWndID].nFaderCount);
                    wnd[nWndID].nFaderCount ++;
                }
                if(ctl[(int)wnd[nWndID].nChildCtlID[i]].strType == "Shuttle")
                {
                    wnd[nWndID].nChildUsrID.Add(wnd[nWndID].nShuttleCount);
                    wnd[nWndID].nShuttleCount ++;
                }
                if(ctl[(int)wnd[nWndID].nChildCtlID[i]].strType == "Meter")
                {
                    wnd[nWndID].nChildUsrID.Add(wnd[nWndID].nMeterCount);
                    wnd[nWndID].nMeterCount ++;
                }
                if(ctl[(int)wnd[nWndID].nChildCtlID[i]].strType == "Label")
                {
                    wnd[nWndID].nChildUsrID.Add(wnd[nWndID].nLabelCount);
                    wnd[nWndID].nLabelCount ++;
                }
            }
        }
        public int WndIdx(string strTitle, string strValue)
        {
            // Returns the first live window whose parameter equals the value, or -1.
            for(int i=0; i<nWndCount; i++)
            {
                if(wnd[i].GetParamStr(strTitle) == strValue) return i;
            }
            return -1;
        }
        // Wnd Object Functions
        //
        // Wnd New Function
        //
        public bool WndNew()
        {
            // New windows are placed in a cascade 8 pixels apart. For example, the window in slot
            // 2 starts at (316, 36).
            if(nWndCount < 50)
            {
                wnd[nWndCount].Init(nWndCount);
                wnd[nWndCount].SetLocation(new Point(300+nWndCount*8,
                    20+nWndCount*8));
                nWndCount ++;
                return true;
            }
            return false;
        }
        // Wnd Delete Function
        //
        public void WndDelete(int nWndID)
        {
            // delete all controls
            while(wnd[nWndID].nChildCtlID.Count > 0)
            {
                // Each CtlDelete removes the first child and renumbers the rest, so the loop ends
                // when the list is empty.
                CtlDelete(nWndID, (int)wnd[nWndID].nChildCtlID[0]);
            }
            // Later windows are shifted down one slot by copying their parameters and child IDs,
            // and their counters are rebuilt. Window indices above nWndID therefore drop by one.
            nWndCount --;

            // swap down next wnd objects
            for(int i=nWndID; i<nWndCount; i++)
            {
                wnd[i].strParam.Clear();
                wnd[i].nChildCtlID.Clear();
                for(int j=0; j<wnd[i+1].strParam.Count; j++)
                {
                    wnd[i].strParam.Add(wnd[i+1].strParam[j]);
                }
                for(int j=0; j<wnd[i+1].nChildCtlID.Count; j++)
                {
                    wnd[i].nChildCtlID.Add(wnd[i+1].nChildCtlID[j]);
                }
                WndUpdate(i);
            }
        }
        //-------------------------------------------------------------
        // Module Processing Functions

        // Module New Function
        //
        public bool ModNew()
        {
            // Returns false once 100 modules exist, so module entries beyond that are not stored.
            if(nModCount < 100)
            {
                mod[nModCount].Init(nModCount);
                nModCount ++;
                return true;
            }
            return false;
        }

        // Mod Functions
        //
        // Control Dat Index From Mod Function
        //
        public int ModIdx(string strMod)
        {
            // Linear search by Str_Module among the live modules. The first match wins, and -1
            // means not loaded.
            for(int i=0; i<nModCount; i++)
            {
                if(mod[i].GetParamStr("Str_Module") == strMod) return i;
            }
            return -1;
        }
        // Default No. Selections Function
        //
        public int ModDatMax(int nDev, string strMod)
        {
            // An unknown module gives 1, so only index 0 is in range. Otherwise, the selection
            // list length is replaced by the sum of the section step counts.
            int nMax = 1;
            int nSections;
            int i = ModIdx(strMod);
            if(i >= 0)
            {
                nSections = mod[i].GetParamInt("Int_DataSections");
                nMax = mod[i].GetParamStrArray("Str_Selection").Count;
                // The _96 step counts apply when the module's Int_Sampling is positive and the
                // device's sampling flag is 1.
                if(mod[i].GetParamInt("Int_Sampling") > 0 && nDevSampling[nDev] == 1)
                {
                    // For example, two sections of 81 and 20 steps give 101 indices (0..100),
                    // matching the ranges DatGetUsr maps.
                    if(nSections >= 1) nMax = mod[i].GetParamInt("Int_DataSteps1_96");
                    if(nSections >= 2) nMax += mod[i].GetParamInt("Int_DataSteps2_96");
                    if(nSections == 3) nMax += mod[i].GetParamInt("Int_DataSteps3_96");
                }
                else
                {
                    if(nSections >= 1) nMax = mod[i].GetParamInt("Int_DataSteps1");
                    if(nSections >= 2) nMax += mod[i].GetParamInt("Int_DataSteps2");
                    if(nSections == 3) nMax += mod[i].GetParamInt("Int_DataSteps3");
                }
            }
            return nMax;
        }
        // Mod Dat Min Function
        //
        public int ModDatMin(int nDev, string strMod)
        {
            int nMin = 0;
            int i = ModIdx(strMod);
            if(i >= 0)
            {
                // The minimum is read through GetParamInt from the first section's minimum,
                // choosing the _96 variant by the same sampling rule.
                if(mod[i].GetParamInt("Int_Sampling") > 0 && nDevSampling[nDev] == 1)
                    nMin = mod[i].GetParamInt("Dbl_DataMin1_96");
                else
                    nMin = mod[i].GetParamInt("Dbl_DataMin1");
            }
            return nMin;
        }
        // Default Value From Mod Function
        //
        public int ModDatDefault(int nDev, string strModule)
        {
            int n = 0;
            int i = ModIdx(strModule);
            if(i >= 0)
            {
                // The default index follows the same sampling rule as ModDatMax. An unknown module
                // gives 0.
                if(mod[i].GetParamInt("Int_Sampling") > 0 && nDevSampling[nDev] == 1)
                    n = mod[i].GetParamInt("Int_DataDefault_96");
                else
                    n = mod[i].GetParamInt("Int_DataDefault");
            }
            return n;
        }
        // Mod-Comm Cmd Word Get Function
        //
        public string ModCommCmd(string strModule)
        {
            // Returns the first four characters only when the name is longer than four. A name of
            // exactly four characters gives an empty string.
            if(strModule.Length > 4) return sys.SubString(strModule, 0, 4);
            return "";
        }


        // Control Object Functions
        //
        // Ctl Index Function
        //
        public int CtlIdx(string strTitle, string strValue)
        {
            // Returns the first live control whose parameter equals the value, or -1.
            for(int i=0; i<nCtlCount; i++)
            {
                if(ctl[i].GetParamStr(strTitle) == strValue) return i;
            }
            return -1;
        }
        // Ctl New Function
        //
        public bool CtlNew(int nWndID, string strCtlType)
        {
            if(nCtlCount < 1000)
            {
                // The control's ID is its slot index, which is also what the window's child list
                // stores.
                ctl[nCtlCount].Init(nCtlCount, strCtlType);
                wnd[nWndID].nChildCtlID.Add(nCtlCount);
                // The window's ordinals are rebuilt before the count grows. WndUpdate reads only
                // the child list, so this order is not significant.
                WndUpdate(nWndID);
                nCtlCount ++;
                return true;
            }
            return false;
        }
        // Ctl Delete Function
        //
        public void CtlDelete(int nWndID, int nCtlID)
        {
            // Controls are kept packed: every later control moves down one slot, so its ID and
            // slot index drop by one.
            if(nCtlID >= nCtlCount) return;

            // swap down next ctl objects
            for(int i=nCtlID; i<nCtlCount; i++)
            {
                ctl[i].strType = ctl[i+1].strType;
                ctl[i].strParam.Clear();
                for(int j=0; j<ctl[i+1].strParam.Count; j++)
                {
                    ctl[i].strParam.Add(ctl[i+1].strParam[j]);
                }
            }
            nCtlCount --;
            // ArrayList.Remove drops the first boxed entry equal to nCtlID from the owning window
            // only.
            wnd[nWndID].nChildCtlID.Remove(nCtlID);

            // correct ID in window child control to the one deleted
            for(int i=0; i<nWndCount; i++)
            {
                for(int j=0; j<wnd[i].nChildCtlID.Count; j++)
                {
                    // Every window's IDs above the deleted one are lowered to follow the shift.
                    // For example, children [1, 3, 5] minus 3 become [1, 4].
                    if((int)wnd[i].nChildCtlID[j] > nCtlID)
                        wnd[i].nChildCtlID[j] = ((int)wnd[i].nChildCtlID[j] -1);
                }
                WndUpdate(i);
            }
        }
        //-------------------------------------------------------------
        // Processing Functions

        // Dat File Functions
        //
        // Check Dat Exist Function
        //
        public bool IsDatExist(string strTitle, int nDev, int nIO, int nCh)
        {
            // True when the title is present in that dat entry's parameter list.
            if(dat[nDev, nIO, nCh].GetParamIdx(strTitle) < 0) return false;
            return true;
        }
    }
}
