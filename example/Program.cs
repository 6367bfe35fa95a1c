/*
 * Checks whether FILE is behind the version published at VERSION_URL and, if so, downloads
 * UPDATE_URL over it, keeping the previous copy at FILE.old until the download finishes. Progress
 * is polled, a recorded download error is rethrown, and any exception prints its message and
 * returns exit code 1.
 */
using System;
using System.Threading;
using AppUpdateLib;

namespace Example
{
    /// <summary>
    /// Updates FILE: dotnet run --project example -- VERSION_URL CURRENT_VERSION FILE UPDATE_URL
    /// </summary>
    public class Program
    {
        public static int Main(String[] args)
        {
            try
            {
                Uri updateUrl = new Uri(args[3]);
                Updater updater = new Updater(new Uri(args[0]), args[1], args[2], updateUrl);
                updater.PingHost = updateUrl.Host;
                if (!updater.UpdateAvailable())
                {
                    Console.WriteLine(args[2] + " is up to date.");
                    return 0;
                }
                updater.DownloadUpdate(args[2] + ".old");
                // The download runs without blocking, so poll every 100 ms until it either
                // completes or records an error.
                while (!updater.DownloadCompleted && updater.DownloadError == null)
                {
                    Console.WriteLine("Downloading: " + updater.DownloadProgressPercentage + "%");
                    Thread.Sleep(100);
                }
                if (updater.DownloadError != null)
                {
                    throw updater.DownloadError;
                }
                updater.DeleteOldVersion(args[2] + ".old");
                Console.WriteLine(args[2] + " is updated to the latest version.");
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
