using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // What the setup dialogs share: labelled fields, colour buttons, and OK and Cancel

    public class DlgBase : System.Windows.Forms.Form
    {
        protected Button buttonOK = new Button();
        protected Button buttonCancel = new Button();

        // A label at x, y with its field beside it
        protected void AddField(string str, Control ctl, int x, int y, int nWidth)
        {
            Label label = new Label();
            label.Text = str;
            label.SetBounds(x, y + 3, 90, 18);
            ctl.SetBounds(x + 96, y, nWidth, 21);
            Controls.Add(label);
            Controls.Add(ctl);
        }

        // OK and Cancel at the bottom right of a fixed dialog of the given size
        protected void AddButtons(string strText, int nWidth, int nHeight)
        {
            buttonOK.Text = "OK";
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.SetBounds(nWidth - 168, nHeight - 34, 75, 23);
            buttonCancel.Text = "Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.SetBounds(nWidth - 87, nHeight - 34, 75, 23);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            ClientSize = new Size(nWidth, nHeight);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = strText;
        }

        // A colour button's click picks its colour
        protected void OnColorClick(object sender, EventArgs e)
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
