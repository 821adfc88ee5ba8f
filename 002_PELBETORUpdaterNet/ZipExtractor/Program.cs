using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace ZipExtractor
{
    // Giải nén bản cập nhật: ZipExtractor.exe "zip" "đường dẫn chương trình" ["tham số của chương trình"]
    static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length < 2) return;
            string pathZip = args[0];
            string pathExe = args[1];
            string arguments = args.Length > 2 ? args[2] : "";

            // chờ chương trình thoát hẳn
            while (IsRunning(pathExe))
                Thread.Sleep(500);

            string dirExe = Path.GetDirectoryName(pathExe);
            using (ZipArchive archive = new ZipArchive(File.OpenRead(pathZip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.Name == "") continue;
                    string pathDest = Path.Combine(dirExe, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(pathDest));
                    // xóa file cũ trước, tiến trình còn giữ file cũ vẫn dùng được
                    if (File.Exists(pathDest)) File.Delete(pathDest);
                    using (Stream source = entry.Open())
                    using (FileStream dest = File.Create(pathDest))
                    {
                        source.CopyTo(dest);
                    }
                }
            }
            Process.Start(new ProcessStartInfo(pathExe, arguments) { UseShellExecute = false });
        }

        static bool IsRunning(string pathExe)
        {
            string nameExe = Path.GetFileName(pathExe);
            int idCurrent = Process.GetCurrentProcess().Id;
            foreach (Process process in Process.GetProcesses())
            {
                if (process.Id == idCurrent) continue;
                try
                {
                    if (process.ProcessName.Equals(Path.GetFileNameWithoutExtension(nameExe), StringComparison.OrdinalIgnoreCase))
                        return true;
                    // dưới Mono tên tiến trình là mono: xem dòng lệnh của tiến trình
                    string pathCmdline = "/proc/" + process.Id + "/cmdline";
                    if (File.Exists(pathCmdline) && File.ReadAllText(pathCmdline).Split('\0').Any(x => Path.GetFileName(x).Equals(nameExe, StringComparison.OrdinalIgnoreCase)))
                        return true;
                }
                catch { }
            }
            return false;
        }
    }
}
