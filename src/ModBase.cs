using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Base of the window controls: the owner window, the control's IDs, input blocking,
    // and setup mode, where a left drag moves the control and a right click opens its menu

    public class ModBase : System.Windows.Forms.UserControl
    {
        public Doc doc;
        public WndUsr parent;
        public int nID;
        public int nCtlID;
        public string strType = "";
        public bool bBlock = false;
        public Sys sys = new Sys();

        protected string strName = "";
        private string[] strMenu = { "Setup", "-", "Copy", "Delete" };
        private ContextMenu contextMenu = new ContextMenu();
        private bool bDrag = false;
        private Point ptDrag;

        public ModBase()
        {
            for (int n = 0; n < strMenu.Length; n++)
            {
                contextMenu.MenuItems.Add(strMenu[n], new EventHandler(OnMenuClick));
            }
        }

        // The controls that paint all of themselves
        protected ModBase(Doc _doc, WndUsr _parent, int _nID, string _strType) : this()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            doc = _doc;
            parent = _parent;
            nID = _nID;
            strType = _strType;
        }

        // The text a button or label shows
        public void SetName(string str)
        {
            if (strName != str)
            {
                strName = str;
                Invalidate();
            }
        }

        public void Block(bool bOn)
        {
            bBlock = bOn;
        }

        protected override void OnParentChanged(EventArgs e)
        {
            // Mono still paints a control taken out of its window, and the controls paint
            // with their window's colour: a control out of its window is hidden
            Visible = Parent != null;
            base.OnParentChanged(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (doc.bSetup && e.Button == MouseButtons.Left)
            {
                bDrag = true;
                ptDrag = e.Location;
            }
            else if (doc.bSetup && e.Button == MouseButtons.Right)
            {
                contextMenu.Show(this, e.Location);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (bDrag)
            {
                Location += new Size(e.X - ptDrag.X, e.Y - ptDrag.Y);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (bDrag)
            {
                bDrag = false;
                doc.ctl[nCtlID].SetParamRect("Rect_Window", new Rectangle(Location, Size));
            }
            base.OnMouseUp(e);
        }

        private void OnMenuClick(object sender, EventArgs e)
        {
            parent.MenuCtlClick(strType, nID, ((MenuItem)sender).Index);
        }
    }
}
