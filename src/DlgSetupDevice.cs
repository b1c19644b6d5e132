using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Device setup dialog: network addresses, panel mode and number, device name;
    // OK writes them into doc, WndUsr sends them and reads the device number and network ID

    public class DlgSetupDevice : System.Windows.Forms.Form
    {
        Sys sys = new Sys();
        Doc doc;
        int nDev;
        public ComboBox comboBoxDevNum = new ComboBox();
        public TextBox textBoxNetworkID = new TextBox();
        private TextBox textBoxIPAdr = new TextBox();
        private TextBox textBoxIPGateway = new TextBox();
        private TextBox textBoxIPSubnet = new TextBox();
        private ComboBox comboBoxPanelMode = new ComboBox();
        private ComboBox comboBoxPanelNum = new ComboBox();
        private TextBox textBoxName = new TextBox();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        public DlgSetupDevice(Doc _doc, int _nDev)
        {
            int n;
            doc = _doc;
            nDev = _nDev;
            InitializeComponent();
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
            comboBoxPanelMode.SelectedIndex = doc.nPanelMode;
            comboBoxPanelNum.SelectedIndex = doc.nPanelNum;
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
                Label label = new Label();
                label.Text = strLabel[n];
                label.SetBounds(8, 13 + n * 26, 90, 18);
                Controls.Add(label);
                ctlField[n].SetBounds(104, 10 + n * 26, 140, 21);
                Controls.Add(ctlField[n]);
            }
            comboBoxDevNum.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPanelMode.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxPanelNum.DropDownStyle = ComboBoxStyle.DropDownList;
            textBoxName.MaxLength = 16;
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(88, 224, 75, 23);
            buttonOK.Click += new EventHandler(OnOKClick);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(169, 224, 75, 23);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(256, 258);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Device Setup";
            ResumeLayout(false);
        }

        private string IPToStr(int[] nIP)
        {
            return sys.NumToStr(nIP[0]) + "." + sys.NumToStr(nIP[1]) + "." + sys.NumToStr(nIP[2]) + "." + sys.NumToStr(nIP[3]);
        }

        private void StrToIP(string str, int[] nIP)
        {
            string[] strSplit = str.Split('.');
            for (int n = 0; n < 4; n++)
            {
                nIP[n] = n < strSplit.Length ? Math.Min(Math.Max(sys.StrToInt32(strSplit[n]), 0), 255) : 0;
            }
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            StrToIP(textBoxIPAdr.Text, doc.nIPAdr);
            StrToIP(textBoxIPGateway.Text, doc.nIPGateway);
            StrToIP(textBoxIPSubnet.Text, doc.nIPSubnet);
            doc.nPanelMode = comboBoxPanelMode.SelectedIndex;
            doc.nPanelNum = comboBoxPanelNum.SelectedIndex;
            doc.strDevName[nDev] = textBoxName.Text.PadRight(16);
        }
    }
}
