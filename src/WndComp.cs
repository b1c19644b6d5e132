/*
 * MDI child window that plots a channel's gain curve on a fixed dB grid, redrawing everything on
 * each paint from the device, I/O side and channel set in nDev, nIO and nCh. OnPaint builds the
 * frame, both scales and the red curve. It reads the values named "Int_CMT0" and "Int_CMX0" from
 * doc through SetTarget. OnLoad restores the window bounds from config under "Rect_WndComp", and
 * OnClosed saves them back before telling the frame window to close the related windows.
 */
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using System.Drawing;

namespace XConsole
{
	public class WndComp : System.Windows.Forms.Form
	{
		public Doc doc;
		public WndFrame parent;

		/// <summary>
		/// Both axes span -40 to +20 dB in 12 divisions, so each division is 5 dB.
		/// </summary>
		private const int nPlotdBMax = +20;
		private const int nPlotdBMin = -40;
		private const int nDiv = 12;
		/// <summary>
		/// Height of the green strip above the plot; the plot and its black frame start below it.
		/// </summary>
		private int nScreenHeight = 0;
		private Rectangle rectPlot;
		/// <summary>
		/// Y of the 0 dB row, four divisions below the plot top: 20 dB at 5 dB per division.
		/// </summary>
		private int nNullY;

		private System.ComponentModel.IContainer components;

		public Sys sys = new Sys();
		public DatInfo datInfo = new DatInfo();
		public int nDev;
		public int nIO;
		public int nCh;

		public WndComp(Doc _doc, WndFrame _parent)
		{
			// Required for Win Form Designer support
			InitializeComponent();
			// Opaque with double buffering means OnPaint must cover every client pixel; the screen
			// strip and frame rectangles together fill the whole client area.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			doc = _doc;
			parent = _parent;

			this.MdiParent = _parent;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WndComp));
			this.SuspendLayout();
			// 
			// WndComp
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(392, 273);
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "WndComp";
			this.ShowIcon = false;
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(OnClosed);
			this.Resize += new System.EventHandler(OnResize);
			this.Load += new System.EventHandler(OnLoad);
			this.ResumeLayout(false);
		}
		#endregion

		void OnLoad(object sender, System.EventArgs e)
		{
			// OnResize still enforces the 300x250 minimum on the restored size.
			this.Location = doc.config.GetParamRect("Rect_WndComp").Location;
			this.Size = doc.config.GetParamRect("Rect_WndComp").Size;
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			StringFormat sfNear = new StringFormat();
			sfNear.Alignment = StringAlignment.Near;
			sfNear.LineAlignment = StringAlignment.Center;

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;

			StringFormat sfFar = new StringFormat();
			sfFar.Alignment = StringAlignment.Far;
			sfFar.LineAlignment = StringAlignment.Center;

			string strHeader;
			// Device and channel are stored 0-based and shown 1-based; nIO 0 means input, any
			// other value output.
			strHeader = "Compressor/Limiter Graph - Dev:" + sys.NumToStr(nDev + 1);
			if (nIO == 0)
				strHeader += " In_";
			else
				strHeader += " Out_";
			strHeader += "Ch:" + sys.NumToStr(nCh + 1);
			Text = strHeader;

			int i;
			int x;
			int y;
			string strText;

			//----------------------------------
			// Draw Interface Frame
			//----------------------------------
			int nMarginLeft = 30;
			int nMarginRight = 10;
			int nMarginTop = 10;
			int nMarginBottom = 30;
			Rectangle rectScreen = new Rectangle(0, 0, ClientRectangle.Width, nScreenHeight);
			Rectangle rectFrame = new Rectangle(0, nScreenHeight, ClientRectangle.Width, ClientRectangle.Height - nScreenHeight);
			// Recomputed on every paint so the plot follows the current client size, e.g. client
			// 392 wide gives a plot 392-30-10 = 352 wide.
			rectPlot = new Rectangle(nMarginLeft, nScreenHeight + nMarginTop, ClientRectangle.Width - nMarginLeft - nMarginRight, ClientRectangle.Height - nScreenHeight - nMarginTop - nMarginBottom);
			nNullY = rectPlot.Top + 4 * (rectPlot.Height / nDiv);
			sys.FillRectangle(e.Graphics, rectScreen, Color.Green, Border3DStyle.Etched);
			sys.FillRectangle(e.Graphics, rectFrame, Color.Black, Border3DStyle.Etched);
			e.Graphics.DrawRectangle(new Pen(Color.Blue), rectPlot);

			//--------------------
			// draw vertical scales
			//--------------------
			for (i = 0; i < nDiv + 1; i++)
			{
				x = rectPlot.Left + rectPlot.Width * i / nDiv;
				if (i > 0 && i < nDiv)
					e.Graphics.DrawLine(new Pen(Color.Blue), new Point(x, rectPlot.Top), new Point(x, rectPlot.Bottom));
				// Label value for column i, e.g. i=8 gives -40+60*8/12 = 0, which becomes "0dB".
				strText = sys.NumToStr(nPlotdBMin + (nPlotdBMax - nPlotdBMin) * i / nDiv);
				if (strText == "0")
					strText += "dB";
				// Offsetting by 20 centres the 40-pixel label box on the grid line.
				e.Graphics.DrawString(strText,
					new Font("Arial", 8, FontStyle.Bold),
					new SolidBrush(Color.LightGray),
					new Rectangle(x - 20, rectPlot.Bottom, 40, 16),
					sf);
			}

			//--------------------
			// draw horizontal scales
			//--------------------
			for (i = 0; i < nDiv + 1; i++)
			{
				y = rectPlot.Top + rectPlot.Height * i / nDiv;
				if (i > 0 && i < nDiv)
					e.Graphics.DrawLine(new Pen(Color.Blue), new Point(rectPlot.Left, y), new Point(rectPlot.Right, y));
				// Row labels run top down from +20, e.g. i=4 gives 20-60*4/12 = 0.
				strText = sys.NumToStr(nPlotdBMax - (nPlotdBMax - nPlotdBMin) * i / nDiv);
				if (strText == "0")
					strText += "dB";
				e.Graphics.DrawString(strText,
					new Font("Arial", 8, FontStyle.Bold),
					new SolidBrush(Color.LightGray),
					new Rectangle(4, y - 10, 26, 20),
					sfFar);
			}

			//--------------------
			// draw plot
			//--------------------
			ArrayList nTarget = doc.SetTarget(nDev, nIO, nCh, 0);
			// Maps the "Int_CMT0" value onto both axes, e.g. -10 with width 352 gives x =
			// left+30*352/60 = left+176, and y lands halfway up, on the diagonal.
			x = rectPlot.Left + (int)((doc.DatGetUsr("Int_CMT0",nTarget) - (nPlotdBMin)) * rectPlot.Width / (double)(nPlotdBMax - nPlotdBMin));
			y = rectPlot.Top + rectPlot.Height - (int)((doc.DatGetUsr("Int_CMT0", nTarget) - (nPlotdBMin)) * rectPlot.Height / (double)(nPlotdBMax - nPlotdBMin));
			// Above the knee, the remaining input span (20 - knee dB) rises by that span divided
			// by "Int_CMX0", e.g. knee -10 and 2 gives a 15 dB rise over 30 dB of input.
			int y2 = y - (int)(((nPlotdBMax - nPlotdBMin) - (doc.DatGetUsr("Int_CMT0", nTarget) - (nPlotdBMin))) / doc.DatGetUsr("Int_CMX0", nTarget) * rectPlot.Height / (double)(nPlotdBMax - nPlotdBMin));
			// Below the knee the output equals the input, a 1:1 line from the -40/-40 corner.
			e.Graphics.DrawLine(new Pen(Color.Red), new Point(rectPlot.Left, rectPlot.Bottom), new Point(x, y));
			// With the knee at or past +20 dB there is nothing to the right, so only the 1:1 line
			// is drawn.
			if (x < rectPlot.Right)
				e.Graphics.DrawLine(new Pen(Color.Red), new Point(x, y), new Point(rectPlot.Right, y2));
			Cursor = Cursors.Default;
			base.OnPaint(e);
		}

		void OnResize(object sender, System.EventArgs e)
		{
			// Setting Size here raises Resize again, and that second pass meets both minimums, so
			// it stops.
			if (Size.Width < 300)
				Size = new Size(300, Size.Height);
			if (Size.Height < 250)
				Size = new Size(Size.Width, 250);
			// The whole layout depends on client size, so a full repaint is needed.
			Invalidate();
		}

		void OnClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			// Saved here so OnLoad can restore it next time.
			doc.config.SetParamRect("Rect_WndComp", new Rectangle(Location, Size));
			parent.WndClosed("%WndComp");
			parent.WndClosed("%WndLimit");
			parent.WndClose("%WndCompControls");
			parent.WndClose("%WndLimitControls");
		}
	}
}
