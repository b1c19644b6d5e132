/*
 * Paints a black sunken panel with nLedCount LED segments along its height (bVertical) or width.
 * Segments light from the bottom or left in proportion to the level given to SetDat. The lower
 * five eighths of the segments are green, those up to seven eighths are yellow, and the rest are
 * red. Unlit segments are drawn darkened. SetDat repaints only when the level changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Meter: a row or column of nLedCount LEDs lit in proportion to a level 0..255

    public class ModMeter : ModBase
    {
        public bool bVertical = true;
        public int nLedCount = 16;
        private int nDat = 0;

        public ModMeter(Doc _doc, WndUsr _parent, int _nID) : base(_doc, _parent, _nID, "Meter")
        {
        }

        public void SetDat(int n)
        {
            if (nDat != n)
            {
                nDat = n;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect = sys.Rect(ClientRectangle);
            sys.FillRectangle(e.Graphics, rect, Color.Black, Border3DStyle.Sunken);
            // Skipping the LEDs when the count is zero avoids a division by zero in the segment
            // length.
            if (nLedCount > 0)
            {
                // A negative level counts as 0. With 16 LEDs, a level of 128 gives 128*16/255 = 8
                // lit segments, and only 255 lights all 16.
                int nOn = Math.Max(nDat, 0) * nLedCount / 255;
                // Each segment gets an equal share of the length inside the 2-pixel margins. A
                // height of 100 with 16 LEDs gives 96/16 = 6 pixels per segment: 5 drawn plus a
                // 1-pixel gap. Leftover pixels at the far end stay black.
                int nLength = (bVertical ? rect.Height - 4 : rect.Width - 4) / nLedCount;
                for (int i = 0; i < nLedCount; i++)
                {
                    Color color = Color.Lime;
                    // With 16 LEDs, indexes 14 and 15 are red (16*7/8 = 14), and 10 to 13 are
                    // yellow (16*5/8 = 10).
                    if (i >= nLedCount * 7 / 8) color = Color.Red;
                    else if (i >= nLedCount * 5 / 8) color = Color.Yellow;
                    if (i >= nOn) color = ControlPaint.Dark(color, 0.6f);
                    Rectangle rectLed;
                    if (bVertical)
                    {
                        rectLed = new Rectangle(rect.Left + 2, rect.Bottom - 2 - (i + 1) * nLength, rect.Width - 4, nLength - 1);
                    }
                    else
                    {
                        rectLed = new Rectangle(rect.Left + 2 + i * nLength, rect.Top + 2, nLength - 1, rect.Height - 4);
                    }
                    e.Graphics.FillRectangle(new SolidBrush(color), sys.Rect(rectLed));
                }
            }
            base.OnPaint(e);
        }
    }
}
