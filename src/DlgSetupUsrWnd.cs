/*
 * Edits the document window that wndUsr displays, looked up through wndUsr.nWndID, both when the
 * dialog is built and again on OK. After storing the fields, OK also applies the colours and
 * rectangle to the live window. The stored rectangle is treated as the client area, so the window
 * frame is added around it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Window setup dialog (setup mode): ID, name, position, colours and security level
    // of a user window; OK stores them and applies them to the open window

    public class DlgSetupUsrWnd : DlgBase
    {
        Doc doc;
        WndUsr wndUsr;
        private TextBox textBoxID = new TextBox();
        private TextBox textBoxName = new TextBox();
        private TextBox textBoxWnd = new TextBox();
        private Button buttonColorTop = new Button();
        private Button buttonColorBottom = new Button();
        private NumericUpDown numericSecurity = new NumericUpDown();

        public DlgSetupUsrWnd(Doc _doc, WndUsr _wndUsr)
        {
            doc = _doc;
            wndUsr = _wndUsr;
            InitializeComponent();
            Wnd wnd = doc.wnd[wndUsr.nWndID];
            textBoxID.Text = wnd.GetParamStr("Str_ID");
            textBoxName.Text = wnd.GetParamStr("Str_Name");
            // Shown as the raw stored text, so the rectangle is edited exactly as saved.
            textBoxWnd.Text = wnd.GetParamRaw("Rect_Window");
            buttonColorTop.BackColor = wnd.GetParamColor("Color_Top");
            buttonColorBottom.BackColor = wnd.GetParamColor("Color_Bottom");
            // Clamped to 0..9 because assigning outside Minimum..Maximum throws; those limits are
            // set in InitializeComponent, which runs first.
            numericSecurity.Value = Math.Min(Math.Max(wnd.GetParamInt("Int_Security"), 0), 9);
        }

        private void InitializeComponent()
        {
            int n;
            string[] strLabel = { "ID", "Name", "Window", "Color Top", "Color Bottom", "Security" };
            Control[] ctlField = { textBoxID, textBoxName, textBoxWnd, buttonColorTop, buttonColorBottom, numericSecurity };

            SuspendLayout();
            for (n = 0; n < ctlField.Length; n++)
            {
                AddField(strLabel[n], ctlField[n], 8, 10 + n * 26, n == 3 || n == 4 ? 60 : 150);
            }
            buttonColorTop.Click += new EventHandler(OnColorClick);
            buttonColorBottom.Click += new EventHandler(OnColorClick);
            numericSecurity.Minimum = 0;
            numericSecurity.Maximum = 9;
            buttonOK.Click += new EventHandler(OnOKClick);
            AddButtons("Window Setup", 264, 206);
            ResumeLayout(false);
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            Wnd wnd = doc.wnd[wndUsr.nWndID];
            wnd.SetParamStr("Str_ID", textBoxID.Text);
            wnd.SetParamStr("Str_Name", textBoxName.Text);
            wnd.SetParamRect("Rect_Window", textBoxWnd.Text);
            wnd.SetParamColor("Color_Top", buttonColorTop.BackColor);
            wnd.SetParamColor("Color_Bottom", buttonColorBottom.BackColor);
            wnd.SetParamInt("Int_Security", (int)numericSecurity.Value);

            // Read back after storing, so the live window uses the rectangle as SetParamRect kept
            // it rather than the typed text.
            Rectangle rect = wnd.GetParamRect("Rect_Window");
            int nBorder = SystemInformation.FrameBorderSize.Width;
            int nTopHeight = SystemInformation.CaptionHeight;
            wndUsr.colorTop = buttonColorTop.BackColor;
            wndUsr.colorBottom = buttonColorBottom.BackColor;
            // With a border of 4 and a caption of 23, a stored rectangle at 100,100 sized 400x300
            // puts the form at 96,73 with size 408x331.
            wndUsr.Location = rect.Location - new Size(nBorder, nTopHeight + nBorder);
            wndUsr.Size = rect.Size + new Size(nBorder * 2, nTopHeight + nBorder * 2);
        }
    }
}
