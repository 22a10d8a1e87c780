// Stand-in for the game client, which can't be had: it appends the arguments it was started with
// to A3Client.log beside itself and exits.
using System;
using System.IO;

namespace A3Client
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // The launcher names this program with backslashes, which Mono keeps in its location.
            string Folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', '/'));
            File.AppendAllText(Path.Combine(Folder, "A3Client.log"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
