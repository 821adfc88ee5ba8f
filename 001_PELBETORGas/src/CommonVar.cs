/*
 * Works out the path, folder, file name and version of the running program, plus the Gas url, the
 * machine's IPv4 address and JSON text that never throws. Every value is computed again on each
 * read; nothing is cached. All paths come from the executable path after ".vshost" has been
 * removed from it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Newtonsoft.Json;
using PELBETOR.UpdaterNet;

namespace PELBETOR.Gas
{
    public static class CommonVar
    {
        /// <summary>
        /// Example: "C:\App\Prog.vshost.exe" becomes "C:\App\Prog.exe", so a debugger host process
        /// resolves to the real executable.
        /// </summary>
        public static string PathExeRuning => Application.ExecutablePath.Replace(".vshost", "");

        /// <summary>
        /// A backslash is added at the end, so callers can append a file name directly.
        /// </summary>
        public static string PathDirExeRunning => Path.GetDirectoryName(PathExeRuning) + "\\";

        public static string NameExeRunning => Path.GetFileName(PathExeRuning);

        /// <summary>
        /// Tên thư mục chứa chương trình
        /// </summary>
        public static string NameDirExeRunning => new DirectoryInfo(Path.GetDirectoryName(PathExeRuning)).Name;

        /// <summary>
        /// The file version from the version resource. The tests use it as the version of the
        /// running program's module row.
        /// </summary>
        public static string VersionExeRunning => FileVersionInfo.GetVersionInfo(PathExeRuning).FileVersion;

        public static string PathInfoDbPg => Path.Combine(Path.GetDirectoryName(PathExeRuning), "InfoDbPg.json");

        /// <summary>
        /// Url Gas web app
        /// </summary>
        public static string Url => ClsCustom.UrlGas;

        /// <summary>
        /// Địa chỉ IPv4 của máy
        /// </summary>
        public static string IpAddress
        {
            get
            {
                try
                {
                    // Takes the first InterNetwork (IPv4) address and skips IPv6. When there is no
                    // such address, or the DNS lookup fails, the result is "".
                    return Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? "";
                }
                catch
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Any serialization exception, such as Newtonsoft's default error on a reference loop, is
        /// swallowed and the result is "".
        /// </summary>
        public static string SerializeObjectByNewtonJsonForce(object obj)
        {
            try
            {
                return JsonConvert.SerializeObject(obj);
            }
            catch
            {
                return "";
            }
        }
    }
}
