/*
 * Lists the device's 14 programs by number and stored name and preselects the current one. Picking
 * an entry copies that program's name into the name box, which is disabled in recall mode. The
 * caller reads the selection and the name afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Program recall / store dialog: picks one of the 14 device programs and,
    // when storing, the name to store it under

    public class DlgSetupProg : DlgBase
    {
        Sys sys = new Sys();
        Doc doc;
        int nDev;
        public ComboBox comboBoxNum = new ComboBox();
        public TextBox textBoxName = new TextBox();

        public DlgSetupProg(Doc _doc, int _nDev, bool bRecall)
        {
            doc = _doc;
            nDev = _nDev;
            InitializeComponent();
            for (int n = 0; n < 14; n++)
            {
                // Item index n stands for program n + 1.
                comboBoxNum.Items.Add(sys.NumToStr(n + 1, 2, 0) + "  " + sys.StrShrink(doc.strDevProgName[nDev, n]));
            }
            textBoxName.Enabled = !bRecall;
            // The handler is already wired here, so this assignment fires OnNumChanged and fills
            // the name box. A stored number of 14 or more falls back to the first program.
            comboBoxNum.SelectedIndex = doc.nProgNum[nDev] < 14 ? doc.nProgNum[nDev] : 0;
            Text = bRecall ? "Program Recall" : "Program Store";
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AddField("Program", comboBoxNum, 8, 10, 160);
            comboBoxNum.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxNum.SelectedIndexChanged += new EventHandler(OnNumChanged);
            AddField("Name", textBoxName, 8, 36, 160);
            textBoxName.MaxLength = 12;
            AddButtons("", 276, 104);
            ResumeLayout(false);
        }

        private void OnNumChanged(object sender, EventArgs e)
        {
            textBoxName.Text = sys.StrShrink(doc.strDevProgName[nDev, comboBoxNum.SelectedIndex]);
        }
    }
}
