/*
 * Sets up one shared environment for the program tests: a fresh temp folder that AppConst's data,
 * config, log and failed-payment paths point into, and four local servers started on fixed ports
 * whose URLs go to AppConst and to environment variables. xUnit creates ProgramFixture once for
 * the "program" collection and disposes it after the collection's tests, so those test classes
 * share the folder, the servers and AppConst's static state. Ui reaches forms' private fields and
 * handlers by reflection, and pumps the Windows Forms message loop so tests can wait on conditions
 * and answer message boxes that the code under test opens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Quasarix;
using QuasaRix.StandIns;
using Xunit;

namespace ProgramTests
{
    /// <summary>
    /// The program's files in a folder of their own, and the myWebLog and SMTP stand-ins running.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public readonly MyWebLogServer MyWebLog;
        public readonly SmtpServer Smtp = new SmtpServer();
        public readonly NetworkTerminal Terminal = new NetworkTerminal();
        public readonly ReceiptService Receipts = new ReceiptService();
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) makes the folder name unique for each
        /// fixture, so separate runs don't see each other's files.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "quasarix-tests-" + Guid.NewGuid().ToString("N"));

        public ProgramFixture()
        {
            Directory.CreateDirectory(Folder);
            AppConst.AppdataPath = Folder + "/";
            AppConst.ConfigFilePath = Folder + "/config.xml";
            AppConst.logfile = Folder + "/log.txt";
            AppConst.failedPayments = Folder + "/failed.xml";
            // members.txt is looked up next to the test assembly, so it has to be in the build
            // output.
            MyWebLog = new MyWebLogServer(Path.Combine(Path.GetDirectoryName(typeof(ProgramFixture).Assembly.Location), "members.txt"));
            MyWebLog.Start(18088);
            // Tests in this process reach the server through this AppConst value, and
            // ProgramRunner passes this same value on to the program process it starts.
            AppConst.myWebLogServiceUrl = MyWebLog.Url;
            Smtp.Start(25);
            Terminal.Start(18089);
            Receipts.Start(18090);
            // These reach code that reads the environment of this process rather than AppConst;
            // ProgramRunner sets the first of them itself for its child process.
            Environment.SetEnvironmentVariable("QUASARIX_MYWEBLOG_URL", MyWebLog.Url);
            Environment.SetEnvironmentVariable("QUASARIX_API_URL", Receipts.Url);
        }

        /// <summary>
        /// Only the four servers are stopped; Folder and its files stay on disk.
        /// </summary>
        public void Dispose()
        {
            MyWebLog.Stop();
            Smtp.Stop();
            Terminal.Stop();
            Receipts.Stop();
        }
    }

    /// <summary>
    /// Test classes marked [Collection("program")] share one ProgramFixture and run one after
    /// another rather than in parallel, which the shared static AppConst state needs.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    internal static class Ui
    {
        /// <summary>
        /// Reads an instance field by name, public or not; a name the runtime type lacks gives a
        /// NullReferenceException, and a value of another type gives an InvalidCastException.
        /// </summary>
        internal static T Field<T>(object form, string name)
        {
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Invokes an instance method by name, public or not; an exception thrown by the method
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        internal static void Call(object form, string method, params object[] args)
        {
            form.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(form, args);
        }

        /// <summary>
        /// Runs the UI's messages until the condition holds.
        /// </summary>
        internal static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            // Polls every 10 ms and pumps messages between checks, so form handlers and WinForms
            // timers can run on this thread; the condition is checked once more at the end, so the
            // result reflects its state at the deadline.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        /// <summary>
        /// Runs the action, answering each message box it shows (with OK unless told otherwise); gives
        /// the boxes' texts.
        /// </summary>
        internal static List<string> AnsweringMessageBoxes(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> texts = new List<string>();
            bool done = false;
            // A WinForms timer ticks on this UI thread, so it fires only while action runs a
            // message loop, as a modal message box does.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Boxes are matched by type name; the list is copied because closing a box changes
                // Application.OpenForms while it is being enumerated.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // Each entry joins the texts of the box's child controls, then adds the
                    // message field read by GetMessage.
                    texts.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)) + " " + GetMessage(box));
                    // Setting DialogResult before Close makes the modal call that showed the box
                    // return answer.
                    box.DialogResult = answer;
                    box.Close();
                    Application.DoEvents();
                }
            };
            timer.Start();
            try
            {
                action();
                done = true;
            }
            finally
            {
                // After a normal return done is already true, so this returns at once; if action
                // threw, it pumps for up to 200 ms so that boxes still open can be closed before
                // the exception goes on.
                Until(() => done, 200);
                timer.Stop();
            }
            return texts;
        }

        private static string GetMessage(Form box)
        {
            // A box type without a msgbox_text field adds an empty string, so its entry holds only
            // the controls' texts.
            FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return field == null ? "" : (string)field.GetValue(box);
        }
    }
}
