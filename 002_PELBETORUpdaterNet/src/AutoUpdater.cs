/*
 * Checks an update url by downloading its text and raising ParseUpdateInfoEvent, whose subscriber
 * must turn that text into an UpdateInfoEventArgs. The result is compared with the running
 * executable's file version, the update may be downloaded ahead of time, and the outcome is
 * reported through CheckForUpdateEvent. A successful check is stored in fUpdateInfo, so the
 * parameterless DownloadUpdate can reuse its url; Start has to run before it. Installing means
 * starting ZipExtractor and then raising ApplicationExitEvent so the host can close.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// Kiểm tra phiên bản mới theo url, tải trước và cài đặt bằng ZipExtractor
    /// </summary>
    public static class AutoUpdater
    {
        public delegate void ParseUpdateInfoHandler(ParseUpdateInfoEventArgs args);
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);
        public delegate void ApplicationExitEventHandler();

        public static event ParseUpdateInfoHandler ParseUpdateInfoEvent;
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;
        public static event ApplicationExitEventHandler ApplicationExitEvent;

        public static string InstallerArgs;
        public static bool RunUpdateAsAdmin;
        public static bool Mandatory;
        public static bool ReportErrors;
        public static bool OpenDownloadPage;
        public static IWebProxy Proxy;

        /// <summary>
        /// This is written only after a check succeeds. A failed check leaves the previous result
        /// in place.
        /// </summary>
        private static UpdateInfoEventArgs fUpdateInfo;

        public static void Start(string url)
        {
            UpdateInfoEventArgs args = null;
            try
            {
                string remoteData;
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    if (Proxy != null)
                        client.Proxy = Proxy;
                    remoteData = client.DownloadString(url);
                }
                ParseUpdateInfoEventArgs parseArgs = new ParseUpdateInfoEventArgs(remoteData);
                ParseUpdateInfoEvent?.Invoke(parseArgs);
                // If no subscriber sets UpdateInfo, args is null here. The next line then throws,
                // the exception is caught, and CheckForUpdateEvent receives null.
                args = parseArgs.UpdateInfo;
                // new Version throws when FileVersion is null or not in dotted numeric form. That
                // case also ends in the catch.
                args.InstalledVersion = new Version(FileVersionInfo.GetVersionInfo(ClsCustom.PathExeRuning).FileVersion);
                // The static Mandatory setting can force the flag on, but it cannot clear a flag
                // set by the parsed info.
                args.Mandatory = args.Mandatory || Mandatory;
                args.IsUpdateAvailable = args.CurrentVersion > args.InstalledVersion;
                if (args.IsUpdateAvailable && ClsCustom.IsIsUpdateAvailableAndDownload)
                {
                    args.DownloadedFile = ClsCustom.DownloadFile(args.DownloadURL);
                    // A null or empty path means the download did not produce a file.
                    args.IsDownloaded = (args.DownloadedFile ?? "") != "";
                }
                fUpdateInfo = args;
            }
            catch
            {
                args = null;
            }
            // Subscribers get null after any failure, so they must handle a null argument.
            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Installs a zip that was already downloaded, without showing a dialog, and then asks the
        /// host to exit.
        /// </summary>
        public static void DownloadUpdate(string file)
        {
            ClsCustom.RunZipExtractor(file);
            ApplicationExitEvent?.Invoke();
        }

        /// <summary>
        /// Downloads in a modal dialog from the url of the last successful check; the url is null
        /// if no check succeeded. The exit event is raised only when the dialog returns OK, meaning
        /// the extractor was started.
        /// </summary>
        public static bool DownloadUpdate()
        {
            DownloadUpdateDialogActiveUser downloadDialog = new DownloadUpdateDialogActiveUser();
            downloadDialog._downloadURL = fUpdateInfo?.DownloadURL;
            bool isInstalled = downloadDialog.ShowDialog() == DialogResult.OK;
            if (isInstalled)
                ApplicationExitEvent?.Invoke();
            return isInstalled;
        }
    }
}
