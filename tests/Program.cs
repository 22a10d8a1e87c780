using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SelveFen.Tests
{
    public static class Program
    {
        /// <summary>
        /// Runs the tests; with "--drive ACTION" it starts the launcher as its Main does, in this
        /// process, and does what a user would (see Drive).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--drive")
            {
                var UiThread = new Thread(() => My.MyApplication.Main(new string[0]));
                UiThread.SetApartmentState(ApartmentState.STA);
                UiThread.Start();
                Drive(args[1]);
                UiThread.Join();
                return 0;
            }

            return Xunit.Runner.InProc.SystemConsole.ConsoleRunner.Run(args).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Once the launcher's update check has ended and enabled Start: close clicks Close,
        /// start clicks Start and prints and closes a message box if one shows, referrer follows
        /// a link that carries referrer=updater.
        /// </summary>
        private static void Drive(string Action)
        {
            frmUpdater Form = null;
            Launcher.Wait(() => (Form = Application.OpenForms.OfType<frmUpdater>().FirstOrDefault()) != null && (bool)Form.Invoke(new Func<bool>(() => Form.Pict_Start.Image == Form.Pict_Start_Original.Image)), "the update check");
            switch (Action)
            {
                case "close":
                    Form.Invoke(new Action(() => Launcher.Click(Form.Pict_Close)));
                    break;
                case "start":
                    Form.BeginInvoke(new Action(() => Launcher.Click(Form.Pict_Start)));
                    Console.WriteLine(Launcher.CloseMessageBox());
                    break;
                case "referrer":
                    Form.Invoke(new Action(() =>
                    {
                        var Browser = Form.Controls.OfType<WebBrowser>().Single();
                        Browser.Navigate(Browser.Url + "&referrer=updater");
                    }));
                    break;
            }
        }
    }
}
