/*
 * Shows one device's network and panel settings and its name, all taken from doc, for editing. On
 * OK it writes the addresses, panel settings and name back into doc. Addresses are held as
 * four-int arrays: IPToStr turns them into dotted text, and StrToIP parses the text back into the
 * same array in place. The device number and network ID fields are filled here but never written
 * to doc by this class.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Device setup dialog: network addresses, panel mode and number, device name;
    // OK writes them into doc, WndUsr sends them and reads the device number and network ID

    public class DlgSetupDevice : DlgBase
    {
        Sys sys = new Sys();
        Doc doc;
        /// <summary>
        /// Used as an index into doc.strDevName and as comboBoxDevNum's first selection, so it must
        /// lie in 0..31, or the SelectedIndex assignment throws.
        /// </summary>
        int nDev;
        public ComboBox comboBoxDevNum = new ComboBox();
        public TextBox textBoxNetworkID = new TextBox();
        private TextBox textBoxIPAdr = new TextBox();
        private TextBox textBoxIPGateway = new TextBox();
        private TextBox textBoxIPSubnet = new TextBox();
        private ComboBox comboBoxPanelMode = new ComboBox();
        private ComboBox comboBoxPanelNum = new ComboBox();
        private TextBox textBoxName = new TextBox();

        public DlgSetupDevice(Doc _doc, int _nDev)
        {
            int n;
            doc = _doc;
            nDev = _nDev;
            InitializeComponent();
            // Both number lists show 1..32 while their indexes run 0..31, so index n stands for
            // number n + 1.
            for (n = 0; n < 32; n++)
            {
                comboBoxDevNum.Items.Add(sys.NumToStr(n + 1));
                comboBoxPanelNum.Items.Add(sys.NumToStr(n + 1));
            }
            comboBoxPanelMode.Items.Add("Off");
            comboBoxPanelMode.Items.Add("On");
            comboBoxDevNum.SelectedIndex = nDev;
            textBoxNetworkID.Text = sys.NumToStr(doc.nDevNetworkID);
            textBoxIPAdr.Text = IPToStr(doc.nIPAdr);
            textBoxIPGateway.Text = IPToStr(doc.nIPGateway);
            textBoxIPSubnet.Text = IPToStr(doc.nIPSubnet);
            // doc.nPanelMode is used directly as the index, with 0 showing Off and 1 showing On.
            comboBoxPanelMode.SelectedIndex = doc.nPanelMode;
            comboBoxPanelNum.SelectedIndex = doc.nPanelNum;
            // OK pads the name back out to 16 characters, which matches the box's MaxLength of 16.
            textBoxName.Text = sys.StrShrink(doc.strDevName[nDev]);
        }

        private void InitializeComponent()
        {
            int n;
            string[] strLabel = { "Device Number", "Network ID", "IP Address", "Gateway", "Subnet Mask", "Panel Mode", "Panel Number", "Device Name" };
            Control[] ctlField = { comboBoxDevNum, textBoxNetworkID, textBoxIPAdr, textBoxIPGateway, textBoxIPSubnet, comboBoxPanelMode, comboBoxPanelNum, textBoxName };

            SuspendLayout();
            for (n = 0; n < ctlField.Length; n++)
            {
                AddField(strLabel[n], ctlField[n], 8, 10 + n * 26, 140);
            }
            comboBoxDevNum.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPanelMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPanelNum.DropDownStyle = ComboBoxStyle.DropDownList;
            textBoxName.MaxLength = 16;
            buttonOK.Click += new EventHandler(OnOKClick);
            AddButtons("Device Setup", 256, 258);
            ResumeLayout(false);
        }

        /// <summary>
        /// Reads exactly the first four entries of the array.
        /// </summary>
        private string IPToStr(int[] nIP)
        {
            return sys.NumToStr(nIP[0]) + "." + sys.NumToStr(nIP[1]) + "." + sys.NumToStr(nIP[2]) + "." + sys.NumToStr(nIP[3]);
        }

        private void StrToIP(string str, int[] nIP)
        {
            string[] strSplit = str.Split('.');
            for (int n = 0; n < 4; n++)
            {
                // Each part is clamped to 0..255, and missing parts become 0, so the text "10.0"
                // fills 10, 0, 0, 0.
                nIP[n] = n < strSplit.Length ? Math.Min(Math.Max(sys.StrToInt32(strSplit[n]), 0), 255) : 0;
            }
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            // Writes into doc's existing arrays rather than replacing them, so each must already
            // hold at least four entries.
            StrToIP(textBoxIPAdr.Text, doc.nIPAdr);
            StrToIP(textBoxIPGateway.Text, doc.nIPGateway);
            StrToIP(textBoxIPSubnet.Text, doc.nIPSubnet);
            doc.nPanelMode = comboBoxPanelMode.SelectedIndex;
            doc.nPanelNum = comboBoxPanelNum.SelectedIndex;
            doc.strDevName[nDev] = textBoxName.Text.PadRight(16);
        }
    }
}
