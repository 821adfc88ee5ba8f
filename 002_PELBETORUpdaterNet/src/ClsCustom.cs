/*
 * Hooks a Windows Forms application into the AutoUpdater component, then fetches, verifies, packs
 * and installs the update files that the server lists. StartCustom registers the handlers, builds
 * a check URL from the running exe's version, a caller code and the machine name, checks once, and
 * can repeat the check on a form-bound timer. The server reply is JSON that becomes update info.
 * DownloadFile takes that JSON as a list or a single GasFile. It downloads each file whose MD5
 * differs from the local copy into a temp folder, retries on a bad checksum and unzips gzip
 * payloads. It then packs everything into one zip, which RunZipExtractor hands to an embedded
 * extractor, msiexec or the shell.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Packaging;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using System.Windows.Forms;

namespace PELBETOR.UpdaterNet
{
    /// <summary>
    /// All state is static and shared by every caller: ParentForm, IsAutoRestart and the cached
    /// temp folder are set once and read by the event handlers.
    /// </summary>
    public static class ClsCustom
    {
        #region properties
        /// <summary>
        /// Read from the UrlGas key in the app config and falls back to the built-in URL when the
        /// key is missing; CreateUrlCheck appends the query string to this value.
        /// </summary>
        public static readonly string UrlGas = System.Configuration.ConfigurationManager.AppSettings["UrlGas"] ?? @"https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";

        // true thi kiem tra int file download có destination fileversioninfo <= phien ban current thi download còn không false thi khi nào có update thong bao mới download để xử lý
        public static bool IsIsUpdateAvailableAndDownload = true;//IsIsUpdateAvailableAndDownload
        /// <summary>
        /// Cache for DirTempDownloaded. An empty value means it has not been computed yet, and the
        /// getter fills it on first use.
        /// </summary>
        private static string fDirTempDownloaded = "";
        /// <summary>
        /// Set by StartCustom. When true and the update file is already on disk, the check handler
        /// skips the prompt and proceeds as if the user pressed OK.
        /// </summary>
        private static bool IsAutoRestart { get; set; } = false;
        #endregion

        #region Phương thức

        //download từ google với các dạng thay đổi url mà add exe parametaser, source lấy từ github
        public static string DownloadFile(string _downloadURL)
        {
            // Despite its name, _downloadURL holds the JSON text of the update reply, not a URL.
            // The result is the path of the packed zip, or "" when nothing needed downloading or
            // anything failed.
            try
            {
                var pathDirExe = ClsCustom.PathDirExeRunning;
                var lstDownloaded = new List<string>();
                try
                {
                    // A JSON array parses here. A single object throws instead, which sends
                    // control to the catch branch below.
                    var lstData = JsonConvert.DeserializeObject<List<GasFile>>(_downloadURL);
                    lstData.ForEach(gasFile =>
                    {
                        string pathExe = Path.Combine(pathDirExe, gasFile.name);
                        // A missing local file gives an MD5 of "", so it never matches and the
                        // file is downloaded. Both sides are upper-cased, so hex case does not
                        // matter.
                        if (GetMD5Checksum(pathExe).ToUpper() != gasFile.md5Checksum.ToUpper())
                        { 
                            string fileZipDownloaded = ClsCustom.DownloadGasFile(gasFile);
                            if ((fileZipDownloaded ?? "") != "")
                                lstDownloaded.Add(fileZipDownloaded);
                        }
                    });
                    // All-or-nothing: if any returned path has vanished, the whole list is dropped
                    // and the method returns "".
                    var lstinValids = lstDownloaded.Where(x => !File.Exists(x));
                    if (lstinValids != null && lstinValids.Any())
                        lstDownloaded = new List<string>();
                }
                catch
                {
                    // DownloadGasFile throws after repeated checksum failures, so the list may
                    // hold entries from the array attempt. Clearing it lets the single-object
                    // retry start from nothing.
                    lstDownloaded.Clear();
                    try
                    {
                        // Fallback for a reply that carries one file object instead of an array.
                        var gasFile = JsonConvert.DeserializeObject<GasFile>(_downloadURL);
                        string pathExe = Path.Combine(pathDirExe, gasFile.name);
                        if (GetMD5Checksum(pathExe).ToUpper() != gasFile.md5Checksum.ToUpper())
                        {
                            string fileZipDownloaded = ClsCustom.DownloadGasFile(gasFile);
                            if ((fileZipDownloaded ?? "") != "")
                                lstDownloaded.Add(fileZipDownloaded);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors stay silent unless IsThrowError is on.
                        if (ClsCustom.IsThrowError)
                            MessageBox.Show(ex.ToString(), "Lỗi tải tập tin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                // Everything downloaded goes into one zip, so the installer step always receives a
                // single package.
                if (lstDownloaded != null && lstDownloaded.Any())
                    return ClsCustom.ZipFilesAfterDownload(lstDownloaded);
                else
                    return "";
            }
            catch (Exception ex)
            {
                if (ClsCustom.IsThrowError)
                    MessageBox.Show(ex.ToString(), "Lỗi tải tập tin", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        /// <summary>
        /// Moves the package to a random .zip name in the temp folder and picks the launcher from
        /// the resulting extension. If the move fails, the original path and its own extension are
        /// used.
        /// </summary>
        public static void RunZipExtractor(string pathFile)
        {
            // The loop ends once a free name is found or an existing file with that name has been
            // deleted. When a delete fails, another random name is tried.
            string tempZipFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
            while (File.Exists(tempZipFilePath))
            {
                try
                {
                    File.Delete(tempZipFilePath);
                }
                catch
                {
                    tempZipFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".zip");
                    continue;
                }
                break;
            }
            try
            {
                if (File.Exists(tempZipFilePath))
                {
                    File.Delete(tempZipFilePath);
                }
                // On success the extension is always .zip. The catch branch keeps the original
                // file, so the .msi and plain shell-open branches are only reached through that
                // path.
                File.Move(pathFile, tempZipFilePath);
            }
            catch
            {
                tempZipFilePath = pathFile;
            }
            // Default launch: shell-open the file. InstallerArgs has %path% replaced by the
            // running exe's folder, e.g. "/D=%path%" becomes "/D=C:\App".
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = tempZipFilePath,
                UseShellExecute = true,
                Arguments = (AutoUpdater.InstallerArgs?.Replace("%path%", Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName))) ?? ""
            };

            string fileExtension = Path.GetExtension(tempZipFilePath);

            if (fileExtension.Equals(".zip", StringComparison.OrdinalIgnoreCase))
            {
                // The extractor is written from an embedded resource into a folder named after the
                // running exe, inside the temp folder, e.g. %TEMP%\App.exe\ZipExtractor.exe.
                var pathZipExtractor = Path.Combine(Path.GetDirectoryName(tempZipFilePath), ClsCustom.NameExeRunning, @"ZipExtractor.exe");
                if (!Directory.Exists(Path.GetDirectoryName(pathZipExtractor)))
                    Directory.CreateDirectory(Path.GetDirectoryName(pathZipExtractor) + "\\");
                try
                {
                    File.WriteAllBytes(pathZipExtractor, Properties.Resources.ZipExtractor);
                }
                catch
                {
                    // If the fixed name cannot be written, a GUID-prefixed copy is used so the
                    // launch can still go ahead.
                    pathZipExtractor = Path.Combine(Path.GetDirectoryName(tempZipFilePath), ClsCustom.NameExeRunning, Guid.NewGuid().ToString() + "-ZipExtractor.exe");
                    if (!Directory.Exists(Path.GetDirectoryName(pathZipExtractor)))
                        Directory.CreateDirectory(Path.GetDirectoryName(pathZipExtractor) + "\\");
                    File.WriteAllBytes(pathZipExtractor, Properties.Resources.ZipExtractor);
                }

                // Arguments are the quoted zip path, the quoted running exe path, and then the
                // app's own command-line arguments as one quoted string. Example: the exe started
                // with -a b gives ` "-a b"`: i=1 adds ` "` then -a and a space, and i=2 adds b and
                // the closing quote.
                StringBuilder argument = new StringBuilder("\"" + tempZipFilePath + "\" \"" + PathExeRuning + "\"");

                string[] args = Environment.GetCommandLineArgs();
                for (int i = 1; i < args.Length; i++)
                {
                    if (i.Equals(1))
                    {
                        argument.Append(" \"");
                    }
                    argument.Append(args[i]);
                    argument.Append(i.Equals(args.Length - 1) ? "\"" : " ");
                }

                info = new ProcessStartInfo
                {
                    FileName = pathZipExtractor,
                    UseShellExecute = true,
                    Arguments = argument.ToString()
                };
            }
            else if (fileExtension.Equals(".msi", StringComparison.OrdinalIgnoreCase))
            {
                // msiexec installs the package with /i. Here InstallerArgs is appended as is,
                // without the %path% replacement used above.
                info = new ProcessStartInfo
                {
                    FileName = "msiexec",
                    Arguments = "/i \"" + tempZipFilePath + "\""
                };

                if (!string.IsNullOrEmpty(AutoUpdater.InstallerArgs))
                {
                    info.Arguments += " " + AutoUpdater.InstallerArgs;
                }
            }

            // The runas verb asks Windows for elevation and needs UseShellExecute, which the zip
            // and default branches set.
            if (AutoUpdater.RunUpdateAsAdmin)
            {
                info.Verb = "runas";
            }

            try
            {
                Process.Start(info);
            }
            catch (Win32Exception exception)
            {
                // Native error 1223 is what Windows reports when the user cancels the elevation
                // prompt. Only that case is swallowed; any other start failure propagates.
                if (exception.NativeErrorCode != 1223) throw;
            }
        }
        /// <summary>
        /// Expected to be called once, because each call subscribes the three handlers again. An
        /// interval of 1 minute is raised to 2, and 0 or a negative value disables the periodic
        /// check.
        /// </summary>
        public static void StartCustom(string _mabvbh, bool _runUpdateAsAdmin, Form _objFrmMain, int _minutesCheckFrequently, bool _isAutoRestart)
        {
            if (_minutesCheckFrequently > 0 && _minutesCheckFrequently < 2)
                _minutesCheckFrequently = 2;
            AutoUpdater.Mandatory = false;
            AutoUpdater.ParseUpdateInfoEvent += AutoUpdaterOnParseUpdateInfoEvent;
            AutoUpdater.ApplicationExitEvent += AutoUpdater_ApplicationExitEvent;
            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
            AutoUpdater.ReportErrors = IsThrowError;
            AutoUpdater.RunUpdateAsAdmin = _runUpdateAsAdmin;
            AutoUpdater.OpenDownloadPage = true;
            // Runs before the first check, so leftovers from an earlier extraction are repaired
            // before anything new is downloaded.
            CleanExtractZip();
            ParentForm = _objFrmMain;
            MinutesCheckFrequently = _minutesCheckFrequently;
            IsAutoRestart = _isAutoRestart;
            string _urlCheck = CreateUrlCheck(_mabvbh);
            // First check runs immediately; the timer below only repeats it.
            AutoUpdater.Start(_urlCheck);
            if (_objFrmMain != null && _minutesCheckFrequently > 0)
            {
                // Only created when a form is given. SynchronizingObject raises Elapsed on the
                // form's UI thread, so the message boxes in the check handler run there. Example:
                // 5 minutes gives 5 * 60 * 1000 = 300000 ms.
                System.Timers.Timer timer = new System.Timers.Timer
                {
                    Interval = _minutesCheckFrequently * 60 * 1000,
                    SynchronizingObject = _objFrmMain
                };
                timer.Elapsed += ((object e, ElapsedEventArgs x) =>
                {
                    try
                    {
                        // Before each periodic check, if the logger exe and <exe>.xml both sit
                        // next to the app, the xml is copied over the logger's own xml and the
                        // logger is started hidden. Every failure here is swallowed, so the check
                        // below still runs.
                        var nameLogger = "PELBETOR.Logger.exe";
                        var pathLogger = Path.Combine(PathDirExeRunning, nameLogger);
                        var pathLoggerXml = pathLogger + ".xml";
                        var pathExeXml = PathExeRuning + ".xml";
                        if (System.IO.File.Exists(pathLogger) && System.IO.File.Exists(pathExeXml))
                        {
                            if (System.IO.File.Exists(pathLoggerXml))
                            {
                                try
                                {
                                    System.IO.File.Delete(pathLoggerXml);
                                }
                                catch { }
                            }
                            try
                            {
                                System.IO.File.Copy(pathExeXml, pathLoggerXml, true);
                            }
                            catch { }
                            
                            if(System.IO.File.Exists(pathLoggerXml))
                                RunExeHiddenDirectFile(pathLogger, "");
                        }
                    }
                    catch { }
                    // Reuses the URL built at start, so the version sent stays the one read when
                    // StartCustom ran.
                    AutoUpdater.Start(_urlCheck);
                });
                timer.Start();
            }
        }
        /// <summary>
        /// Synchronous variant without AutoUpdater's check flow. It fetches the same check URL, and
        /// if the reply has a non-empty url it shows the download dialog and then exits the
        /// process.
        /// </summary>
        public static void StartActiveUser(string _mabvbh)
        {
            AutoUpdater.RunUpdateAsAdmin = false;
            string result = "";
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                #region
                // Blocks the calling thread until the reply arrives. A network error is not caught
                // here and reaches the caller.
                result = client.DownloadString(CreateUrlCheck(_mabvbh));
                #endregion
            }
            if ((result ?? "") != "")
            {
                try
                {
                    dynamic data = JsonConvert.DeserializeObject(result);
                    dynamic downloadUrl = data.url;
                    // Concatenating with "" turns a missing or null url field into "", so both
                    // count as no update.
                    if ((downloadUrl + "") != "")
                    {
                        DownloadUpdateDialogActiveUser downloadDialog = new DownloadUpdateDialogActiveUser();
                        downloadDialog._downloadURL = downloadUrl;
                        // Application.Run blocks until the dialog closes, and the process is then
                        // ended without returning to the caller.
                        Application.Run(downloadDialog);
                        try
                        {
                            Environment.Exit(0);
                        }
                        catch { }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    if (ClsCustom.IsThrowError)
                        MessageBox.Show(ex.ToString(), "Lỗi chạy StartActiveUser", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        #endregion

        #region Helper
        private static string CreateUrlCheck(string _mabvbh)
        {
            string result = "";
            result += "version=" + FileVersionInfo.GetVersionInfo(PathExeRuning).FileVersion;
            result += "&mabvbh=" + _mabvbh;
            result += "&nameExe=" + FileVersionInfo.GetVersionInfo(PathExeRuning).OriginalFilename;
            result += "&machineName=" + Environment.MachineName;
            return UrlGas + "?" + result;
        }
        #endregion

        #region Event
        private static void AutoUpdaterOnParseUpdateInfoEvent(ParseUpdateInfoEventArgs args)
        {
            try
            {
                dynamic json = JsonConvert.DeserializeObject(args.RemoteData);
                args.UpdateInfo = new UpdateInfoEventArgs
                {
                    CurrentVersion = json.version,
                    ChangelogURL = json.changelog,
                    Mandatory = json.mandatory,
                    DownloadURL = json.url
                };
            }
            catch { args.UpdateInfo = new UpdateInfoEventArgs { CurrentVersion = new Version(0, 0, 0, 0), ChangelogURL = "", Mandatory = false, DownloadURL = "" }; }
        }
        /// <summary>
        /// Waits 5 seconds before ending the process, so whatever was just launched gets time to
        /// start.
        /// </summary>
        private static void AutoUpdater_ApplicationExitEvent()
        {
            System.Threading.Thread.Sleep(5000);
            try
            {
                Environment.Exit(0);
            }
            catch { }
        }
        /// <summary>
        /// When IsIsUpdateAvailableAndDownload is true, a file already on disk triggers the prompt,
        /// or an automatic OK when IsAutoRestart is set. If nothing is downloaded yet, no prompt
        /// appears and dialogResult stays None, so nothing happens. When the flag is false, the
        /// user is always asked.
        /// </summary>
        private static void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args != null)
            {
                if (args.IsUpdateAvailable)
                {
                    DialogResult dialogResult = DialogResult.None;
                    bool isAskUser = true;
                    if (IsIsUpdateAvailableAndDownload)
                    {
                        bool isFileDownloaded = args.IsDownloaded && (args.DownloadedFile ?? "") != "" && File.Exists(args.DownloadedFile);
                        if (isFileDownloaded)
                        {
                            isAskUser = true;
                            if (IsAutoRestart)
                            {
                                isAskUser = false;
                                dialogResult = DialogResult.OK;
                            }
                        }
                        else
                            isAskUser = false;
                    }
                    if (isAskUser)
                    {
                        string message;
                        MessageBoxButtons buttons;
                        // A mandatory update shows only an OK button, so closing the box with OK
                        // proceeds to install.
                        if (args.Mandatory)
                        {
                            message = string.Format("Đã có phiên bản mới. Phiên bản hiện tại {0}. Đồng ý cập nhật.?", args.InstalledVersion);
                            buttons = MessageBoxButtons.OK;
                        }
                        else
                        {
                            message = string.Format("Đã có phiên bản mới. Phiên bản hiện tại {0}. Đồng ý cập nhật?", args.InstalledVersion);
                            buttons = MessageBoxButtons.YesNo;
                        }
                        if (ParentForm != null)
                            dialogResult = MessageBox.Show(ParentForm, message, "Cập nhật phiên bản mới", buttons, MessageBoxIcon.Information);
                        else
                            dialogResult = MessageBox.Show(message, "Cập nhật phiên bản mới", buttons, MessageBoxIcon.Information);
                    }
                    // Only Yes or OK goes on; No or a closed box leaves the app running.
                    if (dialogResult == DialogResult.Yes || dialogResult == DialogResult.OK)
                    {
                        try
                        {
                            if (IsIsUpdateAvailableAndDownload)
                            {
                                // In the pre-download mode the process exits whatever
                                // DownloadUpdate does. Otherwise it exits only when DownloadUpdate
                                // returns true.
                                AutoUpdater.DownloadUpdate(args.DownloadedFile);
                                try
                                {
                                    Environment.Exit(0);
                                }
                                catch { }
                            }
                            else if (AutoUpdater.DownloadUpdate())
                            {
                                try
                                {
                                    Environment.Exit(0);
                                }
                                catch { }
                            }
                        }
                        catch (Exception exception)
                        {
                            if (AutoUpdater.ReportErrors)
                                MessageBox.Show(exception.Message, exception.GetType().ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
                else if (AutoUpdater.ReportErrors)
                {
                    // The no-update notice appears only when error reporting is on, so periodic
                    // checks stay silent.
                    if (ParentForm != null)
                        MessageBox.Show(ParentForm, "There is no update available. Please try again later.", "Cập nhật phiên bản mới", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show("There is no update available. Please try again later.", "Cập nhật phiên bản mới", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            else if (AutoUpdater.ReportErrors)
            {
                // Null args means the check itself failed, reported as a connection problem.
                if (ParentForm != null)
                    MessageBox.Show(ParentForm, "Không thể kiểm tra phiên bản mới. Vui lòng kiểm tra lại kết nối Internet.", "Kiểm tra phiên bản mới không thành công", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show("Không thể kiểm tra phiên bản mới. Vui lòng kiểm tra lại kết nối Internet.", "Kiểm tra phiên bản mới không thành công", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Strips ".vshost" from the path, so the name refers to the application exe instead of the
        /// hosting exe. Every other path here is derived from this value.
        /// </summary>
        public static string PathExeRuning
        {
            get
            {
                return Application.ExecutablePath.Replace(".vshost", "");
            }
        }
        /// <summary>
        /// Always ends with a backslash.
        /// </summary>
        public static string PathDirExeRunning
        {
            get
            {
                return Path.GetDirectoryName(PathExeRuning) + "\\";
            }
        }
        public static string NameExeRunning
        {
            get
            {
                return Path.GetFileName(PathExeRuning);
            }
        }
        /// <summary>
        /// Only absolute URIs pass. Relative strings, null and empty give false.
        /// </summary>
        public static bool CheckIsUrl(string urlString)
        {
            try
            {
                Uri uriResult = null;
                if (!Uri.TryCreate(urlString, UriKind.Absolute, out uriResult) || null == uriResult)
                    return false;
                return true;
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns uppercase hex without dashes. An empty path, a missing file or any read error
        /// gives "", which callers treat as a mismatch.
        /// </summary>
        public static string GetMD5Checksum(string pathFile)
        {
            try
            {
                if ((pathFile ?? "") == "" || !File.Exists(pathFile))
                    return "";
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(pathFile))
                    {
                        return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
                    }
                }
            }
            catch { return ""; }
        }

        #region methods
        // download tu gas chuyen qua pathDownload
        private static string DirTempDownloaded
        {
            // Resolves to %TEMP%\<exe name without extension>\ once and then reuses the cached
            // value.
            get
            {
                if ((fDirTempDownloaded ?? "") == "")
                    fDirTempDownloaded = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(PathExeRuning) + "\\");
                return fDirTempDownloaded;
            }
        }
        /// <summary>
        /// Returns the local path of the fetched file without checking its MD5. Errors are rethrown
        /// to DownloadGasFile.
        /// </summary>
        private static string DownloadGasFile_NoCheckMd5(GasFile gasFile)
        {
            try
            {
                if (gasFile == null) return "";
                if ((gasFile.downloadUrl ?? "") == "") return "";
                // Rejects names that would leave the temp folder, such as "..\x.exe".
                if (!IsPathInsideDir(DirTempDownloaded, gasFile.name)) return "";
                string pathDownload = Path.Combine(DirTempDownloaded, gasFile.name);
                // NoCacheNoStore makes each retry fetch fresh bytes instead of a cached copy.
                using (MyWebClient client = new MyWebClient()
                {
                    CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore),
                    Encoding = Encoding.UTF8
                })
                {
                    if (AutoUpdater.Proxy != null)
                    {
                        client.Proxy = AutoUpdater.Proxy;
                    }
                    Uri urlResult = new Uri(gasFile.downloadUrl);
                    if (!Directory.Exists(DirTempDownloaded))
                    {
                        try
                        {
                            Directory.CreateDirectory(DirTempDownloaded);
                        }
                        catch
                        {
                            // Second attempt with a trailing separator if the first create fails.
                            Directory.CreateDirectory(DirTempDownloaded + "\\");
                        }
                    }
                    // Downloads under a side name and only then copies over the final path, so a
                    // partial transfer never sits at the name that is checked and zipped.
                    string pathTempDownload = pathDownload + ".gasdownloadding";
                    try { File.Delete(pathTempDownload); } catch { }
                    client.DownloadFile(urlResult, pathTempDownload);
                    if (File.Exists(pathTempDownload))
                    {
                        if (File.Exists(pathDownload)) File.Delete(pathDownload);
                        File.Copy(pathTempDownload, pathDownload, true);
                        try { File.Delete(pathTempDownload); } catch { }
                    }
                    if (!File.Exists(pathDownload)) return "";
                    // A gzip payload is decompressed in place, so the later MD5 check compares the
                    // decompressed bytes.
                    if (IsGZipFile(pathDownload))
                    {
                        // Decompresses into an Unzipping subfolder first, because the source and
                        // destination cannot be the same file.
                        string pathUnzipping = Path.Combine(DirTempDownloaded, @"Unzipping\", gasFile.name);
                        if (!Directory.Exists(Path.GetDirectoryName(pathUnzipping))) Directory.CreateDirectory(Path.GetDirectoryName(pathUnzipping));
                        Decompress(new FileInfo(pathDownload), pathUnzipping);
                        if (File.Exists(pathUnzipping))
                        {
                            File.Delete(pathDownload);
                            File.Copy(pathUnzipping, pathDownload);
                            try { File.Delete(pathUnzipping); } catch { }
                        }
                    }
                    return pathDownload;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Reuses a cached file whose MD5 already matches. Otherwise it downloads once and then up
        /// to 5 more times while the checksum differs, six attempts in all, and throws
        /// InvalidDataException if it still differs.
        /// </summary>
        public static string DownloadGasFile(GasFile gasFile)
        {
            try
            {
                if (gasFile == null) return "";
                if (!CheckIsUrl(gasFile.downloadUrl)) return "";
                if (!IsPathInsideDir(DirTempDownloaded, gasFile.name)) return "";
                string pathDownload = Path.Combine(DirTempDownloaded, gasFile.name);
                if (File.Exists(pathDownload) && GetMD5Checksum(pathDownload).ToUpper() == gasFile.md5Checksum.ToUpper()) return pathDownload;
                pathDownload = DownloadGasFile_NoCheckMd5(gasFile);
                if (GetMD5Checksum(pathDownload).ToUpper() == gasFile.md5Checksum.ToUpper()) return pathDownload;
                int i = 0;
                while (i < 5 && GetMD5Checksum(pathDownload).ToUpper() != gasFile.md5Checksum.ToUpper())
                {
                    pathDownload = DownloadGasFile_NoCheckMd5(gasFile);
                    i++;
                }

                if (GetMD5Checksum(pathDownload).ToUpper() != gasFile.md5Checksum.ToUpper())
                    throw new InvalidDataException("Sai md5 tập tin tải về: " + gasFile.name);
                return pathDownload;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Example with dir C:\T\: "a.exe" gives C:\T\a.exe, which starts with the base and is
        /// longer, so true. "..\a.exe" gives C:\a.exe, so false. "." gives C:\T\, which is not
        /// longer, so false. An absolute name replaces dir in Path.Combine and fails the prefix
        /// test. Any exception gives false.
        /// </summary>
        private static bool IsPathInsideDir(string dir, string name)
        {
            try
            {
                if ((name ?? "") == "") return false;
                string baseFull = Path.GetFullPath(dir);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseFull += Path.DirectorySeparatorChar;
                string full = Path.GetFullPath(Path.Combine(dir, name));
                return full.Length > baseFull.Length && full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
            }
            catch { return false; }
        }
        /// <summary>
        /// Tests for the gzip magic bytes 0x1F 0x8B; arrays shorter than 2 bytes are not gzip.
        /// </summary>
        private static bool IsGZipHeader(byte[] arr)
        { return arr.Length >= 2 && arr[0] == 31 && arr[1] == 139; }
        /// <summary>
        /// Reads the whole file into memory to test two bytes.
        /// </summary>
        private static bool IsGZipFile(string pathFile)
        {
            if (File.Exists(pathFile))
                return IsGZipHeader(File.ReadAllBytes(pathFile));
            else
                return false;
        }
        /// <summary>
        /// File.Create overwrites pathDest. The GZip stream is disposed before the output file, so
        /// all data is written before the file closes.
        /// </summary>
        private static string Decompress(System.IO.FileInfo fileToDecompress, string pathDest)
        {
            try
            {
                using (System.IO.FileStream originalFileStream = fileToDecompress.OpenRead())
                {
                    using (System.IO.FileStream DestFileStream = System.IO.File.Create(pathDest))
                    {
                        using (System.IO.Compression.GZipStream decompressionStream = new System.IO.Compression.GZipStream(originalFileStream, System.IO.Compression.CompressionMode.Decompress))
                        {
                            decompressionStream.CopyTo(DestFileStream);
                        }
                    }
                }
                return pathDest;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private static void ZipFilesToStream(Stream destination, IEnumerable<string> files, CompressionOption compressionLevel)
        {
            using (var package = Package.Open(destination, FileMode.Create))
            {
                foreach (var path in files)
                {
                    Uri uri = PackUriHelper.CreatePartUri(new Uri("/" + Path.GetFileName(path), UriKind.Relative));
                    string contentType = @"data/" + GetFileExtentionName(path);
                    using (var fileStream = package.CreatePart(uri, contentType, compressionLevel).GetStream())
                    {
                        using (var inputStream = new FileStream(path, FileMode.Open))
                        {
                            inputStream.CopyTo(fileStream);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// FileMode.Create truncates any existing file at path.
        /// </summary>
        private static void ZipFiles(string path, IEnumerable<string> files, CompressionOption compressionLevel = CompressionOption.Normal)
        {
            using (var fileStream = new FileStream(path, FileMode.Create))
            {
                ZipFilesToStream(fileStream, files, compressionLevel);
            }
        }
        /// <summary>
        /// Example: "a.dll" gives "dll". A file without an extension gives "".
        /// </summary>
        private static string GetFileExtentionName(string path)
        {
            string extension = Path.GetExtension(path);
            if (!string.IsNullOrWhiteSpace(extension) && extension.StartsWith(@"."))
            {
                extension = extension.Substring(1);
            }
            return extension;
        }
        #endregion

        #endregion
        #region common
        /// <summary>
        /// Evaluated on every read. True when the machine name occurs in the built-in host string
        /// (case-insensitive), or when PELBETOR.UpdaterNet.dll.debug next to the exe contains
        /// IsThrowError=true. Any failure gives false.
        /// </summary>
        public static bool IsThrowError {
            get {
                try
                {
                    if ("DEVHOST.example".ToUpper().Contains(Environment.MachineName.ToUpper()))
                        return true;
                    else
                    {
                        var x = "";
                        try
                        {
                            x = File.ReadAllText(Path.Combine(PathDirExeRunning, "PELBETOR.UpdaterNet.dll.debug"));
                        }
                        catch { }
                        if (x.ToUpper().Contains("IsThrowError=true".ToUpper()))
                            return true;
                        else
                            return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        private static void CleanExtractZip()
        {
            try
            {
                // Removes content-type xml files left in the exe folder by extracting the package
                // built in ZipFilesToStream.
                var FilesXmlTypes = Directory.GetFiles(PathDirExeRunning, "*Content_Types*.xml", SearchOption.TopDirectoryOnly);
                // clean file xml extract not correct
                if (FilesXmlTypes != null && FilesXmlTypes.Any())
                {
                    foreach (var item in FilesXmlTypes)
                    {
                        try { File.Delete(item); } catch { }
                    }
                }
                // Files with % in their name are matched by MD5 against the downloaded originals
                // in the temp folder and renamed back to the original name.
                var FilesExtractTemp = Directory.GetFiles(PathDirExeRunning, "*%*", SearchOption.TopDirectoryOnly);
                if (FilesExtractTemp != null && FilesExtractTemp.Any() && Directory.Exists(DirTempDownloaded))
                {
                    var FilesInTempDownloaded = Directory.GetFiles(DirTempDownloaded, "*", SearchOption.TopDirectoryOnly);
                    if (FilesInTempDownloaded != null && FilesInTempDownloaded.Any())
                    {
                        foreach (var item in FilesExtractTemp)
                        {
                            var md5 = GetMD5Checksum(item);
                            if ((md5 ?? "") != "")
                            {
                                // Hashes every temp file again for each candidate, so the cost
                                // grows with both file counts.
                                var lstFind = FilesInTempDownloaded.Where(x => GetMD5Checksum(x).ToUpper() == md5.ToUpper());
                                if (lstFind.Any())
                                {
                                    // When several temp files match, the one written most recently
                                    // supplies the name.
                                    var fileName = Path.GetFileName(lstFind.OrderBy(x => new FileInfo(x).LastWriteTime).Last());
                                    var pathModule = Path.Combine(PathDirExeRunning, fileName);
                                    // Any existing file with the target name is deleted first,
                                    // because File.Move does not overwrite.
                                    if (File.Exists(pathModule)) { try { File.Delete(pathModule); } catch { } }
                                    try
                                    {
                                        File.Move(item, pathModule);
                                        try { File.Delete(item); } catch { }
                                    }
                                    catch { }
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Owner for the message boxes; null shows them without an owner.
        /// </summary>
        private static Form ParentForm { get; set; }
        /// <summary>
        /// Stores the interval passed to StartCustom after the 2-minute minimum.
        /// </summary>
        private static int MinutesCheckFrequently { get; set; }
        #endregion
        /// <summary>
        /// Packs the listed files into DirTempDownloaded\ZipExtractor\&lt;random&gt;.zip. Returns
        /// its path, or "" for an empty or null list, a name that stays occupied, or any error.
        /// </summary>
        public static string ZipFilesAfterDownload(List<string> lstDownloaded, string dirTempDownloaded)
        {
            try
            {
                if (lstDownloaded == null || !lstDownloaded.Any()) return "";
                var directoryDownloaded = Path.Combine(DirTempDownloaded, "ZipExtractor");
                if (!Directory.Exists(directoryDownloaded)) Directory.CreateDirectory(directoryDownloaded);
                var filePathZipdownloaded = Path.Combine(directoryDownloaded, Path.GetRandomFileName() + ".zip");

                // Loops until the random name is free, either by deleting an existing file or by
                // picking another name when the delete fails.
                while (File.Exists(filePathZipdownloaded))
                {
                    try
                    {
                        System.IO.File.Delete(filePathZipdownloaded);
                        break;
                    }
                    catch
                    {
                        filePathZipdownloaded = Path.Combine(directoryDownloaded, Path.GetRandomFileName() + ".zip");
                    }
                }

                if (!File.Exists(filePathZipdownloaded))
                {
                    ZipFiles(filePathZipdownloaded, lstDownloaded);
                    return filePathZipdownloaded;
                }
                return "";
            }
            catch (Exception ex)
            {
                if (ClsCustom.IsThrowError)
                    MessageBox.Show(ex.ToString(), "Lỗi tải nén tập tin sau khi tải xong", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        /// <summary>
        /// Uses the default temp folder and adds its own error reporting around the call.
        /// </summary>
        public static string ZipFilesAfterDownload(List<string> lstDownloaded)
        {
            try
            {
                return ZipFilesAfterDownload(lstDownloaded, DirTempDownloaded);
            }
            catch (Exception ex)
            {
                if (ClsCustom.IsThrowError)
                    MessageBox.Show(ex.ToString(), "Lỗi tải nén tập tin sau khi tải xong", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return "";
            }
        }
        /// <summary>
        /// Starts the exe with no window and does not wait for it. Close only frees the handle, and
        /// the started process keeps running. On failure it retries once if the file exists, and
        /// any error is swallowed.
        /// </summary>
        public static void RunExeHiddenDirectFile(string pPathFile, string pArguments)
        {
            try
            {
                ProcessStartInfo myProcess = new ProcessStartInfo(pPathFile);
                myProcess.Arguments = pArguments;
                myProcess.WindowStyle = ProcessWindowStyle.Hidden;
                myProcess.UseShellExecute = false;
                myProcess.CreateNoWindow = true;

                Process proc = new Process() { StartInfo = myProcess };
                proc.Start();
                proc.Close();
            }
            catch
            {
                try
                {
                    if (File.Exists(pPathFile))
                    {
                        ProcessStartInfo retryProcess = new ProcessStartInfo(pPathFile);
                        retryProcess.Arguments = pArguments;
                        retryProcess.WindowStyle = ProcessWindowStyle.Hidden;
                        retryProcess.UseShellExecute = false;
                        retryProcess.CreateNoWindow = true;

                        Process retryProc = new Process() { StartInfo = retryProcess };
                        retryProc.Start();
                        retryProc.Close();
                    }
                }
                catch { }
            }
        }
    }
}
