/*
 * Runs the launcher end to end under xUnit. Each test starts either the bundled update server
 * through Launcher.StartServer or, through Launcher.StartFakeServer, a handler that returns a
 * hand-built update list and archive. It then opens a Launcher, clicks or waits on controls of its
 * frmUpdater, and checks the files in the install folder. Launcher.Reset runs before and after
 * every test, and Dispose stops whichever server was started. With one collection for the whole
 * assembly the tests run one at a time, since they share the install folder, the static settings
 * and the open forms.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

namespace SelveFen.Tests
{
    /// <summary>
    /// The launcher's jobs, run in this program's folder against the stand-in update server, or
    /// against a server of the test's own where the stand-in can't give the case.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// These status texts are compared with lblStatus by exact equality, so they must match the
        /// launcher's wording character for character.
        /// </summary>
        private const string Finished = "Client Update Has Finished Successsfully";
        private const string Cancelled = "Client Update has been Cancelled";
        private static readonly string Install = Launcher.InstallFolder;
        private UpdateServer.Program Server;
        private HttpListener FakeServer;

        /// <summary>
        /// xUnit builds a new instance for every test, so Reset runs before each test and Dispose
        /// after it.
        /// </summary>
        public LauncherTests()
        {
            Launcher.Reset();
        }

        public void Dispose()
        {
            // CheckForIllegalCrossThreadCalls is static, and one test turns it on. Turning it back
            // off here keeps it from carrying into later tests.
            Control.CheckForIllegalCrossThreadCalls = false;
            Server?.Stop();
            FakeServer?.Close();
            Launcher.Reset();
        }

        private static string PathOf(string RelativePath)
        {
            return Path.Combine(Install, RelativePath);
        }

        /// <summary>
        /// Reads a file from a revision folder of the releases, for example "2/Data/001.cef" for
        /// revision 2's copy.
        /// </summary>
        private static string Release(string RelativePath)
        {
            return File.ReadAllText(Path.Combine(Launcher.Releases, RelativePath));
        }

        /// <summary>
        /// Leaves vn.ini with only [Updater] Revision, the local revision the launcher sets against
        /// the server's.
        /// </summary>
        private static void WriteRevision(int Revision)
        {
            Directory.CreateDirectory(PathOf("Data"));
            File.WriteAllText(PathOf("Data/vn.ini"), "[Updater]\nRevision=" + Revision + "\n");
        }

        /// <summary>
        /// Idle state is read from the button pictures. Start and Full Check must show their normal
        /// image and Cancel its disabled one, compared by reference with the form's template
        /// pictures.
        /// </summary>
        private static bool Idle(frmUpdater Form)
        {
            return Form.Pict_Start.Image == Form.Pict_Start_Original.Image && Form.Pict_Cancel.Image == Form.Pict_Cancel_Disable.Image && Form.Pict_FullCheck.Image == Form.Pict_FullCheck_Original.Image;
        }

        /// <summary>
        /// Produces lowercase hex without dashes, the same form as the update list's checksums.
        /// </summary>
        private static string Md5(byte[] Bytes)
        {
            using (var Hasher = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(Hasher.ComputeHash(Bytes)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Answers the update list with one root file, Big.dat, whose archive checksum is
        /// ArchiveChecksum (null: the archive's own); SendFile writes the file's response.
        /// </summary>
        private void ServeOneFile(string Filename, string ArchiveChecksum, Action<HttpListenerResponse, byte[]> SendFile)
        {
            // The archive holds Big.dat with 100000 'x' characters, so a response cut after 100
            // bytes leaves the download unfinished. The entry is always named Big.dat, whatever
            // Filename is.
            byte[] Archive;
            using (var Stream = new MemoryStream())
            {
                using (var Zip = new ZipArchive(Stream, ZipArchiveMode.Create))
                using (var Entry = new StreamWriter(Zip.CreateEntry("Big.dat").Open()))
                {
                    Entry.Write(new string('x', 100000));
                }

                Archive = Stream.ToArray();
            }

            // The list has the update list's shape: a version object followed by an array of
            // entries. It is joined from strings, so Filename goes in unescaped, which the
            // "../Big.dat" case depends on.
            string List = "[{\"Version\": 1}, [{\"Filename\": \"" + Filename + "\", \"Checksum1\": \"0\", \"Checksum2\": \"" + (ArchiveChecksum ?? Md5(Archive)) + "\", \"Filetype\": \"0\"}]]";
            FakeServer = Launcher.StartFakeServer(Context =>
            {
                byte[] Body = Encoding.UTF8.GetBytes(List);
                // Paths are matched by their endings. Any other request, such as the news page,
                // gets an empty response with the default status 200.
                if (Context.Request.Url.AbsolutePath.EndsWith("/get-updates"))
                {
                    Context.Response.OutputStream.Write(Body, 0, Body.Length);
                }
                else if (Context.Request.Url.AbsolutePath.EndsWith("/" + Filename))
                {
                    SendFile(Context.Response, Archive);
                }

                Context.Response.Close();
            });
        }

        [Fact]
        public void FirstStartShowsVersionAndLaysOutTheInstallFolder()
        {
            // These files are left behind by an older updater, and the launcher is expected to
            // delete them when it starts.
            foreach (string Old in new[] { "unrar.dll", "UnRARNET.dll", "DSETUP.dll" })
            {
                File.WriteAllText(PathOf(Old), "old updater");
            }

            Server = Launcher.StartServer();
            using (var App = new Launcher())
            {
                Assert.Equal("Version: " + My.MyProject.Application.Info.Version, App.Get(Form => Form.lblVersion.Text));
                Assert.True(Directory.Exists(PathOf("Data")) && Directory.Exists(PathOf("Emblem")) && File.Exists(PathOf("Data/vn.ini")));
                Assert.Equal(My.Resources.Resources.setup, File.ReadAllText(PathOf("setup.ini")));
                Assert.DoesNotContain(new[] { "unrar.dll", "UnRARNET.dll", "DSETUP.dll" }, Old => File.Exists(PathOf(Old)));
                // Waiting for the update to end means Dispose does not stop the server while the
                // launcher still uses it.
                App.WaitFor(Form => Form.lblStatus.Text == Finished, "the update");
            }
        }

        [Fact]
        public void SetupIniIsRewrittenFromTheResourceOnlyWhenItsVersionIsNot1()
        {
            Server = Launcher.StartServer();
            foreach (string Setup in new[] { "[A3Settings]\nVersion=1\nWidth=1920\nHeight=1080\n", "[A3Settings]\nVersion=2\nWidth=1920\nHeight=1080\n" })
            {
                File.WriteAllText(PathOf("setup.ini"), Setup);
                using (var App = new Launcher())
                {
                    // A setup.ini with Version=1 is kept as written, 1920 x 1080 included. Any
                    // other version is replaced by the setup resource.
                    Assert.Equal(Setup.Contains("Version=1") ? Setup : My.Resources.Resources.setup, File.ReadAllText(PathOf("setup.ini")));
                    App.WaitFor(Form => Idle(Form), "the update check");
                }
            }
        }

        [Fact]
        public void NewsPageReplacesTheLoadingText()
        {
            Server = Launcher.StartServer();
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.Controls.OfType<WebBrowser>().Single().Visible && !Form.lblBrowserStatus.Visible, "the news page");
                App.WaitFor(Form => Form.lblStatus.Text == Finished, "the update");
            }
        }

        [Fact]
        public void ServerThatDoesNotAnswerLeavesTheNewsErrorAndCancelsTheUpdate()
        {
            // No server is started, so every request fails. CloseMessageBox dismisses the error
            // box and returns its text.
            using (var App = new Launcher())
            {
                Assert.Contains("Please check your internet connection", Launcher.CloseMessageBox());
                App.WaitFor(Form => Form.lblStatus.Text == Cancelled && Idle(Form), "the cancelled state");
                Assert.True(App.Get(Form => Form.lblBrowserStatus.Visible && Form.lblBrowserStatus.Text == "Unable to load News and Events.."));
            }
        }

        [Fact]
        public void UpdateFetchesChangedAndMissingFilesKeepsRightOnesAndRecordsTheRevision()
        {
            // The local 000.cef matches revision 1's copy but has an old timestamp. Notes.txt
            // differs from the release.
            Directory.CreateDirectory(PathOf("Data"));
            File.WriteAllText(PathOf("Data/000.cef"), Release("1/Data/000.cef"));
            File.SetLastWriteTimeUtc(PathOf("Data/000.cef"), new DateTime(2001, 1, 1));
            File.WriteAllText(PathOf("Notes.txt"), "changed by the user");
            Server = Launcher.StartServer();
            // As under a debugger: a control touched off its own thread throws.
            Control.CheckForIllegalCrossThreadCalls = true;
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.lblStatus.Text == Finished && Idle(Form), "the update");
                Assert.Equal("", App.Get(Form => Form.lblStatusSize.Text));
                // The total bar ends full at 3, so the kept file counts as handled too.
                Assert.Equal(3, App.Get(Form => Form.Progress_Total.Value));
                Assert.Equal(3, App.Get(Form => Form.Progress_Total.Maximum));
            }

            // The unchanged timestamp shows 000.cef was not rewritten. Notes.txt, which differed
            // from the release, was put back.
            Assert.Equal(new DateTime(2001, 1, 1), File.GetLastWriteTimeUtc(PathOf("Data/000.cef")));
            Assert.Equal(Release("2/Data/001.cef"), File.ReadAllText(PathOf("Data/001.cef")));
            Assert.Equal(Release("1/Notes.txt"), File.ReadAllText(PathOf("Notes.txt")));
            // The recorded revision is 2, the highest one served.
            Assert.Equal("2", new IniFile(PathOf("Data/vn.ini")).GetString("Updater", "Revision", ""));
        }

        [Fact]
        public void UpdateCheckComparesTheLocalRevisionWithTheServers()
        {
            Server = Launcher.StartServer();
            // A local revision equal to the server's counts as up to date. A revision above it, 5
            // here, is a version error.
            foreach (var Case in new[] { Tuple.Create(2, "Client Upto Date!"), Tuple.Create(5, "Version Error. Run Full Check.") })
            {
                WriteRevision(Case.Item1);
                using (var App = new Launcher())
                {
                    App.WaitFor(Form => Form.lblStatus.Text == Case.Item2 && Idle(Form), Case.Item2);
                }

                // Neither case downloads anything.
                Assert.False(File.Exists(PathOf("Data/000.cef")));
            }
        }

        [Fact]
        public void FullCheckFetchesEveryFileAgainAndRemovesStaleDataFiles()
        {
            Server = Launcher.StartServer();
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.lblStatus.Text == Finished && Idle(Form), "the update");
                // stale.cef is not in any release, and 001.cef is given wrong contents.
                File.WriteAllText(PathOf("Data/stale.cef"), "no longer listed");
                File.WriteAllText(PathOf("Data/001.cef"), "damaged");
                App.Click(Form => Form.Pict_FullCheck);
                // 001.cef is already gone right after the click, which shows the full check
                // deletes data files before it downloads.
                Assert.False(File.Exists(PathOf("Data/001.cef")));
                App.WaitFor(Form => Form.lblStatus.Text == Finished && Idle(Form), "the full check");
            }

            Assert.False(File.Exists(PathOf("Data/stale.cef")));
            Assert.Equal(Release("1/Data/000.cef"), File.ReadAllText(PathOf("Data/000.cef")));
            Assert.Equal(Release("2/Data/001.cef"), File.ReadAllText(PathOf("Data/001.cef")));
            Assert.Equal("2", new IniFile(PathOf("Data/vn.ini")).GetString("Updater", "Revision", ""));
        }

        [Fact]
        public void CancelDuringADownloadReturnsToIdle()
        {
            // This local Release hides the Release method for the rest of this test.
            var Release = new ManualResetEventSlim();
            ServeOneFile("Big.dat", null, (Response, Archive) =>
            {
                // The response announces the archive's full length but sends only 100 bytes, then
                // holds for up to 30 s. The download is therefore still running when Cancel is
                // clicked.
                Response.ContentLength64 = Archive.Length;
                Response.OutputStream.Write(Archive, 0, 100);
                Response.OutputStream.Flush();
                Release.Wait(30000);
            });
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.lblStatusDownload.Text == "Downloading File - Big.dat", "the download");
                App.Click(Form => Form.Pict_Cancel);
                App.WaitFor(Form => Form.lblStatus.Text == Cancelled && Idle(Form), "the cancelled state");
            }

            // Setting the event lets the held handler return, so its response can close.
            Release.Set();
            Assert.False(File.Exists(PathOf("Big.dat")));
            // An empty Revision shows the cancelled update recorded no revision.
            Assert.Equal("", new IniFile(PathOf("Data/vn.ini")).GetString("Updater", "Revision", ""));
        }

        [Fact]
        public void ArchiveWithTheWrongChecksumIsNotUnpacked()
        {
            // The fixed checksum is not the archive's MD5, so the check after download must fail.
            ServeOneFile("Big.dat", "0123456789abcdef0123456789abcdef", (Response, Archive) => Response.OutputStream.Write(Archive, 0, Archive.Length));
            using (var App = new Launcher())
            {
                Assert.Contains("Big.dat Checksum Checking has Failed", Launcher.CloseMessageBox());
                App.WaitFor(Form => Form.lblStatus.Text == Cancelled && Idle(Form), "the cancelled state");
            }

            Assert.False(File.Exists(PathOf("Big.dat")));
        }

        [Fact]
        public void UpdateListNamingAPathOutsideTheInstallFolderIsRejected()
        {
            bool Fetched = false;
            // Fetched is set only if the archive is requested. Staying false shows the list was
            // rejected before any download.
            ServeOneFile("../Big.dat", null, (Response, Archive) => Fetched = true);
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.lblStatus.Text == "Failed to check for Updates!" && Idle(Form), "the rejected list");
            }

            Assert.False(Fetched);
        }

        [Fact]
        public void SettingsSavesTheChosenResolutionToSetupIni()
        {
            Server = Launcher.StartServer();
            using (var App = new Launcher())
            {
                App.Click(Form => Form.Pict_Settings);
                var Settings = App.Get(Form => Application.OpenForms.OfType<frmSettings>().Single());
                var Screen = App.Get(Form => System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size);
                var Items = App.Get(Form => Settings.cmbResolution.Items.Cast<string>().ToList());
                // Through the form, 1024 x 768 is selected on opening.
                Assert.Equal("1024 x 768", App.Get(Form => Settings.cmbResolution.SelectedItem));
                Assert.Contains(Screen.Width + " x " + Screen.Height, Items);
                // int.Parse accepts the spaces left around each half of "W x H". No listed size
                // may exceed the primary screen in either dimension.
                Assert.All(Items, Item => Assert.True(int.Parse(Item.Split('x')[0]) <= Screen.Width && int.Parse(Item.Split('x')[1]) <= Screen.Height, Item));
                App.Get(Form => Settings.cmbResolution.SelectedItem = "800 x 600");
                // Save writes the file and closes the form, so it must be disposed right
                // afterwards.
                App.Get(Form => { Launcher.Click(Settings.btnSave); return 0; });
                Assert.True(App.Get(Form => Settings.IsDisposed));
                App.WaitFor(Form => Idle(Form), "the update");
            }

            var Setup = new IniFile(PathOf("setup.ini"));
            // Width, height and Version are joined into one string, so a failure shows all three.
            // Version stays 1 after the save.
            Assert.Equal("800 x 600 1", Setup.GetString("A3Settings", "Width", "") + " x " + Setup.GetString("A3Settings", "Height", "") + " " + Setup.GetString("A3Settings", "Version", ""));
        }

        /// <summary>
        /// A link without the launcher's version is handed to the system's default browser when it
        /// is http or https. Mono 6.8 can't open a URL through Process.Start: it reports "Cannot
        /// find the specified file", so here that error is the sign that the link was handed on.
        /// </summary>
        [Fact]
        public void OnlyOutsideWebLinksAreHandedToTheDefaultBrowser()
        {
            Server = Launcher.StartServer();
            using (var App = new Launcher())
            {
                App.WaitFor(Form => Form.lblStatus.Text == Finished, "the update");
                // Follow returns the exception thrown while navigating to Url through App.Get, or
                // null when there was none.
                Func<string, Exception> Follow = Url => Record.Exception(() => App.Get(Form => { Form.Controls.OfType<WebBrowser>().Single().Navigate(Url); return 0; }));
                var Outside = Follow("http://localhost:9/outside.html");
                Assert.Contains("Process.Start", Outside?.ToString());
                Assert.Contains("WebBrowser_Navigating", Outside.ToString());
                // A link that carries the launcher's version stays inside the embedded browser.
                Assert.Null(Follow("http://127.0.0.1:18431/updater/news.html?version=" + My.MyProject.Application.Info.Version));
                // ftp is neither http nor https, so it is not handed on either.
                Assert.Null(Follow("ftp://localhost:9/outside.html"));
            }
        }

        /// <summary>
        /// Close, Start and a referrer=updater link end the launcher's process, so each runs in a
        /// process of its own: this program with --drive, in a copy of the install folder.
        /// </summary>
        private static string Drive(string Action, bool WithClient, out string Folder)
        {
            // Every action gets its own folder in the temp path. It holds copies of the install
            // folder's top-level files, and A3Client.exe is left out unless WithClient is set.
            Folder = Path.Combine(Path.GetTempPath(), "install-" + Action);
            Directory.CreateDirectory(Path.Combine(Folder, "tmp"));
            foreach (string File in Directory.GetFiles(Install).Where(File => WithClient || Path.GetFileName(File) != "A3Client.exe"))
            {
                System.IO.File.Copy(File, Path.Combine(Folder, Path.GetFileName(File)), true);
            }

            var Start = new ProcessStartInfo("mono", "SelveFen.Tests.exe --drive " + Action) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true };
            // TMPDIR points at the copy's own tmp folder, so the check below sees only this
            // launcher's temporary files.
            Start.EnvironmentVariables["TMPDIR"] = Path.Combine(Folder, "tmp");
            using (var Child = Process.Start(Start))
            {
                // Standard output is read to the end before waiting. Otherwise a child that fills
                // the pipe would block and never exit.
                string Output = Child.StandardOutput.ReadToEnd();
                Assert.True(Child.WaitForExit(30000), "the launcher did not exit");
                // The GarleNixUpdater folder must be gone from tmp once the launcher exits.
                Assert.False(Directory.Exists(Path.Combine(Folder, "tmp", "GarleNixUpdater")));
                return Output;
            }
        }

        [Fact]
        public void CloseRemovesTheStagingFolderAndExits()
        {
            Server = Launcher.StartServer();
            Drive("close", false, out string Folder);
            // Data exists after close, so the folder was laid out before the launcher exited.
            Assert.True(Directory.Exists(Path.Combine(Folder, "Data")));
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void ReferrerLinkCancelsAndExits()
        {
            Server = Launcher.StartServer();
            Drive("referrer", false, out string Folder);
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void StartRunsTheGameClientWithItsArgumentsThenExits()
        {
            Server = Launcher.StartServer();
            Drive("start", true, out string Folder);
            string Client = Path.Combine(Folder, "A3Client.exe");
            // The expected log line is the fixed first argument followed by MD5CalcFile32 of the
            // copied client.
            Assert.Equal("2679598605 " + new MD5().MD5CalcFile32(Client) + Environment.NewLine, File.ReadAllText(Path.Combine(Folder, "A3Client.log")));
            Directory.Delete(Folder, true);
            // Without A3Client.exe the launcher reports the error on standard output, and no
            // client run leaves a log.
            Assert.Contains("Unable to Find A3Client.exe", Drive("start", false, out Folder));
            Assert.False(File.Exists(Path.Combine(Folder, "A3Client.log")));
            Directory.Delete(Folder, true);
        }
    }
}
