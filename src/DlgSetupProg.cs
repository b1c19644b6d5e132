using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Program recall / store dialog: picks one of the 14 device programs and,
    // when storing, the name to store it under

    public class DlgSetupProg : System.Windows.Forms.Form
    {
        Sys sys = new Sys();
        Doc doc;
        int nDev;
        public ComboBox comboBoxNum = new ComboBox();
        public TextBox textBoxName = new TextBox();
        private Button buttonOK = new Button();
        private Button buttonCancel = new Button();

        public DlgSetupProg(Doc _doc, int _nDev, bool bRecall)
        {
            doc = _doc;
            nDev = _nDev;
            InitializeComponent();
            for (int n = 0; n < 14; n++)
            {
                comboBoxNum.Items.Add(sys.NumToStr(n + 1, 2, 0) + "  " + sys.StrShrink(doc.strDevProgName[nDev, n]));
            }
            textBoxName.Enabled = !bRecall;
            comboBoxNum.SelectedIndex = doc.nProgNum[nDev] < 14 ? doc.nProgNum[nDev] : 0;
            Text = bRecall ? "Program Recall" : "Program Store";
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AddLabel("Program", 8, 10);
            comboBoxNum.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxNum.SetBounds(84, 10, 160, 21);
            comboBoxNum.SelectedIndexChanged += new EventHandler(OnNumChanged);
            Controls.Add(comboBoxNum);
            AddLabel("Name", 8, 36);
            textBoxName.MaxLength = 12;
            textBoxName.SetBounds(84, 36, 160, 21);
            Controls.Add(textBoxName);
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(88, 70, 75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(169, 70, 75, 23);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(256, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        private void AddLabel(string str, int x, int y)
        {
            Label label = new Label();
            label.Text = str;
            label.SetBounds(x, y + 3, 70, 18);
            Controls.Add(label);
        }

        private void OnNumChanged(object sender, EventArgs e)
        {
            textBoxName.Text = sys.StrShrink(doc.strDevProgName[nDev, comboBoxNum.SelectedIndex]);
        }
    }
}
