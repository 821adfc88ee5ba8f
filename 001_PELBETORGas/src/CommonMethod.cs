/*
 * Static helper class for a Windows client that keeps its files current and reports its errors.
 * The download path runs CheckAndDownloadFile, which gets the expected checksum and URL for a file
 * by name, then DownloadFile, which retries DownloadFile_NotcheckMd5 until the MD5 matches. The
 * download goes to a temp file with a random suffix, is unzipped when it starts with the GZip
 * magic bytes, and is copied into place with retrying copy and delete helpers. Exceptions are
 * wrapped with method, argument and assembly details by the LogException overloads. They then go
 * either to Roo.Exe.Utils or, when GetV_KindExeByNamespaceMainExe returns the default value, to a
 * text file created through CommonGas. The class also holds string, path, JSON, process and
 * cleanup helpers, and shares one static Random and the CommonVar settings.
 */
using PELBETOR.UpdaterNet;
using Roo.Exe;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using EGasFile = PELBETOR.UpdaterNet.GasFile;

namespace PELBETOR.Gas
{
    public static class CommonMethod
    {
        /// <summary>
        /// The one source behind every RandomString call. The cast keeps only the low 32 bits of
        /// the tick count as the seed.
        /// </summary>
        private static Random random = new Random((int)DateTime.Now.Ticks);

        /// <summary>
        /// Maps a module key to its executable file name. The dictionary uses the default
        /// case-sensitive comparer, so only the exact key "Admin" finds "HospitalAdmin.exe", and
        /// "admin" does not. One value contains a space, so any command line built from it needs
        /// quoting.
        /// </summary>
        public static Dictionary<string, string> dicModule = new Dictionary<string, string>()
        {
            { "Admin", "HospitalAdmin.exe" },
            { "Medicine", "HospitalMedicine.exe" },
            { "SecondStore", "HospitalSecondStore.exe" },
            { "Register", "Register.exe" },
            { "Prescription", "Prescription.exe" },
            { "Printer", "HospitalPrinter.exe" },
            { "Reports", "Reports.exe" },
            { "Treatment", "Treatment.exe" },
            { "Fees", "Fees.exe" },
            { "Diagnose", "Diagnose.exe" },
            { "Laboratory", "Laboratory.exe" },
            { "Equipment", "HospitalEquipment.exe" },
            { "HRM", "HRM.exe" },
            { "Nutrition", "Hospital Nutrition.exe" },
            { "Surgery", "Surgery.exe" },
            { "Guidelines", "Guidelines.exe" },
            { "Services", "HospitalServices.exe" }
        };

        /// <summary>
        /// CheckAliveUrl returns true only when a request to the address gets a response. A
        /// malformed address, a refused connection and an error status all end in the catch and
        /// give false. CleanLog uses it to choose between uploading logs and deleting them locally.
        /// </summary>
        public static bool CheckAliveUrl(string url)
        {
            try
            {
                // The Uri constructor throws on relative or malformed text, so those inputs go to
                // the false branch before any network request.
                Uri uri = new Uri(url);
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                // HttpWebRequest.GetResponse throws a WebException for error statuses such as 404
                // or 500, so reaching this block means the server answered with success. The using
                // block disposes the response at once and frees the connection.
                using (httpWebRequest.GetResponse() as HttpWebResponse)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// CheckIsUrl only checks that the text parses as an absolute URI of any scheme. A rooted
        /// Windows path such as C:\App\a.dll also parses, as a file URI, and passes. A bare name
        /// such as a.dll fails.
        /// </summary>
        public static bool CheckIsUrl(string urlString)
        {
            try
            {
                Uri uri = null;
                if (!Uri.TryCreate(urlString, UriKind.Absolute, out uri) || null == uri)
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the file's MD5 as 32 uppercase hex characters. BitConverter yields "AB-CD-..."
        /// and the dashes are removed. It returns "" for an empty path, a missing file or any read
        /// error, so callers have to treat "" as "no hash" and not as a real value.
        /// </summary>
        public static string GetMD5Checksum(this string pathFile)
        {
            try
            {
                if ((pathFile ?? "") == "" || !File.Exists(pathFile))
                    return "";
                using (MD5 md5 = MD5.Create())
                {
                    using (FileStream fileStream = File.OpenRead(pathFile))
                    {
                        return BitConverter.ToString(md5.ComputeHash(fileStream)).Replace("-", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Downloads text as UTF-8. It returns "" both for a null or empty URL and for any network
        /// error, so an empty reply body cannot be told apart from a failure.
        /// </summary>
        public static string DownloadString(string url)
        {
            try
            {
                if ((url ?? "") == "")
                    return "";
                using (WebClient webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    return webClient.DownloadString(url);
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Posts jsonString as a UTF-8 body and returns the response text. Unlike DownloadString,
        /// it rethrows every failure, including error statuses that GetResponse raises.
        /// </summary>
        public static string DownloadStringByJsonPost(string url, string jsonString)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                httpWebRequest.Accept = "application/json";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                byte[] bytes = new UTF8Encoding().GetBytes(jsonString);
                // The request stream has to be written and closed before GetResponse is called.
                // Otherwise the body is incomplete when the request is sent.
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                using (Stream responseStream = httpWebRequest.GetResponse().GetResponseStream())
                    return new StreamReader(responseStream).ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the file's raw bytes as the POST body under a JSON content type. The bytes are not
        /// checked or re-encoded, so the file must already hold the JSON the server expects. Read
        /// and network errors are rethrown.
        /// </summary>
        public static string UploadByJsonPost(string url, string pathFile)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(url));
                httpWebRequest.Accept = "application/json";
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                byte[] bytes = File.ReadAllBytes(pathFile);
                Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(bytes, 0, bytes.Length);
                requestStream.Close();
                using (Stream responseStream = httpWebRequest.GetResponse().GetResponseStream())
                    return new StreamReader(responseStream).ReadToEnd();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a multipart/form-data POST by hand. Each name/value pair in nvc becomes a form
        /// part, the file follows as the last part, and a closing delimiter ends the body. Errors
        /// while building the body propagate. Errors from GetResponse are only written to the
        /// console, and the server reply is printed there too, so callers get no result.
        /// </summary>
        public static void HttpUploadFile(
          string url,
          string file,
          string paramName,
          string contentType,
          NameValueCollection nvc)
        {
            // The boundary is a run of dashes followed by the current tick count in lowercase hex.
            // It changes on each call, so it is unlikely to appear inside the file content.
            string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // Each part starts with CRLF, "--", the boundary and CRLF. The leading CRLF also ends
            // the content of the part before it.
            byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            httpWebRequest.Credentials = CredentialCache.DefaultCredentials;
            Stream requestStream = httpWebRequest.GetRequestStream();
            string format1 = "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}";
            // nvc must not be null, because enumerating its Keys would throw before the file part
            // is written.
            foreach (string key in nvc.Keys)
            {
                requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                string formItem = string.Format(format1, key, nvc[key]);
                byte[] formItemBytes = Encoding.UTF8.GetBytes(formItem);
                requestStream.Write(formItemBytes, 0, formItemBytes.Length);
            }
            requestStream.Write(boundaryBytes, 0, boundaryBytes.Length);
            string format2 = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}\r\n\r\n";
            // The filename attribute carries the whole path passed in file, not just its name.
            string header = string.Format(format2, paramName, file, contentType);
            byte[] headerBytes = Encoding.UTF8.GetBytes(header);
            requestStream.Write(headerBytes, 0, headerBytes.Length);
            FileStream fileStream = new FileStream(file, FileMode.Open, FileAccess.Read);
            try
            {
                byte[] buffer = new byte[4096];
                // Streams the file in 4096-byte chunks until Read returns 0, so a large file is
                // never held in memory at once.
                while (true)
                {
                    int count;
                    if ((count = fileStream.Read(buffer, 0, buffer.Length)) != 0)
                        requestStream.Write(buffer, 0, count);
                    else
                        break;
                }
            }
            finally
            {
                fileStream.Close();
            }
            // The closing delimiter is the boundary followed by "--", which tells the server that
            // no more parts follow.
            byte[] trailerBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
            requestStream.Write(trailerBytes, 0, trailerBytes.Length);
            requestStream.Close();
            // webResponse starts as null so the catch can tell whether a response was obtained
            // before the failure.
            WebResponse webResponse = null;
            try
            {
                webResponse = httpWebRequest.GetResponse();
                Stream responseStream = webResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(responseStream);
                Console.WriteLine(string.Format("File uploaded, server response is: {0}", streamReader.ReadToEnd()));
                webResponse.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(string.Format("Error uploading file: {0}", ex.ToString()));
                if (webResponse == null)
                    return;
                webResponse.Close();
                webResponse = null;
            }
            finally
            {
                httpWebRequest = null;
            }
        }

        /// <summary>
        /// Returns pathDir when the directory exists or is created. If creation fails,
        /// CheckQuyenThuMuc shows a blocking warning dialog and the method returns "". Most callers
        /// here ignore the result and rely on later file operations failing instead.
        /// </summary>
        public static string CreateDirAndWarnForce(string pathDir)
        {
            if (!Directory.Exists(pathDir))
            {
                try
                {
                    Directory.CreateDirectory(pathDir);
                }
                catch (Exception ex)
                {
                    CheckQuyenThuMuc(pathDir);
                    return "";
                }
            }
            return pathDir;
        }

        /// <summary>
        /// Downloads url into a random temp file next to pathFile, unzips it in place if it is
        /// GZip, copies it over pathFile and deletes the temp. A failed final copy is swallowed, so
        /// the method can return pathFile while the old content stays. DownloadFile therefore
        /// checks the hash afterwards. It returns "" for bad input or any other error.
        /// </summary>
        private static string DownloadFile_NotcheckMd5(string url, string pathFile)
        {
            try
            {
                if ((url ?? "") == "" || !CheckIsUrl(url))
                    return "";
                if ((pathFile ?? "") == "")
                    return "";
                string directoryName = Path.GetDirectoryName(pathFile);
                CommonMethod.CreateDirAndWarnForce(directoryName);
                // For example, pathFile C:\App\a.dll becomes
                // C:\App\a.dll.QWERTYUIOP..gasdownloaded, with ten random uppercase letters. When
                // DownloadFile calls this, pathFile is already such a temp name, so the suffix
                // appears twice.
                string pathTemp = pathFile + "." + CommonMethod.RandomString(10) + "..gasdownloaded";
                using (WebClient webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.DownloadFile(url, pathTemp);
                }
                // GZip is detected from the first two bytes only. The content is unzipped to a
                // system temp file and then copied back over the downloaded temp.
                if (IsGZipFile(pathTemp))
                {
                    try
                    {
                        string pathDest = Decompress(new FileInfo(pathTemp), Path.GetTempFileName());
                        // The downloaded temp is replaced only when Decompress returned a path and
                        // the compressed file was deleted. If Decompress fails it returns "", and
                        // the compressed bytes are copied to pathFile unchanged.
                        if (IsNotEmptyOnGas(pathDest)
                            && FileDeleteTry(pathTemp, 1, 2))
                        {
                            File.Copy(pathDest, pathTemp, true);
                            FileDeleteTry(pathDest, 1, 2);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
                if (File.Exists(pathTemp))
                {
                    try
                    {
                        try
                        {
                            // A failed copy is ignored here. The finally block still deletes the
                            // temp, and the method still returns pathFile.
                            File.Copy(pathTemp, pathFile, true);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    finally
                    {
                        File.Delete(pathTemp);
                    }
                }
                return pathFile;
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Same download-to-temp-then-copy flow as DownloadFile_NotcheckMd5, but with a different
        /// temp suffix, no GZip handling and no checksum. A failed final copy returns "" after the
        /// finally block deletes the temp.
        /// </summary>
        public static string DownloadFileCommon(string url, string pathFile)
        {
            try
            {
                if ((url ?? "") == "" || !CheckIsUrl(url))
                    return "";
                if ((pathFile ?? "") == "")
                    return "";
                string directoryName = Path.GetDirectoryName(pathFile);
                CommonMethod.CreateDirAndWarnForce(directoryName);
                string pathTemp = pathFile + "." + CommonMethod.RandomString(10) + "..commondownloaded";
                using (WebClient webClient = new WebClient())
                {
                    webClient.Encoding = Encoding.UTF8;
                    webClient.DownloadFile(url, pathTemp);
                }                
                if (File.Exists(pathTemp))
                {
                    try
                    {
                        try
                        {
                            File.Copy(pathTemp, pathFile, true);
                        }
                        catch (Exception ex)
                        { return ""; }
                    }
                    finally
                    {
                        File.Delete(pathTemp);
                    }
                }
                return pathFile;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Downloads gasFile.downloadUrl and installs it at pathFile only when the MD5 of the
        /// download matches gasFile.md5Checksum, ignoring case. It returns pathFile on success and
        /// "" when all six attempts mismatch or the final copy fails. The temp file is always
        /// removed. Unexpected errors are logged with gasFile and pathFile and rethrown as a
        /// wrapped exception.
        /// </summary>
        public static string DownloadFile(EGasFile gasFile, string pathFile)
        {
            try
            {
                if (gasFile == null)
                    return "";
                if ((pathFile ?? "") == "")
                    return "";
                string pathTemp = pathFile + "." + CommonMethod.RandomString(10) + "..gasdownloaded";
                try
                {
                    // The six attempts run back to back with no delay. A download error and a hash
                    // mismatch both simply lead to the next attempt.
                    for (int index = 0; index < 6; ++index)
                    {
                        string filePath = DownloadFile_NotcheckMd5(gasFile.downloadUrl, pathTemp);
                        string md5Downloaded = GetMD5Checksum(filePath);
                        // The non-empty check matters because EqualsIgnoreCase treats null and ""
                        // as equal. Without it, a failed download with an empty hash would match
                        // an empty expected checksum.
                        if (md5Downloaded.IsNotEmptyOnGas() && EqualsIgnoreCase(md5Downloaded, gasFile.md5Checksum))
                        {
                            // FileCopyToTryOverwrite(pathFile, 1, 2) makes up to three copy
                            // attempts one second apart. If all fail the method returns "" at once
                            // and does not download again.
                            if (filePath.FileCopyToTryOverwrite(pathFile, 1, 2))
                                return pathFile;
                            return "";
                        }
                    }
                    return "";
                }
                finally
                {
                    // The same temp name is reused for every attempt, and DownloadFile_NotcheckMd5
                    // overwrites it each time, so one delete here is enough.
                    FileDeleteTry(pathTemp, 1, 2);
                }
            }
            catch (Exception ex)
            {
                // new StackFrame().GetMethod() resolves to DownloadFile itself, so the wrapper
                // names this method and pairs the two values with its two parameters.
                throw LogException(ex, new StackFrame().GetMethod(), gasFile, pathFile);
            }
        }

        /// <summary>
        /// Returns default(T) for any parse error, which is null for reference types and lists.
        /// Callers such as FindGasFileInApplicationExe therefore treat null as a failed parse.
        /// </summary>
        public static T DeserializeJson<T>(string jsonOfT)
        {
            try
            {
                return new JavaScriptSerializer().Deserialize<T>(jsonOfT);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }

        /// <summary>
        /// A null object gives "". A value whose runtime type is exactly System.Data.DataTable goes
        /// to SerializeJsonDatatable. Classes derived from DataTable fail that exact name test and
        /// take the generic serializer path. Failures are logged with the object and return "".
        /// </summary>
        public static string SerializeJson(object objOfT)
        {
            try
            {
                if (objOfT == null)
                    return "";
                if (EqualsIgnoreCase(objOfT.GetType().ToString(), "System.Data.DataTable"))
                    return SerializeJsonDatatable((DataTable)objOfT);
                JavaScriptSerializer serializer = new JavaScriptSerializer()
                {
                    MaxJsonLength = int.MaxValue
                };
                return serializer.Serialize(objOfT);
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod(), objOfT);
                return "";
            }
        }

        /// <summary>
        /// Turns each row into a dictionary of column name to cell value and serializes the list as
        /// a JSON array. For example, columns Id and Name with one row 1 and "A" give
        /// [{"Id":1,"Name":"A"}]. A null or empty table gives "", not "[]".
        /// </summary>
        public static string SerializeJsonDatatable(this DataTable table)
        {
            try
            {
                if (table == null)
                    return "";
                if (table.Rows.Count == 0)
                    return "";
                JavaScriptSerializer serializer = new JavaScriptSerializer()
                {
                    MaxJsonLength = int.MaxValue
                };
                IEnumerable<DataColumn> columns = table.Columns.Cast<DataColumn>();
                // The column sequence is captured once and reused for every row, so all objects in
                // the array have the same keys in column order.
                System.Func<DataRow, Dictionary<string, object>> selector = row => columns.ToDictionary((Func<DataColumn, string>)(col => col.ColumnName), (Func<DataColumn, object>)(col => row[col]));
                return serializer.Serialize(table.Rows.Cast<DataRow>().Select(selector).ToList());
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
                return "";
            }
        }


        /// <summary>
        /// Prints one console line in the form [yyyyMMdd HH:mm:ss][name:value]. The timestamp uses
        /// the invariant culture, and a null value prints as the word null.
        /// </summary>
        public static void WriteLine(string variable, object value)
        {
            Console.WriteLine(string.Format("[{0}][{1}:{2}]", DateTime.Now.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture), variable, value == null ? "null" : value.ToString()));
        }

        /// <summary>
        /// Checks that the directory is writable by writing a marker file and deleting it again. If
        /// the delete fails the result is still true, since writing worked. If the write fails, a
        /// modal warning with the path is shown, a help page is opened through the shell, and the
        /// result is false.
        /// </summary>
        public static bool CheckQuyenThuMuc(string pathDir)
        {
            try
            {
                string path = Path.Combine(pathDir, "QuyenThuMuc.txt");
                File.WriteAllText(path, "Thử truy cập thư mục");
                if (File.Exists(path))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Không đủ quyền truy cập vào thư mục cài đặt.\n" + pathDir + "\nVui lòng cấp quyền truy cập vào thư mục này.", "Cảnh báo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Process.Start("https://help.example/folder-permission-guide");
                return false;
            }
        }

        /// <summary>
        /// Starts pathFile through cmd "start" using an elevation helper executable kept in the
        /// system temp folder. CheckAndDownloadFile fetches or updates that helper by name. On
        /// Windows major version 6 or later, the helper runs the command with -wait4exit and -noui.
        /// Earlier systems run cmd hidden and wait for it. All errors are swallowed.
        /// </summary>
        public static void RunFileElevateAdmin(string pathFile)
        {
            try
            {
                pathFile = string.Format("\"{0}\"", pathFile);
                // The empty "" after start is the window title. Without it, start would take the
                // quoted path as the title and launch nothing.
                string command = string.Format("cmd.exe /c start \"\" {0} ", pathFile);
                // The helper name depends on OS bitness, giving an _x64_ or an _x32_ file.
                string nameFile = string.Format("Elevate_x{0}_v1.1.0.1349.exe", Environment.Is64BitOperatingSystem ? "64" : "32");
                // CheckAndDownloadFile returns the path even when nothing was downloaded, so the
                // next line has to check that the file exists.
                string pathElevate = CheckAndDownloadFile(CombinePath(Path.GetTempPath(), new string[] { nameFile }), null);
                if (!File.Exists(pathElevate))
                    return;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    string arguments = string.Format("-wait4exit -noui {0}", command);
                    string fileName = ToQuotePathForce(pathElevate);
                    Process.Start(fileName, arguments);
                }
                else
                {
                    ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
                    processStartInfo.Arguments = "/c " + command;
                    processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processStartInfo.UseShellExecute = false;
                    processStartInfo.CreateNoWindow = true;
                    Process process = new Process();
                    process.StartInfo = processStartInfo;
                    process.Start();
                    process.WaitForExit();
                    process.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Starts pPathFile hidden through cmd /c, with the path wrapped in two pairs of quotes
        /// inside the command. Close only releases the handle, so the call returns without waiting,
        /// and any exit code is lost.
        /// </summary>
        private static void RunExeHidden_Bo(string pPathFile, string pArguments)
        {
            ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd.exe");
            processStartInfo.Arguments = ToTFormat("/c \"\"{0}\"\" {1}", pPathFile, pArguments);
            processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            processStartInfo.UseShellExecute = false;
            processStartInfo.CreateNoWindow = true;
            Process process = new Process();
            process.StartInfo = processStartInfo;
            process.Start();
            process.Close();
        }

        /// <summary>
        /// Starts pPathFile hidden and directly, without the shell, and returns at once. If the
        /// start fails, the method logs the error and kills processes running from that path. It
        /// then refreshes the file through CheckAndDownloadFile and starts it again if it exists. A
        /// second failure is wrapped twice, logged and thrown.
        /// </summary>
        public static void RunExeHiddenDirectFile(string pPathFile, string pArguments)
        {
            try
            {
                ProcessStartInfo processStartInfo = new ProcessStartInfo(pPathFile);
                processStartInfo.Arguments = pArguments;
                processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                processStartInfo.UseShellExecute = false;
                processStartInfo.CreateNoWindow = true;
                Process process = new Process();
                process.StartInfo = processStartInfo;
                process.Start();
                process.Close();
            }
            catch (Exception ex1)
            {
                CommonMethod.LogException(ex1);
                // The argument order here is pathFile, numberTry, secondsTimeout. FileDeleteTry
                // and FileCopyToTryOverwrite take secondsTimeout before numberTry.
                CommonMethod.TryKillProcessByPathFile(pPathFile, 2, 2);
                try
                {
                    CommonMethod.CheckAndDownloadFile(pPathFile, null);
                    if (CommonMethod.ExistsFile(pPathFile))
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo(pPathFile);
                        processStartInfo.Arguments = pArguments;
                        processStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        processStartInfo.UseShellExecute = false;
                        processStartInfo.CreateNoWindow = true;
                        Process process = new Process();
                        process.StartInfo = processStartInfo;
                        process.Start();
                        process.Close();
                    }
                    // The original start failure is logged a second time here, after the recovery
                    // attempt, whether or not the file existed.
                    CommonMethod.LogException(ex1);
                }
                catch (Exception ex)
                {                    
                    Exception innerEx = new Exception(ToTFormat("Try download {0}", pPathFile), ex);
                    Exception outerEx = new Exception(ToTFormat("Try download {0}", pPathFile), innerEx);
                    throw CommonMethod.LogException(outerEx, new StackFrame().GetMethod());
                }
            }
        }

        /// <summary>
        /// Adds a quote only on a side that lacks one. So a b becomes "a b", a value already in
        /// quotes is returned unchanged, and null or "" gives "".
        /// </summary>
        private static string ToQuotePathForce(string text)
        {
            try
            {
                if ((text ?? "") == "")
                    return "";
                if (!text.StartsWith("\""))
                    text = "\"" + text;
                if (!text.EndsWith("\""))
                    text += "\"";
                return text;
            }
            catch (Exception ex)
            {
                return text;
            }
        }

        /// <summary>
        /// Each character is floor(26 × NextDouble + 65). NextDouble lies in [0,1), so the codes
        /// run from 65 to 90, which are the letters A to Z. For example, 0.5 gives 78, which is N.
        /// A size of 0 gives "".
        /// </summary>
        public static string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            for (int index = 0; index < size; ++index)
            {
                char ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26.0 * CommonMethod.random.NextDouble() + 65.0)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Base64 of the UTF-8 bytes. A null input throws from Encoding.GetBytes.
        /// </summary>
        public static string ToTBase64Encode(this string plainText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses ToTBase64Encode. Text that is not valid Base64 throws a FormatException.
        /// </summary>
        public static string ToTBase64Decode(this string base64EncodedData)
        {
            byte[] bytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// Null becomes "". ToUpper uses the current culture, so every ...IgnoreCase helper below
        /// compares under the machine's culture rules.
        /// </summary>
        public static string ToTUpper(this string input)
        {
            return (input ?? "").ToUpper();
        }

        /// <summary>
        /// A thin wrapper over string.Format. A placeholder index with no matching argument throws
        /// a FormatException to the caller.
        /// </summary>
        public static string ToTFormat(this string text, params object[] argsObject)
        {
            try
            {
                return string.Format(text, argsObject);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a single-quoted SQL literal and doubles any embedded quote. For example, O'Neil
        /// becomes 'O''Neil', and both null and "" become ''.
        /// </summary>
        public static string ToTPgVar(this string text)
        {
            try
            {
                if (text == null || text == string.Empty)
                    return "''";
                return "'" + text.Replace("'", "''") + "'";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Both sides are mapped from null to "" before upper-casing, so null equals "" and null
        /// equals null.
        /// </summary>
        public static bool EqualsIgnoreCase(this string input, string compare)
        {
            return (input ?? "").ToUpper().Equals((compare ?? "").ToUpper());
        }

        /// <summary>
        /// An empty or null compare value always gives true, because every string contains "".
        /// </summary>
        public static bool ContainsIgnoreCase(this string input, string compare)
        {
            return (input ?? "").ToUpper().Contains((compare ?? "").ToUpper());
        }

        /// <summary>
        /// True only when input contains every term, ignoring case. It stops at the first miss: for
        /// "Abc" with the terms "a" and "z", the loop ends false at "z". No terms at all gives
        /// true.
        /// </summary>
        public static bool ContainsIgnoreCaseByAnd(this string input, params string[] argsCompare)
        {
            if (argsCompare == null || argsCompare.Length == 0)
                return true;
            bool flag = true;
            foreach (string compare in argsCompare)
            {
                flag = flag && input.ContainsIgnoreCase(compare);
                if (!flag)
                    break;
            }
            return flag;
        }

        /// <summary>
        /// True when input contains any term, and it stops at the first hit. Unlike a plain OR, an
        /// empty or null term list gives true.
        /// </summary>
        public static bool ContainsIgnoreCaseByOr(this string input, params string[] argsCompare)
        {
            if (argsCompare == null || argsCompare.Length == 0)
                return true;
            bool flag = false;
            foreach (string compare in argsCompare)
            {
                flag = flag || input.ContainsIgnoreCase(compare);
                if (flag)
                    break;
            }
            return flag;
        }

        /// <summary>
        /// Null and "" count as empty. Whitespace does not.
        /// </summary>
        public static bool IsEmptyOnGas(this string input)
        {
            return (input ?? "") == "";
        }

        public static bool IsNotEmptyOnGas(this string input)
        {
            return (input ?? "") != "";
        }

        /// <summary>
        /// Case-insensitive replace through Regex with an escaped pattern, so characters such as .
        /// or * in pattern match literally. For example, ("Hello WORLD", "world", "there") gives
        /// "Hello there". The replacement goes to Regex.Replace unchanged, so a $ sequence in it
        /// acts as a substitution token. Null arguments are treated as "".
        /// </summary>
        public static string ReplaceIgnoreCase(
          this string input,
          string pattern,
          string replacement)
        {
            input = input ?? "";
            pattern = pattern ?? "";
            replacement = replacement ?? "";
            if (!input.ToTUpper().Contains(pattern.ToTUpper()))
                return input;
            // "" is contained in every string, so an empty pattern passes the check above. This
            // return stops it from reaching Regex.Replace.
            if (pattern == "")
                return input;
            return Regex.Replace(input, Regex.Escape(pattern), replacement, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns "" when Path.GetFileName throws on invalid path characters. A null path gives
        /// null, not "".
        /// </summary>
        public static string GetFileName(this string path)
        {
            try
            {
                return Path.GetFileName(path);
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Path.GetDirectoryName returns null for a root such as C:\ and for null input. So callers
        /// like FileCopyToTryOverwrite can receive null here as well as "".
        /// </summary>
        public static string GetDirectoryName(this string path)
        {
            try
            {
                return Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Joins the parts with Path.Combine. For example, ("C:\App", "Bin") gives C:\App\Bin. An
        /// empty base gives "" even when parts are given, and a later rooted part replaces
        /// everything before it. A null part throws from Path.Combine.
        /// </summary>
        public static string CombinePath(this string path, params string[] combinePaths)
        {
            if ((path ?? "") == "")
                return "";
            if (combinePaths == null || combinePaths.Length == 0)
                return path;
            List<string> stringList = new List<string>()
      {
        path
      };
            stringList.AddRange((IEnumerable<string>)combinePaths);
            return Path.Combine(stringList.ToArray());
        }

        /// <summary>
        /// False for null, "", a missing file or any error, so it can be used on unchecked input.
        /// </summary>
        public static bool ExistsFile(this string path)
        {
            try
            {
                if ((path ?? "") == "")
                    return false;
                return File.Exists(path);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool ExistsDirectory(this string path)
        {
            try
            {
                if ((path ?? "") == "")
                    return false;
                return Directory.Exists(path);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when there is nothing to delete. The delete is recursive, and it returns
        /// false when it fails, for example because a file inside is locked.
        /// </summary>
        public static bool DirectoryDeleteForce(this string path)
        {
            try
            {
                if ((path ?? "") == "")
                    return true;
                if (!path.ExistsDirectory())
                    return true;
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false for an empty path and true when the directory already exists or is
        /// created.
        /// </summary>
        public static bool DirectoryCreateForce(this string path)
        {
            try
            {
                if ((path ?? "") == "")
                    return false;
                if (path.ExistsDirectory())
                    return true;
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Copies with overwrite after making sure the destination folder exists. One immediate
        /// attempt is followed by up to numberTry retries, each after secondsTimeout seconds. For
        /// example, (1, 2) tries at about 0, 1 and 2 seconds. A missing source or an empty
        /// destination returns false without trying.
        /// </summary>
        public static bool FileCopyToTryOverwrite(
          this string sourceFile,
          string destFile,
          int secondsTimeout,
          int numberTry)
        {
            if (!sourceFile.ExistsFile())
                return false;
            if ((destFile ?? "") == "")
                return false;
            if (!destFile.GetDirectoryName().ExistsDirectory())
                CommonMethod.CreateDirAndWarnForce(destFile.GetDirectoryName());
            try
            {
                File.Copy(sourceFile, destFile, true);
                return true;
            }
            catch (Exception ex)
            {
                int index;
                for (index = 0; index < numberTry; ++index)
                {
                    // secondsTimeout must not be negative, because Thread.Sleep rejects negative
                    // values such as -1000. That exception would be thrown from inside this catch.
                    Thread.Sleep(secondsTimeout * 1000);
                    try
                    {
                        File.Copy(sourceFile, destFile, true);
                        index = int.MaxValue;
                        return true;
                    }
                    catch (Exception ex1)
                    {
                    }
                }
                // Success always returns from inside the loop, so reaching this line means every
                // retry failed. The index then equals numberTry and the result is false.
                return index == int.MaxValue;
            }
        }

        /// <summary>
        /// Same retry pattern as FileCopyToTryOverwrite. A path that is empty or already missing
        /// counts as deleted and gives true.
        /// </summary>
        public static bool FileDeleteTry(this string sourceFile, int secondsTimeout, int numberTry)
        {
            if (!sourceFile.ExistsFile())
                return true;
            try
            {
                File.Delete(sourceFile);
                return true;
            }
            catch (Exception ex)
            {
                int index;
                for (index = 0; index < numberTry; ++index)
                {
                    Thread.Sleep(secondsTimeout * 1000);
                    try
                    {
                        File.Delete(sourceFile);
                        index = int.MaxValue;
                        return true;
                    }
                    catch (Exception ex1)
                    {
                    }
                }
                return index == int.MaxValue;
            }
        }

        /// <summary>
        /// Maps rows to T by a JSON round trip: the table becomes an array of column-to-value
        /// objects, and JavaScriptSerializer fills the matching properties of T. A null table gives
        /// null and an empty table gives an empty list. A failed deserialize also gives null,
        /// because DeserializeJson swallows it.
        /// </summary>
        public static List<T> ToListEntityOnGas<T>(this DataTable datatable) where T : new()
        {
            try
            {
                if (datatable == null)
                    return null;
                if (datatable != null && datatable.Rows.Count.Equals(0))
                    return new List<T>();
                string jsonOfT = datatable.SerializeJsonDatatable();
                return CommonMethod.DeserializeJson<List<T>>(jsonOfT);
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod(), datatable);
            }
        }

        /// <summary>
        /// CopyToDataTable builds a one-row table with the row's schema, so a single row goes
        /// through the same JSON mapping. The result is the first entity, or default(T) when
        /// mapping gives nothing.
        /// </summary>
        public static T ToNewEntityOnGas<T>(this DataRow row) where T : new()
        {
            try
            {
                List<T> entityOnGas = new[] { row }.CopyToDataTable().ToListEntityOnGas<T>();
                if (entityOnGas != null && entityOnGas.Any<T>())
                    return Enumerable.First<T>((IEnumerable<T>)entityOnGas);
                return default(T);
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod(), row);
            }
        }

        /// <summary>
        /// Asks the service at CommonVar.Url for the metadata of nameExe with a GET to
        /// Url?name=nameExe. For example, Fees.exe gives &lt;Url&gt;?name=Fees.exe. The name is
        /// appended without URL encoding. It returns null when no URL is set, the reply is empty,
        /// or parsing fails.
        /// </summary>
        public static EGasFile FindGasFileInApplicationExe(string nameExe)
        {
            try
            {
                string url = CommonVar.Url;
                if ((url ?? "") == "")
                    return null;
                string jsonOfT = CommonMethod.DownloadString(url + "?name=" + nameExe);
                if ((jsonOfT ?? "") != "")
                {
                    EGasFile gasFile = null;
                    try
                    {
                        gasFile = CommonMethod.DeserializeJson<EGasFile>(jsonOfT);
                    }
                    catch (Exception ex)
                    {
                    }
                    return gasFile;
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// Makes sure path holds the version described by the remote metadata. When gasFile is
        /// null, .exe files are looked up through the service URL and other files in the
        /// HosAllReferencesDll folder through CommonGas. A mismatch, including a missing local file
        /// whose hash is "", triggers DownloadFile. Download errors are swallowed, so the path
        /// comes back whether or not the file was updated.
        /// </summary>
        public static string CheckAndDownloadFile(string path, EGasFile gasFile)
        {
            try
            {
                if ((path ?? "") == "")
                    return "";
                string fileName = path.GetFileName();
                if (gasFile == null)
                {
                    string extension = Path.GetExtension(path);
                    // Path.GetExtension includes the dot, so ".exe" is the form that normally
                    // matches.
                    if (extension.EqualsIgnoreCase(".exe") || extension.EqualsIgnoreCase("exe"))
                        gasFile = FindGasFileInApplicationExe(fileName);
                    else
                    {
                        try
                        {
                            gasFile = CommonGas.GetFileInFolder(fileName, v_GasFolder.HosAllReferencesDll);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }                    
                if (gasFile != null
                    && gasFile.md5Checksum.ToTUpper() != path.GetMD5Checksum().ToTUpper())
                {
                    if (!gasFile.md5Checksum.EqualsIgnoreCase(path.GetMD5Checksum()))
                    {
                        try
                        {
                            CommonMethod.DownloadFile(gasFile, path);
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                    if (File.Exists(path))
                        return path;
                }
                return path;
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod(), path);
            }
        }

        public static string CheckVersionAndDownloadFile(string path, Version versionMin)
        {
            try
            {
                bool flag = false;
                if (!path.ExistsFile())
                    flag = true;
                if (path.ExistsFile())
                {
                    try
                    {
                        Version version = new Version(path.GetVersionStringFile());
                        if (version >= versionMin)
                            flag = false;
                        else
                            flag = true;
                    }
                    catch (Exception ex)
                    {
                        flag = true;
                    }
                }
                if (!flag)
                    return path;
                return CommonMethod.CheckAndDownloadFile(path, null);
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
        }

        /// <summary>
        /// Environment.Exit ends the process, so Application.Exit only runs if Exit throws.
        /// </summary>
        public static void CloseApplication()
        {
            try
            {
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
            }
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes the bytes into a new random five-letter folder under the system temp path, copies
        /// them over pathFile, then deletes the temp file, leaving the folder. It returns pathFile,
        /// or "" when the temp folder could not be created. Write and copy errors propagate.
        /// </summary>
        public static string WriteBytesByTemp(byte[] byteFile, string pathFile)
        {
            try
            {
                string fileName = Path.GetFileName(pathFile);
                string dirTemp = Path.Combine(Path.GetTempPath(), RandomString(5));
                CreateDirAndWarnForce(dirTemp);
                CreateDirAndWarnForce(pathFile.GetDirectoryName());
                if (Directory.Exists(dirTemp))
                {
                    string pathTemp = Path.Combine(dirTemp, fileName);
                    File.WriteAllBytes(pathTemp, byteFile);
                    if (File.Exists(pathTemp))
                    {
                        try
                        {
                            File.Copy(pathTemp, pathFile, true);
                            return pathFile;
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            File.Delete(pathTemp);
                        }
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns "" for a missing file. FileVersionInfo.FileVersion is null when the file has no
        /// version resource, so callers can get null as well as "".
        /// </summary>
        public static string GetVersionStringFile(this string pathFile)
        {
            try
            {
                if (!File.Exists(pathFile))
                    return "";
                return FileVersionInfo.GetVersionInfo(pathFile).FileVersion;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the bytes as an assembly into the current AppDomain to read its version. The
        /// assembly stays loaded for the life of the domain. Bytes that are not a loadable assembly
        /// give "".
        /// </summary>
        public static string GetVersion(this byte[] arrbyte)
        {
            if (arrbyte == null)
                return "";
            try
            {
                return Assembly.Load(arrbyte).GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        /// <summary>
        /// Writes &lt;name&gt;.gz next to the file unless the file is hidden or already ends in
        /// .gz. An existing .gz of that name is overwritten by File.Create.
        /// </summary>
        public static void Compress(FileInfo fileToCompress)
        {
            using (FileStream originalFileStream = fileToCompress.OpenRead())
            {
                if ((File.GetAttributes(fileToCompress.FullName) & FileAttributes.Hidden) != FileAttributes.Hidden
                    & fileToCompress.Extension != ".gz")
                {
                    using (FileStream compressedFileStream = File.Create(fileToCompress.FullName + ".gz"))
                    {
                        using (GZipStream gzipStream = new GZipStream(compressedFileStream, CompressionMode.Compress))
                        {
                            originalFileStream.CopyTo(gzipStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unzips the whole stream into pathDest and overwrites it. On failure the error is logged
        /// and "" is returned, which DownloadFile_NotcheckMd5 uses to keep the compressed file.
        /// </summary>
        public static string Decompress(FileInfo fileToDecompress, string pathDest)
        {
            try
            {
                using (FileStream compressedFileStream = fileToDecompress.OpenRead())
                {
                    using (FileStream decompressedFileStream = File.Create(pathDest))
                    {
                        using (GZipStream gzipStream = new GZipStream(compressedFileStream, CompressionMode.Decompress))
                        {
                            gzipStream.CopyTo(decompressedFileStream);
                        }
                    }
                }
                return pathDest;
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex);
                return "";
            }
        }

        /// <summary>
        /// Checks for the two GZip magic bytes, 0x1F and 0x8B. A null array throws.
        /// </summary>
        public static bool IsGZipHeader(byte[] arr)
        {
            return arr.Length >= 2 && arr[0] == 31 && arr[1] == 139;
        }

        /// <summary>
        /// The whole file is read into memory before the two-byte check. A missing file gives
        /// false.
        /// </summary>
        public static bool IsGZipFile(string pathFile)
        {
            if (pathFile.ExistsFile())
                return IsGZipHeader(File.ReadAllBytes(pathFile));
            return false;
        }

        public static string GetMethodInfo(MethodBase method)
        {
            if (method != null)
            {
                // Puts the declaring type's full name before the method name in the signature
                // text. For example, Void CleanLog() becomes Void
                // PELBETOR.Gas.CommonMethod.CleanLog(). The replace affects every occurrence of
                // the name in that text.
                string name = (method.ToString() + " ").Replace(method.Name ?? "", method.DeclaringType.FullName + "." + method.Name).TrimEnd();
                string scopeName = method.Module != null ? method.Module.ScopeName : "";
                string version = method.Module.Assembly != null ? new EResolveEventArgs(method.Module.Assembly).ResolveVersion : "";
                return string.Format("[Name:{0},Assembly:{1},Version:{2}]", name, scopeName, version);
            }
            return "";
        }

        /// <summary>
        /// The final sink for all LogException overloads. If Roo.Exe.Utils reports a kind of
        /// executable other than the default, the exception goes to its logger. Otherwise
        /// SendExceptionToGas writes it out. The same instance is returned, so call sites can write
        /// throw ex.LogException().
        /// </summary>
        public static Exception LogException(this Exception ex)
        {
            EKindExe kindExeByNamespaceMainExe = Roo.Exe.Utils.GetV_KindExeByNamespaceMainExe();
            bool flag = kindExeByNamespaceMainExe != default(EKindExe);
            if (flag)
                Roo.Exe.Utils.LogException(ex, "", new StackFrame().GetMethod(), null);
            else
                CommonMethod.SendExceptionToGas(ex);
            return ex;
        }

        /// <summary>
        /// Wraps ex in a new exception whose message names the method and lists its parameter
        /// values, logs the wrapper, and returns it. Throwing the result keeps the original as
        /// InnerException.
        /// </summary>
        public static Exception LogException(
          this Exception ex,
          MethodBase method,
          params object[] agrsParaValue)
        {
            string methodInfo = CommonMethod.GetMethodInfo(method);
            string allValueMethod = CommonMethod.GetAllValueMethod(method, agrsParaValue);
            Exception exception = new Exception(string.Format("Lỗi xảy ra tại {0}.\nTham số truyền vào {1}", methodInfo, allValueMethod), ex);
            exception.LogException();
            return exception;
        }

        /// <summary>
        /// Like the overload above, but without parameter values in the message.
        /// </summary>
        public static Exception LogException(this Exception ex, MethodBase method)
        {
            string methodInfo = CommonMethod.GetMethodInfo(method);
            Exception exception = new Exception(string.Format("Lỗi xảy ra tại {0}.", methodInfo), ex);
            exception.LogException();
            return exception;
        }

        /// <summary>
        /// Builds a three-level chain: the description wrapper outermost, then the method and
        /// parameter wrapper, then the original exception. Only the outermost is passed to the
        /// sink, which walks the chain.
        /// </summary>
        public static Exception LogException(
          this Exception ex,
          string description,
          MethodBase method,
          params object[] agrsParaValue)
        {
            string methodInfo = CommonMethod.GetMethodInfo(method);
            string allValueMethod = CommonMethod.GetAllValueMethod(method, agrsParaValue);
            Exception ex1 = new Exception(string.Format("Lỗi xảy ra tại {0}.\nTham số truyền vào {1}", methodInfo, allValueMethod), ex);
            Exception exception = new Exception("[{0}]".ToTFormat(description), ex1);
            exception.LogException();
            return exception;
        }

        /// <summary>
        /// Reports the full name and version of the assembly holding this class, not of the caller.
        /// Both fall back to a single space when they cannot be read.
        /// </summary>
        public static Exception LogException(this Exception ex, string description)
        {
            Assembly executingAssembly = null;
            try
            {
                executingAssembly = Assembly.GetExecutingAssembly();
            }
            catch (Exception ex1)
            {
            }
            string fullName = " ";
            string version = " ";
            try
            {
                if (executingAssembly != null)
                {
                    fullName = executingAssembly.FullName;
                    version = executingAssembly.GetName().Version.ToString();
                }
            }
            catch (Exception ex1)
            {
            }
            Exception exception = new Exception(string.Format("Lỗi xảy ra tại {0}: [Assembly:{1},Version:{2}]", description, fullName, version), ex);
            exception.LogException();
            return exception;
        }

        /// <summary>
        /// Builds a log file name as &lt;enum name&gt;-&lt;yyyy-MM-dd HH:mm:ss&gt; with the
        /// extension .json for LogInfo and .log for every other value. The name contains a space
        /// and colons.
        /// </summary>
        public static string NameGasLog(v_NameLog vNameLog)
        {
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return ToTFormat("{0}-{1}.{2}", vNameLog.ToString(), time, vNameLog == v_NameLog.LogInfo ? "json" : "log");
        }

        /// <summary>
        /// Builds the remote folder path /ClientConnection/&lt;kind folder&gt;/[&lt;running exe dir
        /// name&gt;]/&lt;mabvbh&gt;-&lt;tenbv&gt;/&lt;machine name&gt;/&lt;IP address&gt;. An enum
        /// value not listed in the switch uses the folder "UNKNOW".
        /// </summary>
        public static string CreatePathOnGas(v_NameLog vNameLog)
        {
            string nameFolder = "UNKNOW";
            switch (vNameLog)
            {
                case v_NameLog.LogRun:
                    nameFolder = "2.ApplicationLog";
                    break;
                case v_NameLog.LogInfo:
                    nameFolder = "1.ApplicationInfo";
                    break;
                case v_NameLog.LogException:
                    nameFolder = "3.ApplicationException";
                    break;
            }
            return "/ClientConnection/" + nameFolder + "/[" + CommonVar.NameDirExeRunning + "]/" + CommonSystem.mabvbh + "-" + CommonSystem.tenbv + "/" + Environment.MachineName + "/" + CommonVar.IpAddress;
        }

        /// <summary>
        /// Writes a prepared text report as a new text file under the LogException folder through
        /// CommonGas, or passes it to the Roo logger when a kind of executable is set. Every error
        /// is swallowed, so logging never throws back into a catch block.
        /// </summary>
        private static void SendExceptionToGas(string exceptionString)
        {
            try
            {
                EKindExe kindExeByNamespaceMainExe = Roo.Exe.Utils.GetV_KindExeByNamespaceMainExe();
                bool flag = kindExeByNamespaceMainExe != default(EKindExe);
                if (flag)
                    Roo.Exe.Utils.LogException(new Exception(exceptionString), "", new StackFrame().GetMethod(), null);
                if (flag)
                    return;
                string pathFolder = CreatePathOnGas(PELBETOR.Gas.v_NameLog.LogException);
                string gasLog = NameGasLog(PELBETOR.Gas.v_NameLog.LogException);
                CommonGas.CreateTextFileInFolder(pathFolder, gasLog, "", exceptionString);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds the report as a line ===&lt;OS info&gt;=== followed by the dumped exception
        /// chain. Passing a string argument selects the private overload above.
        /// </summary>
        public static void SendExceptionToGas(this Exception ex)
        {
            EKindExe kindExeByNamespaceMainExe = Roo.Exe.Utils.GetV_KindExeByNamespaceMainExe();
            bool flag = kindExeByNamespaceMainExe != default(EKindExe);
            if (flag)
                Roo.Exe.Utils.LogException(ex, "", new StackFrame().GetMethod(), null);
            if (flag)
                return;
            // OSInfo queries WMI on every call. If that query fails, NameOS logs through this same
            // path, and the isLoggingNameOS guard stops that from recursing without end.
            string exceptionString = ToTFormat("==={0}===\n", OSInfo) + ex.GetAllException();
            CommonMethod.SendExceptionToGas(exceptionString);
        }

        /// <summary>
        /// Lists the chain from the innermost exception outwards. Each entry keeps its depth from
        /// the outermost exception as its label. For a chain A→B→C, the output is C as Error [2],
        /// then B as Error [1], then A as Error [0].
        /// </summary>
        private static string GetAllException(this Exception ex)
        {
            string allException = "";
            List<Exception> exceptionDetails = GetExceptionDetails(ex);
            if (exceptionDetails != null && exceptionDetails.Count > 0)
            {
                for (int index = exceptionDetails.Count - 1; index >= 0; --index)
                {
                    allException += Environment.NewLine;
                    allException += WriteExceptionDetails(exceptionDetails[index], index)?.ToString();
                }
            }
            return allException;
        }

        /// <summary>
        /// Collects the exception and its inner exceptions, outermost first, and stops at 20
        /// entries.
        /// </summary>
        private static List<Exception> GetExceptionDetails(Exception exception)
        {
            if (exception == null)
                return null;
            List<Exception> exceptionList = new List<Exception>();
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                exceptionList.Add(current);
                if (exceptionList.Count == 20)
                    break;
            }
            return exceptionList;
        }

        /// <summary>
        /// Dumps the common Exception properties and every Data entry, each line prefixed with
        /// "Error [n]". Properties that are null are skipped. Exceptions created but never thrown,
        /// such as the LogException wrappers, have no StackTrace or TargetSite, so those lines only
        /// appear for thrown exceptions.
        /// </summary>
        private static StringBuilder WriteExceptionDetails(
          Exception exception,
          int indexShowException)
        {
            string indent;
            StringBuilder builderToFill = new StringBuilder();
            if (exception == null)
                return builderToFill;
            else
                indent = string.Format("Error [{0}]", indexShowException);
            // Matching on the exact type name reads the Npgsql fields by reflection without
            // referencing Npgsql. A type derived from it does not match.
            if (exception != null && exception.GetType().ToString() == "Npgsql.NpgsqlException")
            {
                builderToFill.AppendLine(Environment.NewLine);
                builderToFill.AppendLine(indent + "=== EXCEPTION POSTGRESQL===");
                builderToFill.AppendLine("[BaseMessage]:" + GetValueProperty(exception, "BaseMessage")?.ToString() + Environment.NewLine);
                builderToFill.AppendLine("[ErrorSql]:" + GetValueProperty(exception, "ErrorSql")?.ToString() + Environment.NewLine);
                builderToFill.AppendLine("[Routine]:" + GetValueProperty(exception, "Routine")?.ToString() + Environment.NewLine);
                builderToFill.AppendLine("[Detail]:" + GetValueProperty(exception, "Detail")?.ToString() + Environment.NewLine);
            }
            System.Action<string> action = (System.Action<string>)(prop =>
            {
                PropertyInfo property = exception.GetType().GetProperty(prop);
                object obj = property.GetValue(exception, null);
                if (obj == null)
                    return;
                builderToFill.AppendFormat("{0}{1}: {2}{3}", indent, prop, obj.ToString(), Environment.NewLine);
            });
            action("Message");
            action("HResult");
            action("HelpLink");
            action("Source");
            action("StackTrace");
            action("TargetSite");
            foreach (DictionaryEntry dictionaryEntry in exception.Data)
                builderToFill.AppendFormat("{0} {1} = {2}{3}", indent, dictionaryEntry.Key, dictionaryEntry.Value, Environment.NewLine);
            return builderToFill;
        }

        /// <summary>
        /// Finds a public instance property by name, ignoring case, and returns the first match. A
        /// null object gives null.
        /// </summary>
        public static PropertyInfo GetProperty(object pObject, string pPropertyName)
        {
            if (pObject == null || !Enumerable.Any<PropertyInfo>((IEnumerable<PropertyInfo>)pObject.GetType().GetProperties()))
                return null;
            List<PropertyInfo> list = Enumerable.Where<PropertyInfo>((IEnumerable<PropertyInfo>)pObject.GetType().GetProperties(), (Func<PropertyInfo, bool>)(x => x.Name.ToLower() == pPropertyName.ToLower())).ToList<PropertyInfo>();
            if (Enumerable.Any<PropertyInfo>((IEnumerable<PropertyInfo>)list))
                return Enumerable.First<PropertyInfo>((IEnumerable<PropertyInfo>)list);
            return null;
        }

        /// <summary>
        /// Returns null when the object or the property is missing. An exception from the property
        /// getter still propagates.
        /// </summary>
        public static object GetValueProperty(object pObject, string pPropertyName)
        {
            if (pObject == null)
                return null;
            PropertyInfo property = CommonMethod.GetProperty(pObject, pPropertyName);
            if (property != null)
                return property.GetValue(pObject, null);
            return null;
        }

        /// <summary>
        /// Pairs the values with the method's parameters by position, and drops values beyond the
        /// parameter count. Each pair becomes a Name, Type and Value entry, serialized to JSON,
        /// with Item1, Item2 and Item3 renamed to [Name], [Type] and [Value]. For
        /// DownloadFile(gasFile, path), that gives entries named gasFile and pathFile.
        /// </summary>
        public static string GetAllValueMethod(MethodBase method, params object[] agrsParaValue)
        {
            if (method == null)
                return "";
            string allValueMethod = "";
            if (agrsParaValue != null && Enumerable.Count<object>((IEnumerable<object>)agrsParaValue) > 0)
            {
                object[] objArray = agrsParaValue;
                List<Tuple<string, string, object>> tupleList = new List<Tuple<string, string, object>>();
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters == null)
                    return "";
                for (int index = 0; index < objArray.Length; ++index)
                {
                    try
                    {
                        if (parameters.Length > index)
                        {
                            try
                            {
                                // Null becomes "NULL", and values whose type name contains
                                // DateTime are formatted as dd/MM/yyyy HH:mm:ss. If a conversion
                                // throws, that one entry is dropped without notice.
                                if (objArray[index] == null)
                                    tupleList.Add(new Tuple<string, string, object>(parameters[index].Name, parameters[index].ParameterType.ToString(), "NULL"));
                                else if (objArray[index].GetType().ToString().Contains("DateTime"))
                                    tupleList.Add(new Tuple<string, string, object>(parameters[index].Name, parameters[index].ParameterType.ToString(), Convert.ToDateTime(objArray[index]).ToString("dd/MM/yyyy HH:mm:ss")));
                                else
                                    tupleList.Add(new Tuple<string, string, object>(parameters[index].Name, parameters[index].ParameterType.ToString(), objArray[index]));
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
                allValueMethod = CommonVar.SerializeObjectByNewtonJsonForce(tupleList).Replace("Item1", "[Name]").Replace("Item2", "[Type]").Replace("Item3", "[Value]");
            }
            return allValueMethod;
        }

        /// <summary>
        /// Collects the results of each pattern in turn. Overlapping patterns such as *.txt and *.*
        /// list the same file twice. A missing directory or no patterns gives an empty list. Any
        /// exception, such as access denied in a subfolder, is logged and gives an empty list,
        /// discarding results gathered so far.
        /// </summary>
        public static List<string> GetFilesDirectory(
          this string pathDir,
          SearchOption searchOption,
          params string[] searchPaterns)
        {
            try
            {
                List<string> stringList = new List<string>();
                if (!pathDir.ExistsDirectory())
                    return stringList;
                if (searchPaterns == null || searchPaterns.Length == 0)
                    return stringList;
                foreach (string searchPattern in searchPaterns)
                {
                    string[] files = Directory.GetFiles(pathDir, searchPattern, searchOption);
                    if (files != null && ((IEnumerable<string>)files).Any<string>())
                        stringList.AddRange((IEnumerable<string>)files);
                }
                return stringList;
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod(), searchOption, searchPaterns);
                return new List<string>();
            }
        }

        /// <summary>
        /// True when another process with the same name runs from exactly CommonVar.PathExeRuning,
        /// ignoring case. Copies started from other folders do not count. Processes whose
        /// MainModule cannot be read are treated as not matching.
        /// </summary>
        public static bool AlreadyRunning()
        {
            Process currentProcess = Process.GetCurrentProcess();
            Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
            if (processesByName != null && processesByName.Length > 1)
            {
                IEnumerable<Process> source = processesByName.ToList().Where(x => { try { return x.Id != currentProcess.Id && CommonMethod.EqualsIgnoreCase(x.MainModule.FileName, CommonVar.PathExeRuning); } catch { return false; } });
                if (source != null && source.Any<Process>())
                    return true;
            }
            else
                return false;
            return false;
        }

        /// <summary>
        /// Kills every process running from pathFile, retrying each failed Kill up to numberTry
        /// times, secondsTimeout seconds apart. Both values are raised to at least 1. It then lists
        /// the processes again and returns true only if none remain. Process.Kill is asynchronous,
        /// so a process that is still exiting can make the result false. A missing file returns
        /// true without looking at processes.
        /// </summary>
        public static bool TryKillProcessByPathFile(
          string pathFile,
          int numberTry,
          int secondsTimeout)
        {
            try
            {
                if (numberTry < 1)
                    numberTry = 1;
                if (secondsTimeout < 1)
                    secondsTimeout = 1;
                if (!pathFile.ExistsFile())
                    return true;
                List<Process> processByPathFile = CommonMethod.GetProcessByPathFile(pathFile);
                if (processByPathFile != null && Enumerable.Any<Process>((IEnumerable<Process>)processByPathFile))
                {
                    processByPathFile.ForEach((Action<Process>)(x =>
                    {
                        try
                        {
                            x.Kill();
                        }
                        catch (Exception ex)
                        {
                            for (int num = 0; num < numberTry; ++num)
                            {
                                Thread.Sleep(secondsTimeout * 1000);
                                try
                                {
                                    x.Kill();
                                    num = int.MaxValue;
                                    break;
                                }
                                catch (Exception ex1)
                                {
                                }
                            }
                        }
                    }));
                }
                List<Process> source = CommonMethod.GetProcessByPathFile(pathFile);
                if (source != null && source.Any<Process>())
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
        }

        /// <summary>
        /// Looks up processes by the file name with and without its extension and keeps those whose
        /// main module path equals pathFile, ignoring case. Processes whose module cannot be read
        /// are skipped. A missing file gives null, and other errors are logged and give an empty
        /// list.
        /// </summary>
        public static List<Process> GetProcessByPathFile(string pathFile)
        {
            try
            {
                if (!pathFile.ExistsFile())
                    return null;
                List<Process> lstProcessKQ = new List<Process>();
                List<string> stringList = new List<string>()
        {
          Path.GetFileNameWithoutExtension(pathFile),
          pathFile.GetFileName()
        };
                stringList.ForEach((Action<string>)(nameProcess =>
                {
                    Process[] processesByName = Process.GetProcessesByName(nameProcess);
                    if (processesByName == null || !Enumerable.Any<Process>((IEnumerable<Process>)processesByName))
                        return;
                    foreach (Process process in processesByName)
                    {
                        try
                        {
                            if (process.MainModule.FileName.EqualsIgnoreCase(pathFile))
                                lstProcessKQ.Add(process);
                        }
                        catch
                        {
                        }
                    }
                }));
                return lstProcessKQ;
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
            return new List<Process>();
        }

        /// <summary>
        /// Reads ProductType from the first Win32_OperatingSystem instance and treats any value
        /// other than 1 as a server. A WMI error, or no instance at all, gives false.
        /// </summary>
        public static bool IsServerVersion()
        {
            try
            {
                using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject managementObject in objectSearcher.Get())
                    {
                        uint productType = (uint)managementObject.GetPropertyValue("ProductType");
                        return productType != 1U;
                    }
                }
            }
            catch (Exception ex)
            {
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
            return false;
        }

        /// <summary>
        /// Per-thread guard for NameOS. Logging a NameOS failure reaches OSInfo and NameOS again
        /// through SendExceptionToGas. This flag makes the nested failure skip logging, so the
        /// recursion ends.
        /// </summary>
        [ThreadStatic]
        private static bool isLoggingNameOS;

        /// <summary>
        /// Returns the Caption of the first Win32_OperatingSystem instance, "" when WMI returns
        /// none, and "UNKNOWN" when the query throws.
        /// </summary>
        public static string NameOS
        {
            get
            {
                try
                {
                    string caption = string.Empty;
                    using (ManagementObjectSearcher objectSearcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
                    using (ManagementObjectCollection collection = objectSearcher.Get())
                    {
                        foreach (ManagementObject current in collection)
                        {
                            caption = current["Caption"].ToString();
                            break;
                        }
                    }
                    return caption;
                }
                catch (Exception ex)
                {
                    if (!isLoggingNameOS)
                    {
                        isLoggingNameOS = true;
                        CommonMethod.LogException(ex, "Lỗi xác định NameOS");
                        isLoggingNameOS = false;
                    }
                    return "UNKNOWN";
                }
            }
        }

        /// <summary>
        /// Gives 64-Bit when either the OS or the current process is 64-bit, and 32-Bit otherwise.
        /// </summary>
        public static string OSBit
        {
            get
            {
                if (Environment.Is64BitOperatingSystem || Environment.Is64BitProcess)
                    return "64-Bit";
                return "32-Bit";
            }
        }

        /// <summary>
        /// Produces text such as &lt;OS caption&gt; (64-Bit) for the header of each exception
        /// report.
        /// </summary>
        public static string OSInfo
        {
            get
            {
                return CommonMethod.ToTFormat("{0} ({1})", CommonMethod.NameOS ?? "", CommonMethod.OSBit ?? "");
            }
        }

        /// <summary>
        /// Flattens the Bin subfolder of the running exe's directory. Each DLL found there is moved
        /// up to the exe directory when no file of that name exists there yet, and deleted
        /// otherwise. Any remaining files and folders are then removed, and so is Bin. Errors are
        /// logged and rethrown.
        /// </summary>
        public static void CleanOldVersion()
        {
            try
            {
                string pathBin = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, new string[1] { "Bin" });
                if (!pathBin.ExistsDirectory())
                    return;
                List<string> dlls = CommonMethod.GetFilesDirectory(pathBin, SearchOption.AllDirectories, "*.dll");
                // A Bin folder with no DLLs is deleted outright.
                if (dlls == null || !dlls.Any())
                {
                    try
                    {
                        Directory.Delete(pathBin, true);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                if (dlls != null && dlls.Any())
                {
                    // Sorting by file name, then newest first, decides which copy wins among DLLs
                    // of the same name. For Bin\a\x.dll (newer) and Bin\b\x.dll (older), the newer
                    // one is copied up first. The older one then finds x.dll already in place and
                    // is deleted.
                    dlls = dlls.OrderBy(x => x.GetFileName()).ThenByDescending(x => new FileInfo(x).LastWriteTime).ToList();
                    dlls.ForEach((Action<string>)(x =>
                    {
                        if (!x.ExistsFile())
                            return;
                        string path = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, x.GetFileName());
                        if (path.ExistsFile())
                        {
                            x.FileDeleteTry(1, 1);
                        }
                        else
                        {
                            x.FileCopyToTryOverwrite(path, 1, 1);
                            x.FileDeleteTry(1, 1);
                        }
                    }));
                }
                // Bin may already be gone if it held no DLLs and was deleted above.
                if (!pathBin.ExistsDirectory())
                    return;
                List<string> files = CommonMethod.GetFilesDirectory(pathBin, SearchOption.AllDirectories, "*.*");
                if (files != null && files.Any())
                {
                    // The non-recursive Directory.Delete only succeeds once the folder is empty,
                    // so each subfolder disappears after its last file. Failures are ignored.
                    files.ForEach((Action<string>)(x =>
                    {
                        x.FileDeleteTry(1, 1);
                        try
                        {
                            Directory.Delete(x.GetDirectoryName());
                        }
                        catch (Exception ex)
                        {
                        }
                    }));
                }
                try
                {
                    Directory.Delete(pathBin, true);
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                throw CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
        }

        /// <summary>
        /// Collects log-like files under the exe directory, except list_id_drive_app.txt. If the
        /// upload endpoint answers, stale or oversized files are deleted and the rest are uploaded
        /// to the LogRun folder and deleted. If it does not answer, only files created over two
        /// days ago that are also stale or oversized are deleted. Finally it removes a fixed set of
        /// folders. Errors are logged, not thrown.
        /// </summary>
        public static void CleanLog()
        {
            try
            {
                List<string> searchFiles = new List<string>();
                // The patterns search all subdirectories, so every .txt file under the exe folder
                // is included. A pattern without wildcards, such as PELBETOR_Gassync, only matches
                // a file with exactly that name.
                searchFiles.AddRange((IEnumerable<string>)CommonMethod.GetFilesDirectory(CommonVar.PathDirExeRunning, SearchOption.AllDirectories, "*.txt", "guiDuLieu*.log", "*VoidArgs*", "PELBETOR_Gassync", "*.gasdownloaded"));
                searchFiles = searchFiles.Where(x => !x.GetFileName().EqualsIgnoreCase("list_id_drive_app.txt")).ToList();
                if (searchFiles != null && searchFiles.Any<string>())
                {
                    // The address of the CreateTextFileInFolder script doubles as the reachability
                    // check for the upload.
                    string pathFolder = CommonGas.FindUrl(v_Gasscript.CreateTextFileInFolder);
                    if (CommonMethod.CheckAliveUrl(pathFolder))
                    {
                        searchFiles.ForEach((Action<string>)(x =>
                        {
                            if (x.ExistsFile())
                            {
                                try
                                {
                                    FileInfo info = new FileInfo(x);
                                    if (info != null
                                        && (info.LastWriteTime < DateTime.Now.AddDays(-7) || info.Length > 10485760)) // xóa file nếu quá 7 ngày không ghi hoặc file >10Mb
                                    {
                                        x.FileDeleteTry(1, 10);
                                    }
                                    else
                                    {
                                        // The whole file is read as text and uploaded under its
                                        // bare file name, so files of the same name from different
                                        // subfolders end up under the same name remotely. If
                                        // reading or uploading throws, the catch skips the delete
                                        // and the file stays for the next run.
                                        CommonGas.CreateTextFileInFolder(CreatePathOnGas(v_NameLog.LogRun), x.GetFileName(), "", File.ReadAllText(x));
                                        x.FileDeleteTry(1, 10);
                                    }
                                }
                                catch (Exception ex)
                                { }
                            }
                        }));
                    }
                    else
                    {
                        // nếu không gửi được lên gas thì xóa theo thông tin
                        searchFiles = searchFiles.Where(x => new FileInfo(x).CreationTime < DateTime.Now.AddDays(-2)).ToList();
                        // This delete is only reached for files older than two days by creation
                        // time, and they must also be stale or over the size limit.
                        if (searchFiles != null && searchFiles.Any<string>())
                        {
                            searchFiles.ForEach((Action<string>)(x =>
                            {
                                if (x.ExistsFile())
                                {
                                    FileInfo info = new FileInfo(x);
                                    if (info != null
                                        && (info.LastWriteTime < DateTime.Now.AddDays(-7) || info.Length > 10485760)) // xóa file nếu quá 7 ngày không ghi hoặc file >10Mb
                                    {
                                        x.FileDeleteTry(1, 10);
                                    }
                                }
                            }));
                        }
                    }
                }

                // xóa thư mục cũ đồng bộ DB (do đổi version)
                try
                {
                    // Folder names under the exe directory that are removed on each call.
                    List<string> dirDel = new List<string>() {
                        "Gassync",
                        "HosFees",
                        "binPELBETOR",
                        "LOG_SENDXML",
                        "HospitalServices",
                        "BYT_LOG_SEND"
                    };

                    dirDel.ForEach((itemDel) =>
                    {
                        try
                        {
                            // A trailing separator is added to each folder path before the checks
                            // and deletes below.
                            string dirPath = CommonMethod.CombinePath(CommonVar.PathDirExeRunning, itemDel) + "\\";

                            if (dirPath.ExistsDirectory())
                            {
                                try
                                {
                                    // A recursive delete removes the whole folder when nothing
                                    // inside is locked.
                                    Directory.Delete(dirPath, true);
                                }
                                catch { }
                            }

                            // If the folder is still there, it is cleared file by file so that
                            // unlocked files are removed at least. This reuses the searchFiles
                            // list from the outer scope.
                            if (dirPath.ExistsDirectory())
                            {
                                searchFiles = new List<string>();
                                searchFiles.AddRange((IEnumerable<string>)CommonMethod.GetFilesDirectory(dirPath, SearchOption.AllDirectories, "*.*"));
                                if (searchFiles != null
                                    && searchFiles.Any<string>())
                                {
                                    searchFiles.ForEach((Action<string>)(x =>
                                    {
                                        if (x.ExistsFile())
                                        {
                                            x.FileDeleteTry(1, 10);
                                        }
                                    }));
                                }
                            }
                        }
                        catch { }
                    });
                }
                catch { }
            }
            catch (Exception ex)
            {
                // Failures are only logged here, while CleanOldVersion rethrows, so callers can
                // run CleanLog without handling exceptions.
                CommonMethod.LogException(ex, new StackFrame().GetMethod());
            }
        }
    }
}
