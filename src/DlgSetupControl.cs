using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Control setup dialog: WndUsr.MenuCtlClick fills and reads the public fields
    // for a button, fader, shuttle, meter or label

    public class DlgSetupControl : System.Windows.Forms.Form
    {
        public string strType = "";
        public TextBox textBoxWnd = new TextBox();
        public ComboBox comboBoxMod = new ComboBox();
        public ComboBox comboBoxLink = new ComboBox();
        public ComboBox comboBoxDev = new ComboBox();
        public ComboBox comboBoxIO = new ComboBox();
        public ComboBox comboBoxCh = new ComboBox();
        public ComboBox comboBoxAux = new ComboBox();
        public Button buttonColor1 = new Button();
        public Button buttonColor2 = new Button();
        public Button buttonColor3 = new Button();
        public Button buttonColor4 = new Button();
        public TextBox textBox1 = new TextBox();
        public TextBox textBox2 = new TextBox();
        public TextBox textBox3 = new TextBox();
        public CheckBox checkBox1 = new CheckBox();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        public DlgSetupControl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            int n;
            string[] strLabel = { "Window", "Module", "Link", "Device", "I/O", "Channel", "Aux", "Text 1", "Text 2", "Text 3" };
            Control[] ctlField = { textBoxWnd, comboBoxMod, comboBoxLink, comboBoxDev, comboBoxIO, comboBoxCh, comboBoxAux, textBox1, textBox2, textBox3 };
            Button[] buttonColor = { buttonColor1, buttonColor2, buttonColor3, buttonColor4 };

            SuspendLayout();
            for (n = 0; n < ctlField.Length; n++)
            {
                AddLabel(strLabel[n], 8, 10 + n * 26);
                ctlField[n].SetBounds(84, 10 + n * 26, 160, 21);
                Controls.Add(ctlField[n]);
                if (ctlField[n] is ComboBox && ctlField[n] != comboBoxMod)
                {
                    ((ComboBox)ctlField[n]).DropDownStyle = ComboBoxStyle.DropDownList;
                }
            }
            for (n = 0; n < buttonColor.Length; n++)
            {
                AddLabel("Color " + (n + 1), 260, 10 + n * 26);
                buttonColor[n].SetBounds(320, 10 + n * 26, 60, 21);
                buttonColor[n].Click += new EventHandler(OnColorClick);
                Controls.Add(buttonColor[n]);
            }
            checkBox1.Text = "Vertical";
            checkBox1.SetBounds(260, 114, 120, 21);
            Controls.Add(checkBox1);
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(220, 276, 75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(305, 276, 75, 23);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(392, 310);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Control Setup";
            Load += new EventHandler(OnLoad);
            ResumeLayout(false);
        }

        private void AddLabel(string str, int x, int y)
        {
            Label label = new Label();
            label.Text = str;
            label.SetBounds(x, y + 3, 70, 18);
            Controls.Add(label);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            Text = "Control Setup - " + strType;
        }

        private void OnColorClick(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            ColorDialog dlg = new ColorDialog();
            dlg.Color = button.BackColor;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                button.BackColor = dlg.Color;
            }
        }
    }
}
