/*
 * Checks the helpers that the jobs rely on: profile (ini) reading and writing, download size text,
 * MD5 checksums, and zip unpacking. Every test works in one temporary folder. The constructor
 * creates that folder and Dispose deletes it with everything inside. xUnit builds a new class
 * instance for each test, so each test starts with an empty folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace SelveFen.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: the profile files, the sizes shown while downloading,
    /// the checksums and the unpacking of archives.
    /// </summary>
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// A fixed name under the system temp path, shared by every test in this class.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "rules");

        public RuleTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        [Fact]
        public void IniFileReadsNamesWithoutRegardToCaseAndFallsBackToTheDefault()
        {
            // A file that does not exist yet must still give the default value rather than fail.
            var Missing = new IniFile(Path.Combine(Folder, "missing.ini"));
            Assert.Equal("0", Missing.GetString("Updater", "Revision", "0"));
            string Path1 = Path.Combine(Folder, "vn.ini");
            // Spaces around section names, key names and values are trimmed, so " revision = 12 "
            // under "[ updater ]" answers for Updater/Revision. Comment lines and keys in other
            // sections are ignored.
            File.WriteAllText(Path1, "; comment\r\n[Other]\r\nRevision=7\r\n[ updater ]\r\n revision = 12 \r\nName=abc\r\n");
            var Ini = new IniFile(Path1);
            Assert.Equal("12", Ini.GetString("Updater", "REVISION", "0"));
            Assert.Equal(12, Ini.GetInteger("UPDATER", "Revision", 0));
            // "abc" is not an integer, so GetInteger returns the default of 5.
            Assert.Equal(5, Ini.GetInteger("Updater", "Name", 5));
            Assert.Equal("x", Ini.GetString("Updater", "Missing", "x"));
            Assert.Equal("x", Ini.GetString("Missing", "Revision", "x"));
        }

        [Fact]
        public void IniFileWritesCreateWhatIsMissingAndKeepEveryOtherLine()
        {
            string Path1 = Path.Combine(Folder, "setup.ini");
            var Ini = new IniFile(Path1);
            Ini.WriteString("A3Settings", "Width", "800");
            // Writing to a missing file creates it with the section and key. Line endings are
            // normalised so the test passes whether the writer uses CRLF or LF.
            Assert.Equal("[A3Settings]\nWidth=800\n", File.ReadAllText(Path1).Replace("\r\n", "\n"));
            File.WriteAllText(Path1, "[A3Settings]\nVersion=1\nwidth=1024\n\n; comment\n[Other]\nKey=1\n");
            // The section and key are matched without regard to case. The line "width=1024" is
            // replaced where it stands and takes the casing of the written key, "Width=1280".
            Ini.WriteString("a3settings", "Width", "1280");
            Ini.WriteString("A3Settings", "Height", "720");
            Ini.WriteString("Updater", "Revision", "2");
            // A new key goes after the last key of its section, ahead of the blank line. A missing
            // section is added at the end of the file. The blank line and the comment line stay as
            // they were.
            Assert.Equal("[A3Settings]\nVersion=1\nWidth=1280\nHeight=720\n\n; comment\n[Other]\nKey=1\n[Updater]\nRevision=2\n", File.ReadAllText(Path1).Replace("\r\n", "\n"));
        }

        [Fact]
        public void FileSizesAreShownInStepsOf1024()
        {
            Assert.Equal("0 B", A3FileDownloader.FormatFileSize(0));
            // 1023 is below 1024, so it stays in bytes.
            Assert.Equal("1023 B", A3FileDownloader.FormatFileSize(1023));
            // 1536 / 1024 = 1.5, which is shown with one decimal.
            Assert.Equal("1.5 KB", A3FileDownloader.FormatFileSize(1536));
            Assert.Equal("5 MB", A3FileDownloader.FormatFileSize(5L << 20));
            Assert.Equal("3 GB", A3FileDownloader.FormatFileSize(3L << 30));
            // 2 << 40 is 2048 GB, so GB is the largest unit used.
            Assert.Equal("2048 GB", A3FileDownloader.FormatFileSize(2L << 40));
        }

        [Fact]
        public void ChecksumsAreTheFilesMd5()
        {
            string Path1 = Path.Combine(Folder, "abc");
            File.WriteAllText(Path1, "abc");
            // This is the standard MD5 digest of "abc". The 32-bit value equals the first four
            // digest bytes read lowest byte first (90 01 50 98).
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", new MD5().MD5CalcFile(Path1));
            Assert.Equal(0x98500190u, new MD5().MD5CalcFile32(Path1));
        }

        [Fact]
        public void ExtractUnpacksEveryEntryReplacingFilesAndReportsAFailure()
        {
            string Zip = Path.Combine(Folder, "update.zip");
            using (var Archive = ZipFile.Open(Zip, ZipArchiveMode.Create))
            {
                foreach (string Name in new[] { "001.cef", "sub/dir/inner.txt" })
                {
                    using (var Entry = new StreamWriter(Archive.CreateEntry(Name).Open()))
                    {
                        Entry.Write("new " + Name);
                    }
                }
            }

            string Output = Path.Combine(Folder, "Data");
            Directory.CreateDirectory(Output);
            // A stale file that the archive must overwrite.
            File.WriteAllText(Path.Combine(Output, "001.cef"), "old");
            string Message = null;
            // Message is passed by ref and is expected to be filled only on failure. The last
            // argument decides whether the archive is deleted after it is unpacked.
            Assert.True(ZipExtract.Extract(Zip, Output, ref Message, false));
            Assert.Equal("new 001.cef", File.ReadAllText(Path.Combine(Output, "001.cef")));
            // The folders for the nested entry are created as needed.
            Assert.Equal("new sub/dir/inner.txt", File.ReadAllText(Path.Combine(Output, "sub", "dir", "inner.txt")));
            Assert.True(File.Exists(Zip));
            Assert.True(ZipExtract.Extract(Zip, Output, ref Message, true));
            Assert.False(File.Exists(Zip));
            File.WriteAllText(Zip, "not an archive", Encoding.ASCII);
            // A file that is not a zip makes Extract return false instead of throwing.
            Assert.False(ZipExtract.Extract(Zip, Output, ref Message, false));
            Assert.False(string.IsNullOrEmpty(Message));
        }
    }
}
