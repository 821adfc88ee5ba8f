using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Roo.Exe
{
    public static class Utils
    {
        /// <summary>
        /// Loại chương trình theo phần cuối namespace của hàm Main, không có thì None
        /// </summary>
        public static EKindExe GetV_KindExeByNamespaceMainExe()
        {
            try
            {
                string nameSpace = Assembly.GetEntryAssembly()?.EntryPoint?.DeclaringType?.Namespace ?? "";
                string lastPart = nameSpace.Substring(nameSpace.LastIndexOf('.') + 1);
                EKindExe kindExe;
                if (lastPart != "" && Enum.TryParse(lastPart, out kindExe))
                    return kindExe;
            }
            catch { }
            return EKindExe.None;
        }

        /// <summary>
        /// Ghi lỗi vào file .txt cạnh chương trình đang chạy (CleanLog gửi lên Gas sau)
        /// </summary>
        public static void LogException(Exception ex, string description, MethodBase method, object[] args)
        {
            try
            {
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                string pathLog = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "LogException-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt");
                string text = string.Format("[{0}] {1}\r\nMethod: {2}\r\nArgs: {3}\r\n{4}\r\n\r\n", time, description, method, args == null ? "" : string.Join(", ", args), ex);
                File.AppendAllText(pathLog, text);
            }
            catch { }
        }
    }
}
