/*
 * Lays out one column of ten labelled fields and a second column with four colour buttons and a
 * Vertical check box. It holds no values of its own; all state sits in the public fields, and the
 * title is finished from strType when the dialog loads.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Control setup dialog: WndUsr.MenuCtlClick fills and reads the public fields
    // for a button, fader, shuttle, meter or label

    public class DlgSetupControl : DlgBase
    {
        /// <summary>
        /// Read in OnLoad, so it must be set before the dialog is shown for the title to name the
        /// type.
        /// </summary>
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

        public DlgSetupControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rows start at y 10 and step 26, so the tenth field sits at y 244. The Vertical box takes
        /// the row below Color 4, at y 114. The module box stays free text, while the other combo
        /// boxes become drop-down lists that accept only listed items.
        /// </summary>
        private void InitializeComponent()
        {
            int n;
            string[] strLabel = { "Window", "Module", "Link", "Device", "I/O", "Channel", "Aux", "Text 1", "Text 2", "Text 3" };
            Control[] ctlField = { textBoxWnd, comboBoxMod, comboBoxLink, comboBoxDev, comboBoxIO, comboBoxCh, comboBoxAux, textBox1, textBox2, textBox3 };
            Button[] buttonColor = { buttonColor1, buttonColor2, buttonColor3, buttonColor4 };

            SuspendLayout();
            for (n = 0; n < ctlField.Length; n++)
            {
                AddField(strLabel[n], ctlField[n], 8, 10 + n * 26, 160);
                if (ctlField[n] is ComboBox && ctlField[n] != comboBoxMod)
                {
                    ((ComboBox)ctlField[n]).DropDownStyle = ComboBoxStyle.DropDownList;
                }
            }
            for (n = 0; n < buttonColor.Length; n++)
            {
                AddField("Color " + (n + 1), buttonColor[n], 280, 10 + n * 26, 60);
                buttonColor[n].Click += new EventHandler(OnColorClick);
            }
            checkBox1.Text = "Vertical";
            checkBox1.SetBounds(280, 114, 120, 21);
            Controls.Add(checkBox1);
            AddButtons("Control Setup", 448, 310);
            Load += new EventHandler(OnLoad);
            ResumeLayout(false);
        }

        private void OnLoad(object sender, EventArgs e)
        {
            Text = "Control Setup - " + strType;
        }

    }
}
