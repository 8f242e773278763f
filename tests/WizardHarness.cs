/*
 * Runs MainWindow on one STA UI thread that is started once per process and shared by every
 * harness. The harness marshals calls to that thread through a hidden control, and reads the
 * window's controls and fields by reflection. Calls that touch controls must go through `Ui`,
 * because Windows Forms controls belong to the thread that made them. Conversions are awaited by
 * polling the window's worker thread, while visible message boxes are found among
 * `Application.OpenForms`, recorded and closed. Each harness owns a temporary root folder, which
 * is deleted again on `Dispose`.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using MBOXConverterWizard;

namespace MBOXConverterWizard.Tests
{
    /// <summary>
    /// Drives a real MainWindow on its own UI thread, the way a user does: type the source, press
    /// Scan, choose a format, press Convert. Message boxes that a run shows are closed and their
    /// texts kept in Shown.
    /// </summary>
    public sealed class WizardHarness : IDisposable
    {
        /// <summary>
        /// Static and null until the first constructor runs. Later harnesses reuse it, so every
        /// window lives on the same UI thread.
        /// </summary>
        private static Control marshal;
        public readonly MainWindow Window;
        public readonly List<string> Shown = new List<string>();
        public readonly string Root;

        private static void StartUiThread()
        {
            ManualResetEvent ready = new ManualResetEvent(false);
            Control control = null;
            Thread uiThread = new Thread(() =>
            {
                control = new Control();
                // Reading Handle creates the window handle on this thread. Control.Invoke needs a
                // created handle and runs delegates on the thread that owns it.
                IntPtr handle = control.Handle;
                // The caller waits on this, so marshal is never used before the handle exists.
                ready.Set();
                // Application.Run with no form runs the message loop without end, serving every
                // later Invoke and showing forms.
                Application.Run();
            });
            // A background thread lets the test process exit even though its loop never ends.
            uiThread.IsBackground = true;
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();
            ready.WaitOne();
            marshal = control;
        }

        public WizardHarness()
        {
            if (marshal == null)
                StartUiThread();
            // The root is unique per harness, for example "wizard-1a2b3c4d" from the first 8 hex
            // digits of a new GUID.
            Root = Path.Combine(Path.GetTempPath(), "wizard-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Root);
            // The window is built and shown on the UI thread, so its controls belong to that
            // thread.
            Window = Ui(() => { MainWindow w = new MainWindow(); w.Show(); return w; });
        }

        public static T Ui<T>(Func<T> f)
        {
            // Invoke blocks until the delegate returns on the UI thread, and its object result is
            // cast back to T.
            return (T)marshal.Invoke(f);
        }

        public static void Ui(Action a)
        {
            marshal.Invoke(a);
        }

        public T Get<T>(string name)
        {
            // Looks the field up by name among public and non-public instance fields. A name that
            // does not exist gives a null field, so GetValue throws.
            FieldInfo field = typeof(MainWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return (T)field.GetValue(Window);
        }

        public static string Win(string path)
        {
            // Turns forward slashes into backslashes, for example "/tmp/wizard-x/Mail" into
            // "\tmp\wizard-x\Mail", the form the tests compare paths in.
            return path.Replace('/', '\\');
        }

        public void Scan(string folder)
        {
            Ui(() => { Get<TextBox>("sourcePathTextBox").Text = folder; Get<Button>("scanButton").PerformClick(); });
            // Polls scanButton's Enabled on the UI thread for up to 30 seconds, and takes its
            // becoming enabled as the end of the scan.
            WaitFor(() => Ui(() => Get<Button>("scanButton").Enabled), 30);
        }

        public void Choose(int format, string destination = null)
        {
            Ui(() =>
            {
                // Setting SelectedIndex in code raises SelectedIndexChanged just as a user's
                // choice does, but only when the index actually changes.
                Get<ComboBox>("formatComboBox").SelectedIndex = format;
                if (destination != null)
                    Get<TextBox>("outputPathTextBox").Text = Win(destination);
            });
        }

        public void Check(string name, bool value = true)
        {
            Ui(() => Get<CheckBox>(name).Checked = value);
        }

        public void Type(string name, string text)
        {
            Ui(() => Get<TextBox>(name).Text = text);
        }

        /// <summary>
        /// Presses Convert and waits for the worker thread to end, closing the message boxes that
        /// the run shows.
        /// </summary>
        public void Convert(int seconds = 120)
        {
            // Clicks and reads workerThread in one UI call, right after the click handler has run.
            // A null value means no worker was started.
            Thread worker = Ui(() => { Get<Button>("convertButton").PerformClick(); return Get<Thread>("workerThread"); });
            Assert(worker != null, "Convert started no worker");
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // Join(50) polls every 50 ms. Between polls, open message boxes are recorded and
            // closed, and the deadline is checked.
            while (!worker.Join(50))
            {
                CloseMessageBoxes();
                Assert(DateTime.Now < end, "the conversion did not end");
            }
            // A last sweep catches a box shown just as the worker ended.
            CloseMessageBoxes();
        }

        public int CloseMessageBoxes()
        {
            int closed = 0;
            foreach (Form form in MessageBoxes())
            {
                // When the message box form has no private msgbox_text field, only its caption is
                // kept. Each entry reads "caption: text".
                FieldInfo textField = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                string text = form.Text + ": " + (textField == null ? "" : textField.GetValue(form));
                lock (Shown)
                    Shown.Add(text);
                try
                {
                    // Close runs on the form's own thread. A box that was disposed between listing
                    // and closing is skipped and not counted.
                    form.Invoke(new Action(form.Close));
                    closed++;
                }
                catch (ObjectDisposedException)
                {
                }
            }
            return closed;
        }

        public static List<Form> MessageBoxes()
        {
            // Message boxes are recognised as visible forms whose type is nested inside
            // MessageBox.
            return Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox) && f.Visible).ToList();
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked before any timeout, so one already true returns at once.
            // Otherwise it is polled every 50 ms until it holds or the deadline throws "timed
            // out".
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert(DateTime.Now < end, "timed out");
                Thread.Sleep(50);
            }
        }

        private static void Assert(bool condition, string message)
        {
            if (!condition)
                throw new Exception(message);
        }

        public void Dispose()
        {
            // Only the window is disposed. The shared UI thread keeps running for the next
            // harness.
            Ui(() => Window.Dispose());
            try
            {
                // A failed recursive delete, for example of a file still open, is ignored.
                Directory.Delete(Root, true);
            }
            catch
            {
            }
        }
    }
}
