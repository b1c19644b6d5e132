/*
 * Draws one button of a user window and passes its mouse input to the parent WndUsr. Outside setup
 * mode, a left press calls parent.BtnSignal with the button's ID, unless bBlock is set. In setup
 * mode, a left press on a selected button sets bMove. The following moves and the release then go
 * to the parent's group-move signals in place of the base handlers. SetOn and OnPaint share bOn,
 * which chooses the colours, the text colour and whether the border is raised or sunken.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Button: shows its name in the off or on colours, tells the window when clicked,
    // and in setup mode moves together with the other selected buttons

    public class ModBtn : ModBase
    {
        public Color colorBackOff = Color.Gray;
        public Color colorBackOn = Color.Orange;
        public Color colorTextOff = Color.Black;
        public Color colorTextOn = Color.Black;
        public bool bOn = false;
        public bool bExpand = false;    // opens a child window
        public bool bSelect = false;    // group selected in setup mode
        public bool bMove = false;      // group move in progress

        public ModBtn(Doc _doc, WndUsr _parent, int _nID) : base(_doc, _parent, _nID, "Button")
        {
        }

        /// <summary>
        /// Repaints only when the state really changes. Callers can therefore switch many buttons
        /// off in a loop, and only those that were on get redrawn.
        /// </summary>
        public void SetOn(bool bTrue)
        {
            if (bOn != bTrue)
            {
                bOn = bTrue;
                Invalidate();
            }
        }

        /// <summary>
        /// Drops this control's mouse capture and repaints it.
        /// </summary>
        public void Release()
        {
            Capture = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            Rectangle rect = sys.Rect(ClientRectangle);

            // Both states fill a vertical gradient that starts from the document's colorBack at
            // the top and ends in the state colour at the bottom: colorBackOn with a sunken
            // border, or colorBackOff with a raised one.
            if (bOn)
            {
                sys.FillGradientRectangle(e.Graphics, rect, doc.colorBack, colorBackOn, Border3DStyle.Sunken);
            }
            else
            {
                sys.FillGradientRectangle(e.Graphics, rect, doc.colorBack, colorBackOff, Border3DStyle.Raised);
            }
            if (bExpand)
            {
                // a small mark on the right tells that the button opens a window
                e.Graphics.FillRectangle(Brushes.DimGray, rect.Right - 6, rect.Top + rect.Height / 2 - 2, 3, 4);
            }
            e.Graphics.DrawString(strName, new Font("Arial", 8), new SolidBrush(bOn ? colorTextOn : colorTextOff), rect, format);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A selected button in setup mode starts a group move and returns before
            // base.OnMouseDown, so the press raises no MouseDown event. An unselected button in
            // setup mode falls through to the base handler without signalling the parent.
            if (doc.bSetup && bSelect && e.Button == MouseButtons.Left)
            {
                bMove = true;
                parent.MouseDownSignal(e.Location);
                return;
            }
            if (!doc.bSetup && !bBlock && e.Button == MouseButtons.Left)
            {
                parent.BtnSignal(nID);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (bMove)
            {
                // Positions are passed in this button's own client coordinates, as the mouse event
                // gives them.
                parent.MouseMoveSignal(e.Location);
                return;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // The release during a group move is handed to the parent and also skips the base
            // handler.
            if (bMove)
            {
                parent.MouseUpSignal();
                return;
            }
            base.OnMouseUp(e);
        }
    }
}
