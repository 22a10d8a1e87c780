using System;
using System.IO;
using System.IO.Compression;

namespace SelveFen
{
    public static class ZipExtract
    {
        /// <summary>
        /// Unpacks every entry of the archive under OutputFolder, making folders and replacing
        /// files that exist. On failure the exception's message goes into ErrorMessage and the
        /// result is false.
        /// </summary>
        public static bool Extract(string ZipFile, string OutputFolder, ref string ErrorMessage, bool DeleteZipFile)
        {
            try
            {
                using (var Archive = System.IO.Compression.ZipFile.OpenRead(ZipFile))
                {
                    foreach (var Entry in Archive.Entries)
                    {
                        string Destination = Path.Combine(OutputFolder, Entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(Destination));
                        if (Entry.Name.Length > 0)
                        {
                            Entry.ExtractToFile(Destination, true);
                        }
                    }
                }

                if (DeleteZipFile)
                {
                    File.Delete(ZipFile);
                }

                return true;
            }
            catch (Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }
        }
    }
}
