using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace SelveFen.Tests
{
    /// <summary>
    /// Runs frmUpdater as the application framework makes it, with this program's folder as the
    /// install folder. Every launcher of a run shares one UI thread, since Mono's Windows Forms
    /// marshal to the thread that first used them.
    /// </summary>
    internal sealed class Launcher : IDisposable
    {
        public static readonly string InstallFolder = Application.StartupPath;
        public static readonly string Staging = Path.Combine(Path.GetTempPath(), "GarleNixUpdater");
        public static readonly string Releases = Path.Combine(InstallFolder, "releases");
        private static readonly SynchronizationContext UiThread = StartUiThread();
        public readonly frmUpdater Form;

        private static SynchronizationContext StartUiThread()
        {
            SynchronizationContext Context = null;
            var Started = new ManualResetEventSlim();
            var Thread = new Thread(() =>
            {
                Context = new WindowsFormsSynchronizationContext();
                SynchronizationContext.SetSynchronizationContext(Context);
                Started.Set();
                Application.Run();
            }) { IsBackground = true };
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            Started.Wait();
            return Context;
        }

        public Launcher()
        {
            frmUpdater Shown = null;
            UiThread.Send(State =>
            {
                Shown = My.MyProject.Forms.frmUpdater;
                Shown.Show();
            }, null);
            Form = Shown;
        }

        /// <summary>
        /// Deletes what earlier runs left in the install folder, as before a first start.
        /// </summary>
        public static void Reset()
        {
            foreach (string Folder in new[] { "Data", "Emblem" }.Select(Name => Path.Combine(InstallFolder, Name)).Append(Staging).Where(Directory.Exists))
            {
                Directory.Delete(Folder, true);
            }

            foreach (string Name in new[] { "setup.ini", "Notes.txt", "A3Client.log" })
            {
                File.Delete(Path.Combine(InstallFolder, Name));
            }
        }

        public T Get<T>(Func<frmUpdater, T> Read)
        {
            return (T)Form.Invoke(Read, Form);
        }

        public string Status => Get(Form => Form.lblStatus.Text);

        public void Click(Func<frmUpdater, Control> Control)
        {
            Form.Invoke(new Action(() => Launcher.Click(Control(Form))));
        }

        /// <summary>
        /// Raises Click as a mouse click does. Call it on the control's own thread.
        /// </summary>
        public static void Click(Control Control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Control, new object[] { EventArgs.Empty });
        }

        public void WaitFor(Func<frmUpdater, bool> Condition, string What)
        {
            Wait(() => Get(Condition), What + " (status: " + Status + ")");
        }

        public static void Wait(Func<bool> Condition, string What)
        {
            var Clock = Stopwatch.StartNew();
            while (!Condition())
            {
                if (Clock.Elapsed.TotalSeconds > 30)
                {
                    throw new TimeoutException("Timed out waiting for " + What);
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Waits for a message box, closes it and gives its text.
        /// </summary>
        public static string CloseMessageBox()
        {
            Form Box = null;
            Wait(() => (Box = Application.OpenForms.Cast<Form>().FirstOrDefault(Open => Open.GetType().Name == "MessageBoxForm")) != null, "a message box");
            string Text = (string)Box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Box);
            Box.Invoke(new Action(Box.Close));
            return Text;
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
        }

        /// <summary>
        /// The stand-in update server on the address that the tests' App.config gives.
        /// </summary>
        public static UpdateServer.Program StartServer()
        {
            var Server = new UpdateServer.Program(18431, Releases);
            Server.Start();
            return Server;
        }

        /// <summary>
        /// A server of the test's own on the same address: Answer writes each response, one at a
        /// time, as the launcher asks for one thing at a time.
        /// </summary>
        public static HttpListener StartFakeServer(Action<HttpListenerContext> Answer)
        {
            var Listener = new HttpListener();
            Listener.Prefixes.Add("http://127.0.0.1:18431/");
            Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Answer(Listener.GetContext());
                    }
                }
                catch (Exception)
                {
                    // The test has closed the listener.
                }
            }) { IsBackground = true }.Start();
            return Listener;
        }
    }
}
