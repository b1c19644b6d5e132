/*
 * Draws a label as a sunken vertical gradient with its name centred, and offers editing in place
 * through a child TextBox. A left click outside setup mode fills the box and lays it over the
 * whole label with all text selected. This happens only when the label is not blocked and its
 * control has a non-empty Str_Module. The box gets the label's own name for the module mapped from
 * "Int_NCH0", and otherwise the current data string for the parent's target. Escape or leaving the
 * box only hides it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Label: shows a name or value; a click on a label bound to a module opens textBox,
    // and Enter hands the typed value to the window, which stores it

    public class ModLabel : ModBase
    {
        public Color colorTop = Color.White;
        public Color colorBottom = Color.LightGray;
        public Color colorText = Color.Black;
        /// <summary>
        /// nLength caps how many characters the edit box accepts; it becomes textBox.MaxLength on
        /// each click.
        /// </summary>
        public int nLength = 8;
        public string strDat = "";
        /// <summary>
        /// Set to true on Enter; nothing in this class sets it back to false.
        /// </summary>
        public bool bModified = false;
        public TextBox textBox = new TextBox();
        private DatInfo datInfo = new DatInfo();

        public ModLabel(Doc _doc, WndUsr _parent, int _nID) : base(_doc, _parent, _nID, "Label")
        {
            textBox.Visible = false;
            // Both handlers only hide the box. The typed text stays in textBox.Text after the box
            // is hidden.
            textBox.KeyDown += new KeyEventHandler(OnTextKeyDown);
            textBox.Leave += new EventHandler(OnTextLeave);
            Controls.Add(textBox);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            Rectangle rect = sys.Rect(ClientRectangle);

            sys.FillGradientRectangle(e.Graphics, rect, colorTop, colorBottom, Border3DStyle.Sunken);
            e.Graphics.DrawString(strName, new Font("Arial", 8), new SolidBrush(colorText), rect, format);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // doc.ctl[nCtlID] is read before any of the checks, so every press, in setup mode too,
            // looks up the label's control.
            string strModule = doc.ctl[nCtlID].GetParamStr("Str_Module");
            if (!doc.bSetup && !bBlock && e.Button == MouseButtons.Left && strModule != "")
            {
                if (strModule == datInfo.GetModFromTitle("Int_NCH0"))
                {
                    // StrShrink drops the trailing spaces that fixed-length device names are
                    // padded with, so the user edits only the visible name.
                    textBox.Text = sys.StrShrink(strName);
                }
                else
                {
                    textBox.Text = doc.DatGetStr(nCtlID, parent.nTarget, false);
                }
                textBox.MaxLength = nLength;
                // The box is a child of the label, so the label's ClientRectangle places it
                // exactly over the label.
                textBox.Bounds = ClientRectangle;
                textBox.Visible = true;
                // The box takes the focus before SelectAll, so the first key typed replaces the
                // whole old value.
                textBox.Focus();
                textBox.SelectAll();
            }
            base.OnMouseDown(e);
        }

        private void OnTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // The frame refreshes every visible window and wndComp, with bModified already
                // set.
                bModified = true;
                textBox.Visible = false;
                parent.parent.WndDatUpdateAll();
            }
            else if (e.KeyCode == Keys.Escape)
            {
                // Escape hides the box without setting bModified or asking the frame to refresh.
                textBox.Visible = false;
            }
        }

        private void OnTextLeave(object sender, EventArgs e)
        {
            textBox.Visible = false;
        }
    }
}
