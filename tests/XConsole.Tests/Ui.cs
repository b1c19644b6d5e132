using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace XConsole.Tests
{
    // Test helpers: one UI thread for all tests, the program started from fresh copies of its
    // startup files, message pumping, answers to the modal dialogs it opens, and the device
    // stand-in started as the README starts it.
    public static class Ui
    {
        public static List<string> strMessages = new List<string>();
        public static List<string> strSeen = new List<string>();
        public static List<Exception> errors = new List<Exception>();
        public static string strBin = Path.GetDirectoryName(typeof(Ui).Assembly.Location);
        public static string strTemp = Path.Combine(Path.GetTempPath(), "xconsole-tests");

        private static BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static List<Func<Form, bool>> answers = new List<Func<Form, bool>>();
        private static System.Windows.Forms.Timer timerAnswer;
        private static System.Windows.Forms.Timer timerWatch;
        private static Func<string> watch;
        private static Process device;

        static Ui()
        {
            Thread thread = new Thread(() => { foreach (Action act in queue.GetConsumingEnumerable()) act(); });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Directory.CreateDirectory(strTemp);
        }

        // Runs a test body on the UI thread and hands its failure back
        public static void Run(Action act)
        {
            Exception error = null;
            ManualResetEvent done = new ManualResetEvent(false);
            queue.Add(() =>
            {
                try { act(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.WaitOne();
            if (error != null) throw new Exception(error.Message, error);
        }

        // Runs a test body with the program started, and stops the program whatever happens
        public static void Run(bool bDevice, Action<WndFrame> act, string strConfig = "")
        {
            Run(() =>
            {
                WndFrame frame = Start(bDevice, strConfig);
                try { act(frame); }
                finally
                {
                    Stop(frame);
                    DeviceKill();
                }
                Assert.Empty(errors);
            });
        }

        // The program as Main starts it, on fresh startup files; bDevice connects it to the stand-in
        public static WndFrame Start(bool bDevice, string strConfig = "")
        {
            foreach (string strFile in Directory.GetFiles(Path.Combine(Root(), "src"), "XStartup*"))
            {
                File.Copy(strFile, Path.Combine(strBin, Path.GetFileName(strFile)), true);
            }
            string strCfg = Path.Combine(strBin, "XStartup.xcfg");
            int nPort = bDevice ? DeviceStart() : FreePort();
            File.WriteAllText(strCfg, File.ReadAllText(strCfg).Replace("10001", nPort.ToString()).Replace("</System>", strConfig + "</System>"));
            strMessages.Clear();
            answers.Clear();
            errors.Clear();
            if (timerAnswer == null)
            {
                Application.ThreadException += (s, e) => errors.Add(e.Exception);
                timerAnswer = new System.Windows.Forms.Timer();
                timerAnswer.Interval = 50;
                timerAnswer.Tick += OnAnswer;
                timerAnswer.Start();
            }
            WndFrame frame = new WndFrame();
            frame.Show();
            Pump(() => frame.wndUsr[0].Visible && (!bDevice || frame.port[0].bConnect));
            return frame;
        }

        public static void Stop(WndFrame frame)
        {
            frame.Close();
            foreach (Port port in frame.port) port.Dispose();
            frame.Dispose();
            Wait(100);
        }

        public static void Pump(Func<bool> until, int nTimeout = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < nTimeout)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(until(), "timed out; messages: " + string.Join(" | ", strMessages));
        }

        public static void Wait(int nTime)
        {
            Stopwatch watch = Stopwatch.StartNew();
            Pump(() => watch.ElapsedMilliseconds >= nTime, nTime + 1000);
        }

        // Notes each new value of what, at every turn of the message loop: a retrieval can run
        // to its end inside one Application.DoEvents, so Pump alone does not see its steps
        public static void Watch(Func<string> what)
        {
            strSeen.Clear();
            watch = what;
            if (timerWatch == null)
            {
                timerWatch = new System.Windows.Forms.Timer();
                timerWatch.Interval = 1;
                timerWatch.Tick += (s, e) =>
                {
                    string str = watch();
                    if (strSeen.Count == 0 || strSeen[strSeen.Count - 1] != str) strSeen.Add(str);
                };
                timerWatch.Start();
            }
        }

        //-------------------------------------------------------------
        // Modal dialogs: each answer takes the next dialog it fits; a message box that no
        // answer takes is noted in strMessages and closed, so no test hangs on one.

        public static void Answer<T>(Action<T> act) where T : Form
        {
            answers.Add(form =>
            {
                if (!(form is T)) return false;
                act((T)form);
                ((Button)form.AcceptButton).PerformClick();
                return true;
            });
        }

        public static void AnswerMessage(DialogResult result)
        {
            answers.Add(form =>
            {
                if (form.GetType().Name != "MessageBoxForm") return false;
                form.DialogResult = result;
                return true;
            });
        }

        public static void AnswerFile(string strFile)
        {
            answers.Add(form =>
            {
                object dialog = Field(form, "owner");
                if (!(dialog is FileDialog)) return false;
                ((ComboBox)Field(dialog, "fileNameComboBox")).Text = strFile;
                ((Button)Field(dialog, "openSaveButton")).PerformClick();
                return true;
            });
        }

        private static void OnAnswer(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (!form.Visible || !form.Modal || form.Tag as string == "answered") continue;
                form.Tag = "answered";
                if (form.GetType().Name == "MessageBoxForm") strMessages.Add((string)Field(form, "msgbox_text"));
                Func<Form, bool> answer = answers.Find(a => a(form));
                if (answer != null) answers.Remove(answer);
                else if (form.GetType().Name == "MessageBoxForm") form.DialogResult = DialogResult.Cancel;
                return;
            }
        }

        public static object Field(object obj, string strName)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null) return field.GetValue(obj);
            }
            return null;
        }

        public static void SetField(object obj, string strName, object value)
        {
            obj.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(obj, value);
        }

        public static void Call(object obj, string strName, params object[] args)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    method.Invoke(obj, args);
                    return;
                }
            }
        }

        // A left click on a control as the mouse gives it: capture first, then the handlers
        public static void Click(Control control, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            MouseEventArgs e = new MouseEventArgs(button, 1, x, y, 0);
            control.Capture = true;
            Call(control, "OnMouseDown", e);
            Call(control, "OnMouseUp", e);
        }

        //-------------------------------------------------------------
        // The windows of the design

        public static WndUsr Wnd(WndFrame frame, string strID)
        {
            return frame.wndUsr[frame.doc.WndIdx("Str_ID", strID)];
        }

        // The index of the control in its window's arrays, found by one of its settings and
        // by its I/O and channel when they are given
        public static int Ctl(WndUsr wnd, string strType, string strTitle, string strValue, int nIO = -2, int nCh = -2)
        {
            WndFrame frame = wnd.parent;
            Wnd w = frame.doc.wnd[wnd.nWndID];
            for (int n = 0; n < w.nChildCtlID.Count; n++)
            {
                Ctl ctl = frame.doc.ctl[(int)w.nChildCtlID[n]];
                if (ctl.strType == strType && ctl.GetParamRaw(strTitle) == strValue &&
                    (nIO == -2 || ctl.GetParamInt("Int_TargetIO") == nIO) &&
                    (nCh == -2 || ctl.GetParamInt("Int_TargetCh") == nCh))
                {
                    return (int)w.nChildUsrID[n];
                }
            }
            throw new Exception("no " + strType + " with " + strTitle + " " + strValue);
        }

        // What a button or label shows
        public static string Name(Control control)
        {
            return (string)Field(control, "strName");
        }

        // Opens a child window with the strip button of In1 (nIO 0) or Out1 (nIO 1)
        public static WndUsr Child(WndFrame frame, WndUsr wndDev, string strChildID, int nIO)
        {
            wndDev.BtnSignal(Ctl(wndDev, "Button", "Str_ChildID", strChildID, nIO, 0));
            if (strChildID == "%WndComp") return null;
            WndUsr wnd = Wnd(frame, strChildID);
            Pump(() => wnd.Visible);
            wnd.Refresh();
            return wnd;
        }

        // The device window of device 1, opened from the device list as a user does
        public static WndUsr DevOpen(WndFrame frame)
        {
            frame.wndUsr[0].BtnSignal(0);
            WndUsr wnd = Wnd(frame, "%WndDev");
            Pump(() => wnd.Visible);
            wnd.Refresh();
            return wnd;
        }

        //-------------------------------------------------------------
        // The device stand-in

        public static string Root()
        {
            string str = strBin;
            while (!File.Exists(Path.Combine(str, "stubs", "Device.cs"))) str = Path.GetDirectoryName(str);
            return str;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        // A fresh stand-in for each test that needs one
        public static int DeviceStart(int nPort = 0)
        {
            DeviceKill();
            if (nPort == 0) nPort = FreePort();
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(Root(), "stubs", "bin", "Device.exe") + " " +
                nPort + " " + Path.Combine(Root(), "src", "XStartup_ASP-MG24.xdat"));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            device = Process.Start(info);
            device.StandardOutput.ReadLine();
            return nPort;
        }

        public static void DeviceKill()
        {
            if (device != null && !device.HasExited)
            {
                device.Kill();
                device.WaitForExit();
            }
        }

        // Stops or resumes the stand-in without closing its connections: a device gone silent
        public static void DeviceSignal(string strSignal)
        {
            Process.Start("kill", "-" + strSignal + " " + device.Id).WaitForExit();
        }
    }
}
