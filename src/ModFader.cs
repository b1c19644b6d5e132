/*
 * Draws a fader that maps an integer value nDat in the range 0 to nDatMax onto a knob position
 * along a slot, and lets the mouse change that value. OnPaint recomputes every hit rectangle from
 * the control size and the current values, and the mouse handlers then test clicks against those
 * rectangles, so a paint must happen before clicks land on the right parts. Clicking the min, max
 * or preset marker sets the value at once; dragging the knob moves it by the pointer's distance
 * from the knob's drawn centre; holding an arrow starts a timer that steps it by one at a rising
 * rate. Value changes go to parent.FaderSignal with nID, and a mouse release clears every capture
 * flag and stops both timers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace XConsole
{
	/// <summary>
	/// Fader control of a user window
	/// </summary>
	public class ModFader : ModBase
	{
		public Color colorSlot;
		public Color colorText;
		public Color colorBack;

		/// <summary>
		/// These start as 1x1 rectangles at (1,1) and are only recomputed in OnPaint, so before the
		/// first paint the hit tests in OnMouseDown match almost nothing.
		/// </summary>
		Rectangle rectFader = new Rectangle(1, 1, 1, 1);
		Rectangle rectUpArrow = new Rectangle(1, 1, 1, 1);
		Rectangle rectDownArrow = new Rectangle(1, 1, 1, 1);
		Rectangle rectMax = new Rectangle(1, 1, 1, 1);
		Rectangle rectNull = new Rectangle(1, 1, 1, 1);
		Rectangle rectMin = new Rectangle(1, 1, 1, 1);
		Rectangle rectText = new Rectangle(1, 1, 1, 1);

		Rectangle rectWnd;
		/// <summary>
		/// Set to 32 in OnPaint; until then it is 0, and both Pos and the drag math in OnMouseMove
		/// read it.
		/// </summary>
		int nKnobLength;

		/// <summary>
		/// nDat is kept within 0..nDatMax by the drag and step code. nDatNull is the value the
		/// preset marker jumps to, and that marker is drawn only when nDatNull is above 0.
		/// </summary>
		public int nDat = 0;
		public int nDatNull = 0;
		/// <summary>
		/// Counts arrow-timer ticks since the press, capped at 100; TimerProc uses it to choose the
		/// repeat interval.
		/// </summary>
		public int nTimerCtr = 0;
		/// <summary>
		/// OnMouseDown sets these flags and OnMouseUp clears them all together; the arrow, max, min
		/// and preset flags also make their buttons draw sunken.
		/// </summary>
		public bool bKnobCapture = false;
		public bool bUpCapture = false;
		public bool bDownCapture = false;
		public bool bMaxCapture = false;
		public bool bMinCapture = false;
		public bool bNullCapture = false;

		public bool bVertical = true;
		public string strDat = "";
		public int nDatMax = 1;

		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Both timers are static, so every ModFader shares them, and each constructor adds its own
		/// handlers, which Dispose removes; a tick therefore reaches every fader not yet disposed,
		/// and each one acts only on its own capture flags.
		/// </summary>
		private static Timer timer = new System.Windows.Forms.Timer();
		private static Timer timerMouseMove = new System.Windows.Forms.Timer();

		/// <summary>
		/// Constructor
		/// </summary>
		public ModFader(Doc _doc, WndUsr _parent, int _nID)
		{
			InitializeComponent();

			// The background is not erased separately, because OnPaint fills the whole
			// DisplayRectangle itself before drawing the parts.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			timer.Tick += new EventHandler(TimerProc);
			timerMouseMove.Tick += new EventHandler(TimerMouseMoveProc);

			parent = _parent;
			nID = _nID;
			doc = _doc;
			strType = "Fader";
			colorBack = Color.DarkBlue;
			colorSlot = Color.DarkBlue;
			colorText = Color.DarkRed;
		}


		/// <summary>
		/// Releases the resources in use.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null ) 
				{
					components.Dispose();
				}
				timer.Tick -= new EventHandler(TimerProc);
				timerMouseMove.Tick -= new EventHandler(TimerMouseMoveProc);
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ModFader
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Cursor = System.Windows.Forms.Cursors.Default;
			this.Name = "ModFader";
			this.Size = new System.Drawing.Size(104, 88);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Repaints only the slot area and does not call FaderSignal, so the host is not told about
		/// a value it set itself.
		/// </summary>
		public void SetDat(int nNum)
		{
			if(nDat != nNum && nNum >= 0 && nNum <= nDatMax)
			{
				nDat = nNum;
				Invalidate(rectFader);
			}
		}

		/// <summary>
		/// Repaints only the label area, and only when the text actually changed.
		/// </summary>
		public void SetStr(string str)
		{
			if(strDat != str)
			{
				strDat = str;
				Invalidate(rectText);
			}
		}

		
		/// <summary>
		/// Finds the actual coordinate from a shown value
		/// </summary>
		int Pos(double _nDat)
		{
			// Returns the pixel coordinate of the knob centre for a value. Vertically, 0 is at the
			// bottom and nDatMax at the top; horizontally, 0 is at the left. Example: Top 38,
			// Height 100, knob 32, nDatMax 100, value 25 gives 68*75/100+1 = 52, then 52+16+38 =
			// 106.
			if(nDatMax <= 0) return 0;
			if(bVertical)
			{
				return (int)(((double)rectFader.Height - (double)nKnobLength) * ((double)(nDatMax - _nDat)) / nDatMax + 1) + nKnobLength/2 + rectFader.Top;
			}
			else
			{
				return (int)(((double)rectFader.Width - (double)nKnobLength) * ((double)(_nDat)) / nDatMax) + nKnobLength/2 + rectFader.Left;
			}
		}

		/// <summary>
		/// Drawing
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			StringFormat drawFormat = new StringFormat();
			drawFormat.Alignment = StringAlignment.Center;
			drawFormat.LineAlignment = StringAlignment.Center;

			Rectangle rectKnob;
			int nKnob;

			int w = 20;
			int h = 16;
			int nOffset = 10;
			// Pos and the mouse handlers depend on this length, so changing it takes effect only
			// after the next paint.
			nKnobLength = 32;

			// The working area is inset 2 pixels on every side of the control.
			rectWnd = sys.Rect(new Rectangle(new Point(2, 2), new Size(Size.Width - 4, Size.Height - 4)));
			if(bVertical)
			{
				int nWidth = sys.Rect(rectWnd).Width/4;
				// Vertical layout from the top: a 20-pixel label, a 16-pixel up arrow, then the
				// slot, with the down arrow at the bottom. The slot is a quarter of the window
				// wide and 56 pixels shorter than the window.
				rectFader = sys.Rect(new Rectangle(new Point(rectWnd.Left + (rectWnd.Width - nWidth)/2, rectWnd.Top + w + h + 2), new Size(nWidth, rectWnd.Height - w -h*2 - 4)));
				rectUpArrow = sys.Rect(new Rectangle(new Point(rectFader.Left, rectWnd.Top + w + 2), new Size(rectFader.Width, h)));
				rectDownArrow = sys.Rect(new Rectangle(new Point(rectFader.Left, rectWnd.Bottom - h - 2), new Size(rectFader.Width, h)));
				rectText = sys.Rect(new Rectangle(rectWnd.Location, new Size(rectWnd.Width, w)));
				// The preset, min and max markers sit in a column one eighth of the width in from
				// the left. The preset is centred on Pos(nDatNull), max is at the slot top and min
				// at its bottom.
				rectNull = sys.Rect(new Rectangle(rectWnd.Left + rectWnd.Width/8, Pos(nDatNull) - nOffset/2, nOffset, nOffset));
				rectMin = sys.Rect(new Rectangle(rectWnd.Left + rectWnd.Width/8, rectFader.Bottom - nOffset, nOffset, nOffset));
				rectMax = sys.Rect(new Rectangle(rectWnd.Left + rectWnd.Width/8, rectFader.Top, nOffset, nOffset));
				rectKnob = sys.Rect(new Rectangle(new Point(rectFader.X + 1, Pos(nDat) - (nKnobLength/2)), new Size(rectFader.Width-1, nKnobLength)));
			}
			else
			{
				// Horizontal layout: an 80-pixel label column on the left, then the down arrow,
				// the slot and the up arrow at the right edge; the markers are centred above the
				// slot at Pos(0), Pos(nDatMax) and Pos(nDatNull).
				int nLeftWidth = 80;
				int nHeight = sys.Rect(rectWnd).Height/4;
				rectFader = sys.Rect(new Rectangle(new Point(rectWnd.Left + nLeftWidth + h + 2, rectWnd.Top + (rectWnd.Height - nHeight)/2), new Size(rectWnd.Width - h*2 - nLeftWidth - 4, nHeight)));
				rectUpArrow = sys.Rect(new Rectangle(new Point(rectWnd.Right -h - 2, rectFader.Top), new Size(h, rectFader.Height)));
				rectDownArrow = sys.Rect(new Rectangle(new Point(rectWnd.Left + nLeftWidth + 2, rectFader.Top), new Size(h, rectFader.Height)));
				rectText = sys.Rect(new Rectangle(rectWnd.Location + new Size(0, (rectWnd.Height - w)/2), new Size(nLeftWidth, w)));
				rectNull = sys.Rect(new Rectangle(Pos(nDatNull) - nOffset/2, rectWnd.Top + rectWnd.Height/8, nOffset, nOffset));
				rectMin = sys.Rect(new Rectangle(Pos(0) - nOffset/2, rectWnd.Top + rectWnd.Height/8, nOffset, nOffset));
				rectMax = sys.Rect(new Rectangle(Pos(nDatMax) - nOffset/2, rectWnd.Top + rectWnd.Height/8, nOffset, nOffset));
				rectKnob = sys.Rect(new Rectangle(new Point(Pos(nDat) - (nKnobLength/2), rectFader.Y + 1), new Size(nKnobLength, rectFader.Height-1)));
			}

			sys.FillGradientRectangle(e.Graphics, DisplayRectangle, Parent.BackColor, colorBack, Border3DStyle.Etched);

			// Draws the slot
			sys.FillGradientRectangle(e.Graphics, rectFader, Parent.BackColor, colorSlot, Border3DStyle.Etched);

			if(bVertical)
			{
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(new Point(rectFader.Left + rectFader.Width/2 - 2, rectFader.Top + nKnobLength/2), new Size(4, rectFader.Height-nKnobLength+1)), Border3DStyle.Sunken);
			}
			else
			{
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(new Point(rectFader.Left + nKnobLength/2, rectFader.Top + rectFader.Height/2 - 2), new Size(rectFader.Width-nKnobLength+1, 4)), Border3DStyle.Sunken);
			}

			sys.FillGradientRectangle(e.Graphics, rectKnob, Parent.BackColor, colorSlot, Border3DStyle.Raised);
			if(bVertical)
			{
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(new Point(rectKnob.Left + 3, rectKnob.Top +nKnobLength/2 -2), new Size(rectKnob.Width-5, 4)), Border3DStyle.Sunken);
			}
			else
			{
				ControlPaint.DrawBorder3D(e.Graphics, new Rectangle(new Point(rectKnob.Left + nKnobLength/2 -2, rectKnob.Top + 3), new Size(4, rectKnob.Height - 6)), Border3DStyle.Sunken);
			}
		
			Border3DStyle style;
			if(bUpCapture) style = Border3DStyle.Sunken;
			else style = Border3DStyle.Raised;
			sys.FillGradientRectangle(e.Graphics, rectUpArrow, Parent.BackColor, colorSlot, style);

			if(bDownCapture) 	style = Border3DStyle.Sunken;
			else style = Border3DStyle.Raised;
			sys.FillGradientRectangle(e.Graphics, rectDownArrow, Parent.BackColor, colorSlot, style);

			
			sys.DrawBorder3D(e.Graphics, rectText, Border3DStyle.Sunken);
			using(Font font = new Font("Arial", 8))
			using(SolidBrush brush = new SolidBrush(colorText))
			{
				e.Graphics.DrawString(strDat, font, brush, rectText, drawFormat);
			}
			drawFormat.Dispose();

			// Draws one tick line every 4 pixels from Pos(0) toward Pos(nDatMax). For example, a
			// 68-pixel span gives 68/4 = 17, so the loop draws 18 lines.
			nKnob = Math.Abs(Pos(nDatMax) - Pos(0))/4;
			int nTemp = Pos(0);
			Pen penTick = new Pen(Color.Blue, 1);
	
			for(int nCount = 0; nCount < nKnob+1;nCount++)
			{
				if(bVertical)
				{
					if(nCount <= nKnob)
					{
						e.Graphics.DrawLine(penTick, new Point(rectMax.Left + 1, nTemp), new Point(rectMax.Right - 2, nTemp));
					}
					// The same tick is mirrored onto the opposite side of the window by reflecting
					// the marker column's x range about rectWnd.Right.
					e.Graphics.DrawLine(penTick, new Point(rectWnd.Right - rectMax.Right + 1,nTemp), new Point(rectWnd.Right - rectMax.Left - 2, nTemp));
					nTemp -= 4;
				}
				else
				{
					if(nCount <= nKnob)
					{
						e.Graphics.DrawLine(penTick, new Point(nTemp, rectMax.Top + 1), new Point(nTemp, rectMax.Bottom - 2));
					}
					e.Graphics.DrawLine(penTick, new Point(nTemp, rectWnd.Bottom - rectMax.Bottom + 1), new Point(nTemp, rectWnd.Bottom - rectMax.Top - 2));
					nTemp += 4;

				}

			}

			penTick.Dispose();

			if(bMaxCapture) style = Border3DStyle.Sunken;
			else style = Border3DStyle.Raised;
			sys.FillGradientRectangle(e.Graphics, rectMax, doc.colorBack, colorBack, style);

			if(bMinCapture) style = Border3DStyle.Sunken;
			else style = Border3DStyle.Raised;
			sys.FillGradientRectangle(e.Graphics, rectMin, doc.colorBack, colorBack, style);

			if(bNullCapture) style = Border3DStyle.Sunken;
			else style = Border3DStyle.Raised;

			if(nDatNull > 0) sys.FillGradientRectangle(e.Graphics, rectNull, doc.colorBack, colorBack, style);

			base.OnPaint (e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// The next OnPaint recomputes rectWnd from the same size.
			rectWnd = new Rectangle(new Point(2, 2), new Size(Size.Width - 4, Size.Height - 4));
			base.OnSizeChanged (e);
		}



		/// <summary>
		/// Mouse pressed
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Nothing is handled while bBlock is set or the control lacks mouse capture, and the
			// hit tests below run only for the left button while doc.bSetup is false.
			if(!bBlock)
			{
				if(!Capture) return;

				if(!doc.bSetup && e.Button == MouseButtons.Left)
				{
					// The preset, min and max markers are tested before the slot, so a marker that
					// overlaps the slot wins, and each one signals its new value immediately.
					if(rectNull.Contains(new Rectangle(new Point(e.X, e.Y), new Size(1, 1))))
					{
						nDat = nDatNull;
						bNullCapture = true;
						parent.FaderSignal(nID, nDat);
					}
					else if(rectMin.Contains(new Rectangle(new Point(e.X, e.Y), new Size(1, 1))))
					{
						nDat = 0;
						bMinCapture = true;
						parent.FaderSignal(nID, nDat);
					}
					else if(rectMax.Contains(new Rectangle(new Point(e.X, e.Y), new Size(1, 1))))
					{
						nDat = nDatMax;
						bMaxCapture = true;
						parent.FaderSignal(nID, nDat);
					}
					else if(bVertical)
					{
						// The arrows share the slot's x span, so this one test covers them. A
						// click within half a knob length of Pos(nDat) starts a drag; a click on
						// the bare slot does nothing.
						if(e.X > rectFader.Left && e.X < rectFader.Right)
						{
							if(Pos(nDat) - nKnobLength/2 < e.Y && e.Y < Pos(nDat) + nKnobLength/2)
							{
								bKnobCapture = true;
							}
							else
							{
								if(e.Y > rectUpArrow.Top && e.Y < rectUpArrow.Bottom)
								{
									bUpCapture = true;
								}
								if(e.Y > rectDownArrow.Top && e.Y < rectDownArrow.Bottom)
								{
									bDownCapture = true;
								}
							}
							if(bUpCapture || bDownCapture)
							{
								// The first tick, after 10 ms, gives one immediate step; TimerProc
								// then lengthens the interval.
								timer.Interval = 10;
								nTimerCtr = 0;
								timer.Start();
							}
						}
					}
					else
					{
						if(e.Y > rectFader.Top && e.Y < rectFader.Bottom)
						{
							if(Pos(nDat) - nKnobLength/2 < e.X && e.X < Pos(nDat) + nKnobLength/2 )
							{
								bKnobCapture = true;
							}
							else
							{
								if(e.X > rectUpArrow.Left && e.X < rectUpArrow.Right)
								{
									bUpCapture = true;
								}
								if(e.X > rectDownArrow.Left && e.X < rectDownArrow.Right)
								{
									bDownCapture = true;
								}
							}
							if(bUpCapture || bDownCapture)
							{
								timer.Interval = 10;
								nTimerCtr = 0;
								timer.Start();
							}
						}

					}
					Invalidate();
	
					if(!bKnobCapture && !bUpCapture && !bDownCapture) 
					{
						timer.Stop();
					}
				}
			}
			base.OnMouseDown (e);
		}

		/// <summary>
		/// Mouse moved
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(bKnobCapture)
			{
				int nLevel;

				if(bVertical)
				{
					// Converts the pointer's pixel distance from the drawn knob centre into value
					// units at nDatMax per travel length, truncated toward zero. Example: 68
					// pixels of travel, nDatMax 100, pointer 10 pixels above the centre gives
					// 1000/68 = 14. Moving up raises the value, hence Pos minus Y.
					nLevel = (Pos(nDat) - e.Y)* nDatMax / (rectFader.Height - nKnobLength);
				}
				else
				{
					nLevel = (e.X - Pos(nDat))* nDatMax / (rectFader.Width - nKnobLength);
				}
				
				if(nLevel != 0)
				{
					nDat += nLevel;
					if(nDat > nDatMax) nDat = nDatMax;
					if(nDat < 0) nDat = 0;

					Invalidate();
					// Drags do not signal directly. Starting timerMouseMove lets
					// TimerMouseMoveProc send the latest nDat on its ticks.
					timerMouseMove.Start();
				}
			}	
			base.OnMouseMove (e);
		}

		/// <summary>
		/// Mouse released
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			bKnobCapture = false;
			bUpCapture = false;
			bDownCapture = false;
			bMaxCapture = false;
			bMinCapture = false;
			bNullCapture = false;
			timer.Stop();
			timerMouseMove.Stop();
			Invalidate();
			// Runs on every release, whether or not the value changed.
			parent.parent.WndDatUpdateAll();
			base.OnMouseUp (e);
		}

		private void TimerProc(object sender, EventArgs e)
		{
			// Timing after a press: the first step comes at 10 ms, then a 500 ms pause, then 100
			// ms steps until tick 20, then 10 ms steps. The counter stops at 100, so the interval
			// no longer changes after that. Only the fader whose arrow is held counts and sets
			// the shared interval.
			if(!bUpCapture && !bDownCapture) return;
			if(nTimerCtr < 100) nTimerCtr++;
			if(nTimerCtr == 1) timer.Interval = 500;
			else if(nTimerCtr == 2) timer.Interval = 100;
			else if(nTimerCtr == 20) timer.Interval = 10;


			if(bUpCapture)
			{
				// At either end the value stays put and no signal is sent, but the control still
				// repaints.
				if(nDat < nDatMax)
				{
					nDat++;
					parent.FaderSignal(nID, nDat);
				}
				Invalidate();
			}

			if(bDownCapture)
			{
				if(nDat > 0)
				{
					nDat--;
					parent.FaderSignal(nID, nDat);
				}
				Invalidate();
			}
		}

		void TimerMouseMoveProc(object sender, EventArgs e)
		{
			// Sends only while a drag is in progress; OnMouseUp stops this timer.
			if(bKnobCapture)
			{
				parent.FaderSignal(nID, nDat);
			}			
		}

	}
}
