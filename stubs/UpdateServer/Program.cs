// Stand-in for the game's update server, which can't be had. It serves the launcher's news page,
// update list and archives from a folder of releases, <folder>/<revision>/<relative path>, where
// files under Data/ are data files. Usage: UpdateServer <port> <releases folder>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdateServer
{
    public class Program
    {
        private readonly HttpListener Listener = new HttpListener();
        private readonly string ReleasesFolder;
        private readonly Dictionary<string, byte[]> Archives = new Dictionary<string, byte[]>();

        public Program(int Port, string ReleasesFolder)
        {
            this.ReleasesFolder = ReleasesFolder;
            Listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
        }

        public static void Main(string[] args)
        {
            var Server = new Program(int.Parse(args[0]), args[1]);
            Server.Start();
            Console.WriteLine("Update server on http://127.0.0.1:" + args[0] + " serving " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            Listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        var Context = Listener.GetContext();
                        ThreadPool.QueueUserWorkItem(state =>
                        {
                            try
                            {
                                Answer(Context);
                            }
                            catch (Exception Closed) when (Closed is HttpListenerException || Closed is ObjectDisposedException)
                            {
                                // Stop, or the client, closed the connection while it was answered.
                            }
                        });
                    }
                    catch (Exception Closed) when (Closed is HttpListenerException || Closed is ObjectDisposedException)
                    {
                        return;
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        private void Answer(HttpListenerContext Context)
        {
            string Path = Uri.UnescapeDataString(Context.Request.Url.AbsolutePath);
            byte[] Body = null;
            string ContentType = "application/zip";
            if (Path == "/updater/index.html")
            {
                Body = Encoding.UTF8.GetBytes("<html><body><h1>News and Events</h1><p>The servers are up.</p></body></html>");
                ContentType = "text/html";
            }
            else if (Path == "/client/updater/get-updates")
            {
                Body = Encoding.UTF8.GetBytes(UpdateList(int.Parse(Context.Request.QueryString["ver"] ?? "0")));
                ContentType = "application/json";
            }
            else if (Path.StartsWith("/client/updater/"))
            {
                Body = Archive(Newest(0), Path.Substring("/client/updater/".Length));
            }

            Console.WriteLine(Context.Request.HttpMethod + " " + Context.Request.Url.PathAndQuery + " " + (Body == null ? 404 : 200));
            Context.Response.StatusCode = Body == null ? 404 : 200;
            if (Body != null)
            {
                Context.Response.ContentType = ContentType;
                Context.Response.ContentLength64 = Body.Length;
                Context.Response.OutputStream.Write(Body, 0, Body.Length);
            }

            Context.Response.Close();
        }

        private IEnumerable<int> Revisions()
        {
            return Directory.GetDirectories(ReleasesFolder).Select(Folder => int.TryParse(System.IO.Path.GetFileName(Folder), out int Revision) ? Revision : -1).Where(Revision => Revision >= 0).OrderBy(Revision => Revision);
        }

        /// <summary>
        /// Each relative path (with '/') of the revisions above Version, mapped to its newest copy.
        /// </summary>
        private SortedDictionary<string, string> Newest(int Version)
        {
            var Files = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (int Revision in Revisions().Where(Revision => Revision > Version))
            {
                string RevisionFolder = System.IO.Path.Combine(ReleasesFolder, Revision.ToString());
                foreach (string File in Directory.GetFiles(RevisionFolder, "*", SearchOption.AllDirectories))
                {
                    Files[File.Substring(RevisionFolder.Length + 1).Replace('\\', '/')] = File;
                }
            }

            return Files;
        }

        private string UpdateList(int Version)
        {
            var Entries = new JArray();
            var Files = Newest(Version);
            foreach (var File in Files)
            {
                bool DataFile = File.Key.StartsWith("Data/", StringComparison.OrdinalIgnoreCase);
                Entries.Add(new JObject
                {
                    ["Filename"] = DataFile ? File.Key.Substring("Data/".Length) : File.Key.Replace('/', '\\'),
                    ["Checksum1"] = MD5(System.IO.File.ReadAllBytes(File.Value)),
                    ["Checksum2"] = MD5(Archive(Files, File.Key)),
                    ["Filetype"] = DataFile ? "1" : "0"
                });
            }

            return new JArray(new JObject { ["Version"] = Revisions().DefaultIfEmpty(0).Max() }, Entries).ToString();
        }

        /// <summary>
        /// The zip archive of a file's newest copy, holding it under its bare name; null when no
        /// revision has the file. Each archive is built once, so its checksum stays the same.
        /// </summary>
        private byte[] Archive(SortedDictionary<string, string> Files, string RelativePath)
        {
            if (!Files.TryGetValue(RelativePath, out string File))
            {
                return null;
            }

            lock (Archives)
            {
                if (!Archives.TryGetValue(File, out byte[] Bytes))
                {
                    using (var Stream = new MemoryStream())
                    {
                        using (var Zip = new ZipArchive(Stream, ZipArchiveMode.Create))
                        {
                            Zip.CreateEntryFromFile(File, System.IO.Path.GetFileName(File));
                        }

                        Bytes = Stream.ToArray();
                    }

                    Archives[File] = Bytes;
                }

                return Bytes;
            }
        }

        private static string MD5(byte[] Bytes)
        {
            using (var Hasher = System.Security.Cryptography.MD5.Create())
            {
                return BitConverter.ToString(Hasher.ComputeHash(Bytes)).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}
