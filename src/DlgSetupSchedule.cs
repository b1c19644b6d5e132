/*
 * Builds three columns of up/down fields from doc's clock, its daylight-saving rules and device
 * nDev's schedule, plus a button that copies the PC time into the clock fields. OK writes every
 * edited field back into doc. When doc.bClockEnable is false it stops there, and the title says
 * Demo Mode. Otherwise it sends the values to the device through wndFrame. Groups go as SendClear,
 * then SendAdd per item, then Send. Single values use one Send call each.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // Scheduler dialog: device clock, daylight saving and the device's schedule as Port
    // read them into doc; OK stores them and, with the clock card present, sends them back

    public class DlgSetupSchedule : DlgBase
    {
        Sys sys = new Sys();
        Doc doc;
        WndUsr wndUsr;
        WndFrame wndFrame;
        int nDev;
        /// <summary>
        /// doc holds year, month and day less these offsets, so 2024 is stored as 24, months 1..12
        /// as 0..11 and days 1..31 as 0..30; the weekday and time fields are stored as shown.
        /// </summary>
        int[] nClockOffset = { 2000, 1, 1, 0, 0, 0, 0 };
        NumericUpDown[] numClock = new NumericUpDown[7];
        NumericUpDown[] numDaylight = new NumericUpDown[4];
        NumericUpDown[] numRampBypass = new NumericUpDown[4];
        NumericUpDown[] numStartDate = new NumericUpDown[3];
        NumericUpDown numStartLevel, numBypass, numSetDays;
        CheckBox checkBoxDaylight = new CheckBox();
        CheckBox checkBoxRun = new CheckBox();
        TextBox textBoxDaysRemain = new TextBox();
        Button buttonPCClock = new Button();

        public DlgSetupSchedule(Doc _doc, WndUsr _wndUsr, WndFrame _wndFrame, int _nDev)
        {
            doc = _doc;
            wndUsr = _wndUsr;
            wndFrame = _wndFrame;
            nDev = _nDev;
            InitializeComponent();
        }

        /// <summary>
        /// The clock fields take the offset as their minimum, so a stored month of 0 shows as 1.
        /// Daylight months run 1..12 and weeks 1..5, and schedule values run 0..255. Days Remain is
        /// read-only and is never written back.
        /// </summary>
        private void InitializeComponent()
        {
            int n;
            string[] strClock = { "Year", "Month", "Day", "Day of Week", "Hour", "Minute", "Second" };
            int[] nClock = { doc.nYear, doc.nMonth, doc.nDayOfMonth, doc.nDayOfWeek, doc.nHour, doc.nMin, doc.nSec };
            int[] nClockMax = { 2099, 12, 31, 6, 23, 59, 59 };
            string[] strDaylight = { "Summer Month", "Summer Week", "Winter Month", "Winter Week" };
            int[] nDaylight = { doc.nDaylightSummerMonth, doc.nDaylightSummerWeek, doc.nDaylightWinterMonth, doc.nDaylightWinterWeek };

            SuspendLayout();
            for (n = 0; n < 7; n++)
            {
                numClock[n] = AddNum(strClock[n], 0, n, nClockOffset[n], nClockMax[n], nClock[n] + nClockOffset[n]);
            }
            buttonPCClock.Text = "Set to PC Clock";
            buttonPCClock.SetBounds(8, 192, 152, 23);
            buttonPCClock.Click += new EventHandler(OnPCClockClick);

            checkBoxDaylight.Text = "Daylight Saving";
            checkBoxDaylight.Checked = doc.bDaylightEnable;
            checkBoxDaylight.SetBounds(180, 10, 150, 21);
            for (n = 0; n < 4; n++)
            {
                numDaylight[n] = AddNum(strDaylight[n], 1, n + 1, 1, n % 2 == 0 ? 12 : 5, nDaylight[n]);
            }

            checkBoxRun.Text = "Schedule Run";
            checkBoxRun.Checked = doc.nDevSchedRun[nDev] == 1;
            checkBoxRun.SetBounds(352, 10, 150, 21);
            numStartLevel = AddNum("Start Level", 2, 1, 0, 255, doc.nDevSchedStartLevel[nDev]);
            numBypass = AddNum("Bypass", 2, 2, 0, 255, doc.nDevSchedBypass[nDev]);
            for (n = 0; n < 4; n++)
            {
                numRampBypass[n] = AddNum("Ramp Bypass " + (n + 1), 2, n + 3, 0, 255, doc.nDevSchedRampBypass[nDev, n]);
            }
            for (n = 0; n < 3; n++)
            {
                numStartDate[n] = AddNum("Start Date " + (n + 1), 2, n + 7, 0, 255, doc.nDevSchedStartDate[nDev, n]);
            }
            numSetDays = AddNum("Set Days", 2, 10, 0, 255, doc.nDevSchedSetDays[nDev]);
            AddField("Days Remain", textBoxDaysRemain, 352, 296, 60);
            textBoxDaysRemain.ReadOnly = true;
            textBoxDaysRemain.Text = sys.NumToStr(doc.nDevSchedDaysRemain[nDev]);

            buttonOK.Click += new EventHandler(OnOKClick);
            Controls.AddRange(new Control[] { buttonPCClock, checkBoxDaylight, checkBoxRun });
            AddButtons(doc.bClockEnable ? "Scheduler" : "Scheduler - Demo Mode", 532, 366);
            ResumeLayout(false);
        }

        /// <summary>
        /// Column x is 8 + 172 per column and row y is 10 + 26 per row, so column 2 lines up at x
        /// 352 with the Schedule Run box.
        /// </summary>
        private NumericUpDown AddNum(string str, int nCol, int nRow, int nMin, int nMax, int nValue)
        {
            NumericUpDown num = new NumericUpDown();
            num.Minimum = nMin;
            num.Maximum = nMax;
            // The value is clamped before assignment because NumericUpDown.Value throws outside
            // Minimum..Maximum; a stored hour of 30, for example, shows as 23.
            num.Value = Math.Min(Math.Max(nValue, nMin), nMax);
            AddField(str, num, 8 + nCol * 172, 10 + nRow * 26, 60);
            return num;
        }

        private void OnPCClockClick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;
            numClock[0].Value = now.Year;
            numClock[1].Value = now.Month;
            numClock[2].Value = now.Day;
            // DayOfWeek numbers Sunday as 0 through Saturday as 6, which fits this field's 0..6
            // range.
            numClock[3].Value = (int)now.DayOfWeek;
            numClock[4].Value = now.Hour;
            numClock[5].Value = now.Minute;
            numClock[6].Value = now.Second;
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            int n;
            int[] nClock = new int[7];

            for (n = 0; n < 7; n++)
            {
                // Removing the display offsets turns a shown year of 2025 into 25, and the same
                // offset-free numbers are both stored and sent.
                nClock[n] = (int)numClock[n].Value - nClockOffset[n];
            }
            doc.nYear = nClock[0];
            doc.nMonth = nClock[1];
            doc.nDayOfMonth = nClock[2];
            doc.nDayOfWeek = nClock[3];
            doc.nHour = nClock[4];
            doc.nMin = nClock[5];
            doc.nSec = nClock[6];
            doc.bDaylightEnable = checkBoxDaylight.Checked;
            doc.nDaylightSummerMonth = (int)numDaylight[0].Value;
            doc.nDaylightSummerWeek = (int)numDaylight[1].Value;
            doc.nDaylightWinterMonth = (int)numDaylight[2].Value;
            doc.nDaylightWinterWeek = (int)numDaylight[3].Value;
            doc.nDevSchedRun[nDev] = checkBoxRun.Checked ? 1 : 0;
            doc.nDevSchedStartLevel[nDev] = (int)numStartLevel.Value;
            doc.nDevSchedBypass[nDev] = (int)numBypass.Value;
            for (n = 0; n < 4; n++)
            {
                doc.nDevSchedRampBypass[nDev, n] = (int)numRampBypass[n].Value;
            }
            for (n = 0; n < 3; n++)
            {
                doc.nDevSchedStartDate[nDev, n] = (int)numStartDate[n].Value;
            }
            doc.nDevSchedSetDays[nDev] = (int)numSetDays.Value;
            if (!doc.bClockEnable)
            {
                // Without the clock the edits stay only in doc and nothing is sent.
                return;
            }

            wndFrame.SendClear();
            for (n = 0; n < 7; n++)
            {
                // The seven clock fields are queued with their index n and go out as one batch.
                wndFrame.SendAdd("%CL0", nDev, -1, -1, n, -1, nClock[n]);
            }
            wndFrame.Send(true);
            wndFrame.Send(true, "%DE0", nDev, -1, -1, -1, -1, doc.bDaylightEnable ? 1 : 0);
            wndFrame.SendClear();
            for (n = 0; n < 4; n++)
            {
                wndFrame.SendAdd("%DT0", nDev, -1, -1, n, -1, (int)numDaylight[n].Value);
            }
            wndFrame.Send(true);
            wndFrame.Send(true, "SCR0", nDev, -1, -1, -1, -1, doc.nDevSchedRun[nDev]);
            wndFrame.Send(true, "SCS0", nDev, -1, -1, -1, -1, doc.nDevSchedStartLevel[nDev]);
            wndFrame.Send(true, "SCB0", nDev, -1, -1, -1, -1, doc.nDevSchedBypass[nDev]);
            wndFrame.SendClear();
            for (n = 0; n < 4; n++)
            {
                // Unlike the clock, daylight and start-date batches, the ramp bypass index, offset
                // by 2, goes one argument position earlier.
                wndFrame.SendAdd("SCb0", nDev, -1, n + 2, -1, -1, doc.nDevSchedRampBypass[nDev, n]);
            }
            wndFrame.Send(true);
            wndFrame.SendClear();
            for (n = 0; n < 3; n++)
            {
                wndFrame.SendAdd("SCD0", nDev, -1, -1, n, -1, doc.nDevSchedStartDate[nDev, n]);
            }
            wndFrame.Send(true);
            wndFrame.Send(true, "SCd0", nDev, -1, -1, -1, -1, doc.nDevSchedSetDays[nDev]);
        }
    }
}
