namespace SelveFen
{
    public enum FileType
    {
        ROOTFILE = 0,
        DATAFILE = 1
    }

    /// <summary>
    /// One entry of the update list. Checksum is the MD5 of the installed file and
    /// DownloadChecksum the MD5 of the archive that is downloaded for it.
    /// </summary>
    public class UpdateFile
    {
        public string Filename;
        public string Checksum;
        public string DownloadChecksum;
        public FileType FileType;

        public UpdateFile(string Filename, string Checksum, string DownloadChecksum, FileType FileType)
        {
            this.Filename = Filename;
            this.Checksum = Checksum;
            this.DownloadChecksum = DownloadChecksum;
            this.FileType = FileType;
        }

        /// <summary>
        /// The path relative to the install folder: data files live in Data.
        /// </summary>
        public string GetFilenameWithPath()
        {
            if (FileType == FileType.DATAFILE)
            {
                return @"Data\" + Filename;
            }

            return Filename;
        }
    }
}
