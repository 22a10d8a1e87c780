using System;
using System.ComponentModel;
using System.Net;

namespace SelveFen
{
    /// <summary>
    /// One HTTP download through WebClient's asynchronous calls. WebClient raises its events on
    /// the synchronization context of the thread that started the download: the UI thread for
    /// the update list, a thread-pool thread for the files started from Get_Files. There they
    /// may run out of order, so progress reported after the end of the download is dropped.
    /// </summary>
    public class A3FileDownloader
    {
        public delegate void FileDownloadCompleteEventHandlerEventHandler(string Result);
        public delegate void FileDownloadErrorEventHandlerEventHandler(string ErrDescription);
        public delegate void FileDownloadStoppedEventHandlerEventHandler();
        public delegate void AmountDownloadedChangedEventHandlerEventHandler(long iNewProgress);
        public delegate void FileDownloadSizeObtainedEventHandlerEventHandler(long iFileSize);

        public event FileDownloadCompleteEventHandlerEventHandler FileDownloadCompleteEventHandler;
        public event FileDownloadErrorEventHandlerEventHandler FileDownloadErrorEventHandler;
        public event FileDownloadStoppedEventHandlerEventHandler FileDownloadStoppedEventHandler;
        public event AmountDownloadedChangedEventHandlerEventHandler AmountDownloadedChangedEventHandler;
        public event FileDownloadSizeObtainedEventHandlerEventHandler FileDownloadSizeObtainedEventHandler;

        private readonly WebClient Client = new WebClient();
        private bool SizeObtained;
        private bool Ended;
        private readonly object EndedLock = new object();

        /// <summary>
        /// Set by Stop_Download, so that a download that had already finished is still seen as
        /// cancelled.
        /// </summary>
        public bool RequestCancelled { get; private set; }

        public void DownloadStringWithProgress(string Url)
        {
            Client.DownloadStringCompleted += (sender, e) =>
            {
                if (DownloadEnded(e))
                {
                    FileDownloadCompleteEventHandler?.Invoke(e.Result);
                }
            };
            Client.DownloadStringAsync(new Uri(Url));
        }

        public void DownloadFileWithProgress(string Url, string LocalPath)
        {
            Client.DownloadProgressChanged += (sender, e) =>
            {
                lock (EndedLock)
                {
                    if (Ended)
                    {
                        return;
                    }

                    if (!SizeObtained)
                    {
                        SizeObtained = true;
                        FileDownloadSizeObtainedEventHandler?.Invoke(e.TotalBytesToReceive);
                    }

                    AmountDownloadedChangedEventHandler?.Invoke(e.BytesReceived);
                }
            };
            Client.DownloadFileCompleted += (sender, e) =>
            {
                lock (EndedLock)
                {
                    Ended = true;
                }

                if (DownloadEnded(e))
                {
                    FileDownloadCompleteEventHandler?.Invoke(LocalPath);
                }
            };
            Client.DownloadFileAsync(new Uri(Url), LocalPath);
        }

        /// <summary>
        /// Raises Stopped or Error for a download that did not succeed; true when it did.
        /// </summary>
        private bool DownloadEnded(AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                FileDownloadStoppedEventHandler?.Invoke();
                return false;
            }

            if (e.Error != null)
            {
                FileDownloadErrorEventHandler?.Invoke(e.Error.Message);
                return false;
            }

            return true;
        }

        public void Stop_Download()
        {
            RequestCancelled = true;
            Client.CancelAsync();
        }

        /// <summary>
        /// The size in B, KB, MB or GB, in steps of 1024: 0 gives "0 B", 1536 gives "1.5 KB".
        /// </summary>
        public static string FormatFileSize(long Bytes)
        {
            string[] Units = { "B", "KB", "MB", "GB" };
            double Size = Bytes;
            int Unit = 0;
            while (Size >= 1024 && Unit < Units.Length - 1)
            {
                Size /= 1024;
                Unit++;
            }

            return Size.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + " " + Units[Unit];
        }
    }
}
