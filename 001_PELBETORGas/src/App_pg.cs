/*
 * Checks the running program's files against rows in the PostgreSQL table public.module and
 * reports which ones need updating, using either a single yes/no check or a list built through a
 * JSON round-trip. Both checks run only when the two PELBETOR assemblies sit beside the executable
 * and the database reports itself present. Both first fetch any missing updater or JSON helper DLL
 * from the row's large object. Database connection details are read from a JSON file on every
 * access. Also writes an info report listing every file under the program folder, with version,
 * MD5 and write time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using PELBETOR;
using CmdOver = PELBETOR.ClsPostgres.CmdOver;
using static PELBETOR.Gas.CommonVar;

namespace PELBETOR.Gas
{
    public static class PgApp
    {
        /// <summary>
        /// Thư mục chứa Gas script file khi tải về để sử dụng
        /// </summary>
        public static string DirTempDownloaded
        {
            // Computed on first read and cached in the backing field; for an executable named
            // Gas.exe this gives "<temp>\Gas_PgApp\". DirTempGetNoid builds the identical path, so
            // both properties name one folder.
            get
            {
                if ((fDirTempDownloaded ?? "") == "")
                    fDirTempDownloaded = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(CommonVar.PathExeRuning) + "_PgApp\\");
                return fDirTempDownloaded;
            }
        }

        /// <summary>
        /// Thư mục chứa Gas script file khi tải về để lấy noid
        /// </summary>
        public static string DirTempGetNoid
        {
            get
            {
                if ((fDirTempGetNoid ?? "") == "")
                    fDirTempGetNoid = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(CommonVar.PathExeRuning) + "_PgApp\\");
                return fDirTempGetNoid;
            }
        }

        private static Boolean IsConnectedByPELBETORAssembly()
        {
            try
            {
                // Any exception raised while reading the connection state is logged and treated as
                // not connected.
                return CmdOver.App.existDatabase;
            }
            catch (System.Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra kết nối 
        /// </summary>
        /// <returns></returns>
        private static bool IsConnected()
        {
            try
            {
                var pPELBETOR = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, "PELBETOR.dll");
                var pPELBETORCommon = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, "PELBETOR.Common.dll");
                // Both DLLs must exist before CmdOver is touched, so a missing assembly yields
                // false instead of a load failure.
                if (CommonMethod.ExistsFile(pPELBETOR) && CommonMethod.ExistsFile(pPELBETORCommon))
                    return IsConnectedByPELBETORAssembly();
                return false;
            }
            catch (System.Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
                return false;
            }
        }

        /// <summary>
        /// Kiểm tra có phiên bản cập nhật mới
        /// </summary>
        /// <returns></returns>
        public static bool IsUpdateValiableOnPgApp()
        {
            if (IsConnected())
            {
                var dataTable = PgApp.GetPgApp();
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return false;

                // Restores the updater and JSON DLLs when absent locally: the row whose name
                // matches is looked up, its noid is read as a large object, and the bytes are
                // written to the program folder. A DBNull or zero noid, or a null byte result,
                // skips that file.
                new List<string>() { "PELBETOR.UpdaterNet.dll", "Newtonsoft.Json.dll"}.ForEach(x =>
                {
                    var pathDll = CommonMethod.CombinePath(PathDirExeRunning, x);
                    if (!CommonMethod.ExistsFile(pathDll))
                    {
                        var drs = dataTable.AsEnumerable().Where(row => CommonMethod.EqualsIgnoreCase(row["name"]?.ToString() ?? "", x));
                        if (drs != null && drs.Any())
                        {
                            // noid goes through Convert.ToDecimal first so a numeric database
                            // value converts to an int.
                            var noid = drs.First()["noid"] is DBNull ? 0 : Convert.ToInt32(Convert.ToDecimal(drs.First()["noid"]));
                            if (noid > 0)
                            {
                                var bytes = CmdOver.App.GetLargeObject(noid);
                                if (bytes != null)
                                    CommonMethod.WriteBytesByTemp(bytes, pathDll);
                            }
                        }
                    }
                });


                try
                {
                    var drs = dataTable.AsEnumerable().Where(row => CommonMethod.EqualsIgnoreCase((row["name"]?.ToString() ?? ""), NameExeRunning));
                    if (drs == null || !drs.Any())
                        return false;
                    var version_file = drs.First()["version_file"]?.ToString() ?? "";
                    Version dbVersion = new Version(1, 1, 1, 1);
                    try
                    {
                        dbVersion = new Version(version_file);
                    }
                    catch { }

                    Version FinishDevelopVer = new Version(1, 18, 829, 0);
                    Version gasVersion = new Version(CommonVar.VersionExeRunning);

                    if (dbVersion < FinishDevelopVer) return false;
                    // Any mismatch with the running executable's version counts, whether newer or
                    // older.
                    if (dbVersion != gasVersion) return true;

                    // With the main version equal, each module row is checked: a missing local
                    // file means an update, and so does a file version that differs from
                    // version_file. Rows whose versions are empty or fail to parse are skipped.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        var path = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, row["name"]?.ToString() ?? "");
                        if (!CommonMethod.ExistsFile(path))
                            return true;

                        if (((row["version_file"]?.ToString() ?? "") != "") && ((CommonMethod.GetVersionStringFile(path) ?? "") != ""))
                        {
                            try
                            {
                                Version dbFileGasVersion = new Version(row["version_file"]?.ToString() ?? "");
                                Version gasFileVersion = new Version(CommonMethod.GetVersionStringFile(path));

                                if (dbFileGasVersion != gasFileVersion) return true;
                            }
                            catch { }
                        }
                    }
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the method above, this applies no minimum-version cutoff and does not compare the
        /// executable's own version separately. Each row is judged only by EPgApp.IsNeededUpdate.
        /// An empty result means either no connection or no rows.
        /// </summary>
        public static EPgAppUpdate IsUpdateValiableOnPgAppByJson()
        {
            if (IsConnected())
            {
                var dataTable = PgApp.GetPgApp();
                if (dataTable == null || dataTable.Rows.Count == 0)
                    return new EPgAppUpdate();

                new List<string>() { "PELBETOR.UpdaterNet.dll", "Newtonsoft.Json.dll"}.ForEach(x =>
                {
                    var pathDll = CommonMethod.CombinePath(PathDirExeRunning, x);
                    if (!CommonMethod.ExistsFile(pathDll))
                    {
                        var drs = dataTable.AsEnumerable().Where(row => CommonMethod.EqualsIgnoreCase(row["name"]?.ToString() ?? "", x));
                        if (drs != null && drs.Any())
                        {
                            var noid = drs.First()["noid"] is DBNull ? 0 : Convert.ToInt32(Convert.ToDecimal(drs.First()["noid"]));
                            if (noid > 0)
                            {
                                var bytes = CmdOver.App.GetLargeObject(noid);
                                if (bytes != null)
                                    CommonMethod.WriteBytesByTemp(bytes, pathDll);
                            }
                        }
                    }
                });

                return new EPgAppUpdate(dataTable);
            }
            else
                return new EPgAppUpdate();
        }

        public static System.Data.DataTable GetPgApp()
        {
            try
            {
                // Matches the running executable name against the run column case-insensitively,
                // so every row returned belongs to this program.
                var sql = $@" SELECT * FROM public.module WHERE UPPER(run)=UPPER({CommonMethod.ToTPgVar(CommonVar.NameExeRunning)}); ";
                var dt = CmdOver.App.GetDataTable(sql);
                return dt;
            }
            catch (System.Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
                // Callers treat a null result the same as an empty table.
                return null;
            }
        }

        public static Boolean ShowDialogDownload()
        {
            DownloadUpdateDialogActiveUserByPgApp f = new DownloadUpdateDialogActiveUserByPgApp();
            // Application.Run blocks until the form closes, so IsWaitingExist is read only after
            // the dialog finishes.
            Application.Run(f);
            try
            {
                return (f.IsWaitingExist);
            }
            catch
            {
                return (false);
            }
        }

        public static Boolean ShowDialogDownloadByJson(EPgAppUpdate _pgAppUpdate)
        {
            DownloadUpdateDialogActiveUserByPgAppByJson f = new DownloadUpdateDialogActiveUserByPgAppByJson(_pgAppUpdate);
            Application.Run(f);
            try
            {
                return (f.IsWaitingExist);
            }
            catch
            {
                return (false);
            }
        }

        private static string fDirTempDownloaded = "";
        private static string fDirTempGetNoid = "";

        internal static InfoDbPg InfoDbPg
        {
            // The file is read and deserialized again on every access, with no caching. A missing
            // file, empty text or invalid JSON gives a default-constructed InfoDbPg.
            get{

                var json = "";
                if (CommonMethod.ExistsFile(CommonVar.PathInfoDbPg)) {
                    json = File.ReadAllText(CommonVar.PathInfoDbPg); 
                }

                InfoDbPg infoDbPg = new InfoDbPg();
                if (CommonMethod.IsNotEmptyOnGas(json))
                {
                    try
                    {
                        infoDbPg = CommonMethod.DeserializeJson<InfoDbPg>(json);
                    }
                    catch { }
                }
                return infoDbPg;
            }
        }

        public static string VersionPg()
        {
            try
            {
                var versionPg = "";
                try
                {
                    // The inner catch swallows failures, so an error here leaves an empty string
                    // instead of the outer fallback text.
                    versionPg = InfoDbPg.VersionPg;
                }
                catch
                {
                }
                return versionPg;
            }
            catch
            {
                return "EXCEPTION_UNKNOW";
            }

        }

        /// <summary>
        /// Reads InfoDbPg twice, once per field, and joins the two with a hyphen. When both are
        /// empty the result is just "-".
        /// </summary>
        public static string TenBV()
        {
            try
            {
                var mabv = "";
                try
                {
                    mabv = InfoDbPg.Mabvbh;
                }
                catch
                {
                }

                /// tenbv
                var tenbv = "";
                try
                {
                    tenbv = InfoDbPg.Tenbv;
                }
                catch
                {
                }

                return mabv + "-" + tenbv;
            }
            catch
            {
                return "EXCEPTION_UNKNOW";
            }
        }

        public static void SendApplicationInfo()
        {
            try
            {
                // The same invariant-culture timestamp is used on the first line of the report and
                // as the output file name.
                var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                StringBuilder s = new StringBuilder();
                s.Append("Time:" + time);
                s.AppendLine();
                s.Append("TenBV:" + TenBV());
                s.AppendLine();
                s.Append("OSInfo:" + CommonMethod.OSInfo);
                s.AppendLine();
                s.Append("VersionPg:" + VersionPg());
                s.AppendLine();
                s.Append("PathDir:" + CommonVar.PathDirExeRunning);
                s.AppendLine(); s.Append("ApplicationInfo:");
                var arr = new List<string>();
                // Lists every file in all subfolders of the program directory, not only DLLs.
                arr.AddRange(CommonMethod.GetFilesDirectory(CommonVar.PathDirExeRunning, SearchOption.AllDirectories, new string[] { "*.*" }));

                if (arr != null && arr.Any())
                {
                    // Newest files are listed first, so recently replaced modules appear at the
                    // top of the report.
                    arr = arr.OrderByDescending(x => new FileInfo(x).LastWriteTime).ToList();
                    arr.ForEach(x =>
                    {
                        s.AppendLine();
                        var nameFile = CommonMethod.GetFileName(x);
                        var version = CommonMethod.GetVersionStringFile(x);
                        var md5 = CommonMethod.GetMD5Checksum(x);
                        var fileInfo = new FileInfo(x);
                        var lastWriteTime = fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                        // The slice starts one character before the end of PathDirExeRunning, and
                        // the file name is then removed. Example: with a directory of C:\App\ (7
                        // chars) and a file C:\App\sub\a.dll, the slice from index 6 is
                        // \sub\a.dll, which leaves \sub\.
                        var directory = CommonMethod.ReplaceIgnoreCase(x.Substring(CommonVar.PathDirExeRunning.Length - 1, x.Length - CommonVar.PathDirExeRunning.Length + 1), nameFile, "");
                        s.Append($@"   |{nameFile}|{version}|{md5}|{lastWriteTime}|{directory}");
                    });

                }

                // Reports are stored under the folder created for the LogInfo log kind.
                var dirPg = CommonMethod.CreatePathOnGas(v_NameLog.LogInfo);
                string nameFilePg = time + ".info";
                CommonGas.CreateTextFileInFolder(dirPg, nameFilePg, "", s.ToString());
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a missing report never stops the caller.
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
        }
    }

    /// <summary>
    /// Property names match the columns of public.module so that the DataTable-to-JSON round-trip
    /// in EPgAppUpdate fills them by name.
    /// </summary>
    public class EPgApp
    {
        public string module { get; set; }
        public string name { get; set; }
        public string folder { get; set; }
        public string version { get; set; }
        public string version_file { get; set; }
        public decimal? noid { get; set; }
        public string run { get; set; }

        /// <summary>
        /// Returns true when the named file is missing beside the executable, or when both the
        /// stored and local versions are non-empty and parse but differ. A version that fails to
        /// parse yields false.
        /// </summary>
        public bool IsNeededUpdate()
        {
            var path = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, name);
            if (!CommonMethod.ExistsFile(path))
                return true;

            if (((version_file ?? "") != "") && ((CommonMethod.GetVersionStringFile(path) ?? "") != ""))
            {
                try
                {
                    Version dbFileGasVersion = new Version(version_file ?? "");
                    Version gasFileVersion = new Version(CommonMethod.GetVersionStringFile(path));

                    if (dbFileGasVersion != gasFileVersion) return true;
                }
                catch { }
            }
            return false;
        }
    }

    public class EPgAppUpdate
    {
        /// <summary>
        /// Holds only the rows that need updating, never all module rows.
        /// </summary>
        public System.Collections.Generic.List<EPgApp> DsUpdate { get; set; } = new System.Collections.Generic.List<EPgApp>();

        public EPgAppUpdate(System.Data.DataTable dtRow)
        {
            if (dtRow == null || dtRow.Rows.Count == 0)
            {
                DsUpdate = new System.Collections.Generic.List<EPgApp>();
            }
            else
            {
                var lstPgApp = new System.Collections.Generic.List<EPgApp>();
                try
                {
                    // Newtonsoft serializes a DataTable as an array of row objects, which
                    // deserializes straight into the list. On any failure the list stays empty and
                    // DsUpdate is left empty too.
                    var jsonTable = JsonConvert.SerializeObject(dtRow);
                    lstPgApp = JsonConvert.DeserializeObject<System.Collections.Generic.List<EPgApp>>(jsonTable);
                }
                catch { }

                if (lstPgApp != null && lstPgApp.Any())
                {
                    DsUpdate = lstPgApp.Where(x => x.IsNeededUpdate()).ToList();
                }
            }
        }

        public EPgAppUpdate()
        {
            DsUpdate = new System.Collections.Generic.List<EPgApp>();
        }

        /// <summary>
        /// True when at least one module needs updating.
        /// </summary>
        public bool Isupdate
        {
            get
            {
                return DsUpdate.Any();
            }
        }
    }
}
