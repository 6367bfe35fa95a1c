/*
 * Exercises Updater against local files, where the version file says 2.0, the target holds "old"
 * and the update holds "new". The tests check the version comparison, a successful replacement,
 * restoration after a failed download, refusal without a connection, and removal of the backup.
 * Download tests wait up to 10 seconds for the background state to change.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using AppUpdateLib;
using Xunit;

namespace AppUpdateLib.Tests
{
    /// <summary>
    /// Runs each job of the Updater on files in a temporary folder, served by file:// URIs.
    /// </summary>
    public class UpdaterTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own fresh
        /// temporary folder.
        /// </summary>
        private String dir = Directory.CreateTempSubdirectory().FullName;

        private String Write(String name, String text)
        {
            String path = Path.Combine(this.dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private Updater Create(String current)
        {
            Updater updater = new Updater(new Uri(this.Write("version.txt", "2.0")), current, this.Write("app.exe", "old"), new Uri(this.Write("update.exe", "new")));
            // Pinging localhost lets the connectivity check succeed without an outside network.
            updater.PingHost = "localhost";
            return updater;
        }

        [Fact]
        public void UpdateAvailableComparesVersions()
        {
            // Current 1.0 is behind the published 2.0, so an update is available, while 2.0
            // matches it, so none is.
            Assert.True(this.Create("1.0").UpdateAvailable());
            Assert.False(this.Create("2.0").UpdateAvailable());
        }

        [Fact]
        public void DownloadUpdateReplacesFile()
        {
            Updater updater = this.Create("1.0");
            String oldPath = Path.Combine(this.dir, "app.old");
            updater.DownloadUpdate(oldPath);
            Assert.True(SpinWait.SpinUntil(() => updater.DownloadCompleted, 10000));
            Assert.Equal("new", File.ReadAllText(updater.UpdateFile));
            Assert.Equal("old", File.ReadAllText(oldPath));
        }

        [Fact]
        public void FailedDownloadRestoresFile()
        {
            Updater updater = this.Create("1.0");
            // This file is never written, so the download fails and the original content must be
            // back in place.
            updater.UpdateURL = new Uri(Path.Combine(this.dir, "missing.exe"));
            updater.DownloadUpdate(Path.Combine(this.dir, "app.old"));
            Assert.True(SpinWait.SpinUntil(() => updater.DownloadError != null, 10000));
            Assert.False(updater.DownloadCompleted);
            Assert.Equal("old", File.ReadAllText(updater.UpdateFile));
        }

        [Fact]
        public void NoConnectionStopsDownload()
        {
            Updater updater = this.Create("1.0");
            // The reserved .invalid domain never resolves, so the connection check fails and
            // DownloadUpdate throws before the file changes.
            updater.PingHost = "nohost.invalid";
            Assert.False(updater.hasInternetConnection());
            Assert.Throws<WebException>(() => updater.DownloadUpdate(Path.Combine(this.dir, "app.old")));
            Assert.Equal("old", File.ReadAllText(updater.UpdateFile));
        }

        [Fact]
        public void DeleteOldVersionRemovesFileOrThrows()
        {
            Updater updater = this.Create("1.0");
            String oldPath = this.Write("app.old", "old");
            updater.DeleteOldVersion(oldPath);
            Assert.False(File.Exists(oldPath));
            // A second delete finds nothing and is expected to throw rather than succeed quietly.
            Assert.Throws<FileNotFoundException>(() => updater.DeleteOldVersion(oldPath));
        }
    }
}
