using System;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace AppUpdateLib
{
    /// <summary>
    /// This Class handles searching for and downloading updates in your Application if a new Version is online.
    /// </summary>
    public class Updater
    {
        private String latestVersion;
        public String LatestVersion
        {
            get { return latestVersion; }
            set { latestVersion = value; }
        }

        private String appVersion;
        public String CurrentVersion
        {
            get { return appVersion; }
            set { appVersion = value; }
        }

        private String fileToUpdate;
        public String UpdateFile
        {
            get { return fileToUpdate; }
            set { fileToUpdate = value; }
        }

        private Uri updateURL;
        public Uri UpdateURL
        {
            get { return updateURL; }
            set { updateURL = value; }
        }

        private int downloadProgress;

        public int DownloadProgressPercentage
        {
            get { return downloadProgress; }
            private set { downloadProgress = value; }
        }

        private bool updateDownloaded;

        public bool DownloadCompleted
        {
            get { return updateDownloaded; }
            private set { updateDownloaded = value; }
        }

        private Exception downloadError;
        /// <summary>
        /// The error that stopped the last download, or null.
        /// </summary>
        public Exception DownloadError
        {
            get { return downloadError; }
            private set { downloadError = value; }
        }

        //Where DownloadUpdate moved the old Version, to restore it if the Download fails.
        private String oldVersion;

        private String pingHost = "google.co.uk";
        /// <summary>
        /// The host that hasInternetConnection() pings.
        /// </summary>
        public String PingHost
        {
            get { return pingHost; }
            set { pingHost = value; }
        }
        //The Web Client we use to download Updates.
        private WebClient wc = new WebClient();

        /// <summary>
        /// Create a new instance of the Updater Class with all required Attributes
        /// </summary>
        /// <param name="latestVersionTxt">The URI of the Text File that holds the Version number for the newest Version of the Application</param>
        /// <param name="appVersion">The Version Number of the running Application</param>
        /// <param name="fileToUpdate">The file that is being Updated in the current Location, a AppName.exe for example</param>
        /// <param name="update">The URI of the newest version of the application</param>
        public Updater(Uri latestVersionTxt, String appVersion, String fileToUpdate, Uri update)
        {
            // Fetches the version text synchronously, once, so constructing the Updater blocks on
            // the network and throws if the request fails; LatestVersion does not refresh
            // afterwards.
            this.LatestVersion = wc.DownloadString(latestVersionTxt);
            this.CurrentVersion = appVersion;
            this.UpdateFile = fileToUpdate;
            this.UpdateURL = update;
            this.DownloadProgressPercentage = 0;
            // Handlers are attached once here and serve every later DownloadUpdate call.
            wc.DownloadProgressChanged += UpdateProgressChanged;
            wc.DownloadFileCompleted += UpdateCompleted;
        }

        /// <summary>
        /// Check if there is a update available, returns false if not.
        /// </summary>
        /// <returns>Bool</returns>
        public Boolean UpdateAvailable()
        {
            // Any difference counts as an update, not only a higher number. Only the downloaded
            // text is trimmed, so a trailing newline in the file is ignored but whitespace in
            // CurrentVersion is not.
            if (this.LatestVersion.Trim() != this.CurrentVersion) return true;
            else return false;
        }

        /// <summary>
        /// Downloads the ExecutableFile and renames it to a specified File Name.
        /// </summary>
        /// <param name="oldVersionDestination">The Destination and File name of the old Version of your Application</param>
        public void DownloadUpdate(String oldVersionDestination)
        {
            if (this.hasInternetConnection())
            {
                // Reset before starting so the polled state reflects this download, not the
                // previous one.
                this.DownloadCompleted = false;
                this.DownloadError = null;
                this.oldVersion = oldVersionDestination;
                // Moving first frees the UpdateFile path for the download. This overload does not
                // overwrite, so oldVersionDestination must not already exist.
                File.Move(this.UpdateFile, oldVersionDestination);
                // Returns at once; callers poll DownloadCompleted, DownloadError and
                // DownloadProgressPercentage. WebClient runs one operation at a time, so a second
                // call before completion throws.
                wc.DownloadFileAsync(this.UpdateURL, this.UpdateFile);
            }
            else
            {
                throw new System.Net.WebException("You need an active Internet Connection to download Updates.", System.Net.WebExceptionStatus.ConnectFailure);
            }


        }

        // Once the Download has ended, mark it as completed, or on an error restore the old Version and keep the error, and reset the Download Completion Percentage.
        void UpdateCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Overwrites because a failed download may already have created a partial file at
                // UpdateFile.
                File.Move(this.oldVersion, this.UpdateFile, true);
            }
            this.DownloadError = e.Error;
            this.DownloadCompleted = e.Error == null;
            // Reset so the percentage doesn't stay at its last value after the download ends.
            this.DownloadProgressPercentage = 0;
        }

        //Update the Download Completion Percentage as the file is downloaded.
        void UpdateProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.DownloadProgressPercentage = e.ProgressPercentage;
        }

        public Boolean hasInternetConnection()
        {
            using Ping ping = new Ping();
            PingReply testConnection;
            try
            {

                // Waits at most 3000 ms. Any exception, such as an unresolvable host, is treated
                // as no connection.
                testConnection = ping.Send(this.PingHost, 3000);
                if (testConnection.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        public void DeleteOldVersion(String oldVersionLocation)
        {
            if (File.Exists(oldVersionLocation))
            {
                File.Delete(oldVersionLocation);
            }
            else throw new FileNotFoundException("The File you specified could not be found.", oldVersionLocation);
        }

    }
}
