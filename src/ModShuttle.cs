/*
 * Row of nBtnCount up/down button pairs that sends repeated step signals to the parent while a
 * half is held. A press encodes the pair and direction as a signed 1-based nBtnOn, positive for up
 * and negative for down. It sends one ShuttleSignal right away and starts the shared timer, which
 * keeps sending until the mouse is released. OnPaint draws the held half sunken in colorOn, and
 * OnMouseUp stops the timer and asks for a full data refresh.
 */
using System.ComponentModel;
using System.Windows.Forms;

using System.Drawing;

namespace XConsole
{
	public class ModShuttle : ModBase
	{
		public int nBtnCount = 1;
		public int nBtnOn = 0; 
		public Color colorOff = Color.Black;
		public Color colorOn = Color.Black;
		private bool bCapture = false;
		/// <summary>
		/// Static, so all instances share one timer; every instance adds its TimerProc until it is
		/// disposed, and only the one with bCapture set sends.
		/// </summary>
		private static Timer timer = new Timer();
		private int nTimerCtr;

		private Rectangle rectWnd = new Rectangle(1, 1, 1, 1);
		/// <summary>
		/// Set by OnPaint and used by OnMouseDown to turn a click into a button index.
		/// </summary>
		private int nBtnWidth = 10;

		private System.ComponentModel.Container components;

		public ModShuttle(Doc _doc, WndUsr _parent, int _nID)
		{
			// Required for Win Form Designer support
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			timer.Tick += new System.EventHandler(this.TimerProc);

			parent = _parent;
			nID = _nID;

			doc = _doc;
			strType = "Shuttle";
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				timer.Tick -= new System.EventHandler(this.TimerProc);
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ModShuttle
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Name = "ModShuttle";
			this.Size = new System.Drawing.Size(104, 40);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			Rectangle rectSource = new Rectangle(new Point(1, 1), new Size(Size.Width - 2, Size.Height - 1));

			// nBtnCount must be at least 1; e.g. width 104 gives 102/2 = 51 per button for two
			// buttons.
			nBtnWidth = rectSource.Width / nBtnCount;

			int i;
			int push;
			Rectangle rectUp;
			Rectangle rectDown;
			Color colFace;
			Point[] pntTriangle;
			Border3DStyle style;

			sys.FillGradientRectangle(e.Graphics, DisplayRectangle, Parent.BackColor, colorOff, Border3DStyle.Etched);
			SolidBrush brush = new SolidBrush(colorOff);

			for (i = 0; i < nBtnCount; i++)
			{
				rectUp = new Rectangle(rectSource.Left + i * nBtnWidth, 0, nBtnWidth, rectSource.Height / 2);
				rectDown = new Rectangle(rectSource.Left + i * nBtnWidth, rectUp.Bottom, nBtnWidth, rectSource.Height / 2);

				// Only the half named by nBtnOn is drawn pressed: a positive value marks the upper
				// half of button nBtnOn-1.
				if (bCapture && nBtnOn > 0 && i == System.Math.Abs(nBtnOn) - 1)
				{
					colFace = colorOn;
					style = Border3DStyle.Sunken;
					push = 1;
				}
				else
				{
					colFace = colorOff;
					style = Border3DStyle.Raised;
					push = 0;
				}
				sys.FillGradientRectangle(e.Graphics, rectUp, doc.colorBack, colFace, style);
				pntTriangle = new Point[3];
				// Triangle half-size grows with the index (3 pixels for button 0, 4 for button 1),
				// and push shifts a pressed arrow one pixel.
				pntTriangle[0] = new Point(rectUp.Left + nBtnWidth / 2 - (i + 3) + push, rectUp.Top + rectUp.Height / 2 + (i + 3) + push);
				pntTriangle[1] = new Point(rectUp.Left + nBtnWidth / 2 + push, rectUp.Top + rectUp.Height / 2 - (i + 3) + push);
				pntTriangle[2] = new Point(rectUp.Left + nBtnWidth / 2 + (i + 3) + push, rectUp.Top + rectUp.Height / 2 + (i + 3) + push);
				e.Graphics.FillPolygon(brush, pntTriangle);

				if (bCapture && nBtnOn < 0 && i == System.Math.Abs(nBtnOn) - 1)
				{
					colFace = colorOn;
					style = Border3DStyle.Sunken;
					push = 1;
				}
				else
				{
					colFace = colorOff;
					style = Border3DStyle.Raised;
					push = 0;
				}
				sys.FillGradientRectangle(e.Graphics, rectDown, doc.colorBack, colFace, style);
				pntTriangle[0] = new Point(rectDown.Left + nBtnWidth / 2 - (i + 3) + push, rectDown.Top + rectDown.Height / 2 - (i + 3) + push);
				pntTriangle[1] = new Point(rectDown.Left + nBtnWidth / 2 + push, rectDown.Top + rectDown.Height / 2 + (i + 3) + push);
				pntTriangle[2] = new Point(rectDown.Left + nBtnWidth / 2 + (i + 3) + push, rectDown.Top + rectDown.Height / 2 - (i + 3) + push);
				e.Graphics.FillPolygon(brush, pntTriangle);
			}
			brush.Dispose();
			base.OnPaint(e);
		}

		protected override void OnSizeChanged(System.EventArgs e)
		{
			// Inset by 2 on each side; OnMouseDown uses its half-height to pick up or down.
			rectWnd = new Rectangle(new Point(2, 2), new Size(Size.Width - 4, Size.Height - 4));
			base.OnSizeChanged (e);
		}

		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			if (bBlock == false)
			{

				// Without mouse capture the press is ignored and the base handler is not called.
				if (Capture == false)
					return;
				if (!doc.bSetup && e.Button == MouseButtons.Left)
				{
					// E.g. X=60 with 51-pixel buttons gives 60/51+1 = 2, made negative when the
					// click is below the middle of rectWnd.
					nBtnOn = System.Math.Min(e.X / nBtnWidth + 1, nBtnCount);
					if (e.Y > rectWnd.Height / 2)
						nBtnOn *= -1;
					bCapture = true;
					Invalidate();

					timer.Interval = 500;
					nTimerCtr = 0;
					timer.Start();
					// The first step is sent at once; later steps come from TimerProc.
					parent.ShuttleSignal(nID, nBtnOn);
				}
				base.OnMouseDown(e);
			}
		}

		protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			// Runs even when bBlock is set, so a release always stops the repeat.
			bCapture = false;
			timer.Stop();
			Invalidate();
			// Runs once per release, not once per step.
			parent.parent.WndDatUpdateAll();
			base.OnMouseUp(e);
		}

		private void TimerProc(object sender, System.EventArgs e)
		{
			// Only the shuttle being held counts and sets the shared interval.
			if (!bCapture)
				return;
			// Capped at 100 so the counter cannot overflow while held.
			if (nTimerCtr < 100)
				nTimerCtr++;
			// Timing: one signal at press, then at 500 ms and 1000 ms, then every 100 ms.
			if (nTimerCtr == 2)
				timer.Interval = 100;
			parent.ShuttleSignal(nID, nBtnOn);
		}

		private void OnTextChanged(object sender, System.EventArgs e)
		{
		}

		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}


	}
}
