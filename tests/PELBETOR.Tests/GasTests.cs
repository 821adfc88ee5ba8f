/*
 * Tests the CommonMethod helpers and related extensions against the Gas url. The effects of HTTP
 * calls are read back from files under GasRoot through GasFiles. Areas covered are Firebase-style
 * REST writes, downloads checked by MD5, JSON and DataTable conversion, sending exceptions and
 * logs, moving dlls out of Bin, finding and killing processes, OS info without WMI, and file and
 * string helpers. Several tests write into the program folder, so their finally blocks remove what
 * they added.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using PELBETOR.Gas;
using PELBETOR.UpdaterNet;
using Xunit;
using static PELBETOR.Tests.Helpers;

namespace PELBETOR.Tests
{
    public class GasTests
    {
        /// <summary>
        /// The property names match the id and name columns of the table built in the JSON test.
        /// </summary>
        public class Row
        {
            public int id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Gets the expected checksum the same way the helper checks a file: from the text after it
        /// has been written to disk.
        /// </summary>
        static string Md5(string text)
        {
            var path = Path.Combine(NewTempDir(), "md5");
            File.WriteAllText(path, text);
            return CommonMethod.GetMD5Checksum(path);
        }

        // G6
        [Fact]
        public void Firebase_WritesThroughRest()
        {
            var url = ClsCustom.UrlGas;
            // Deleting with "{}" empties the root first, so the later read sees only this test's
            // data.
            Firebase.WriteDataWithoutLogin(url, Firebase.v_WriteData.Delete, "{}");
            var inserted = Firebase.WriteDataWithoutLogin(url, Firebase.v_WriteData.Insert, "{\"ten\":\"é\"}");
            // The Insert reply is JSON with the generated child key under "name".
            var key = (string)Newtonsoft.Json.Linq.JObject.Parse(inserted)["name"];
            Firebase.WriteDataWithoutLogin(url + "/", Firebase.v_WriteData.Update, "{\"mabv\":\"79001\"}");

            var root = Newtonsoft.Json.Linq.JObject.Parse(CommonMethod.DownloadString(url + ".json"));
            Assert.Equal("é", (string)root[key]["ten"]);
            Assert.Equal("79001", (string)root["mabv"]);
            Assert.ThrowsAny<Exception>(() => Firebase.WriteDataWithoutLogin("http://127.0.0.1:1", Firebase.v_WriteData.Insert, "{}"));
        }

        // G7
        [Fact]
        public void HttpHelpers_TalkToGas()
        {
            var urlCreate = CommonGas.FindUrl(v_Gasscript.CreateTextFileInFolder);
            Assert.Equal(ClsCustom.UrlGas + "?method=CreateTextFileInFolder", urlCreate);
            // CheckAliveUrl is true for the live Gas url and false for a refused port.
            Assert.True(CommonMethod.CheckAliveUrl(urlCreate));
            Assert.False(CommonMethod.CheckAliveUrl("http://127.0.0.1:1/"));
            Assert.False(CommonMethod.CheckIsUrl("not a url"));
            Assert.Equal("", CommonMethod.DownloadString("http://127.0.0.1:1/"));

            // Posting path, name and content makes Gas create GasRoot/G7/a.txt with the non-ASCII
            // text intact. The reply mentions the file name.
            var answer = CommonMethod.DownloadStringByJsonPost(urlCreate, "{\"path\":\"G7\",\"name\":\"a.txt\",\"content\":\"xin chào\"}");
            Assert.Contains("a.txt", answer);
            Assert.Equal("xin chào", File.ReadAllText(Path.Combine(GasRoot, "G7", "a.txt")));
            var pathJson = Path.Combine(NewTempDir(), "b.json");
            File.WriteAllText(pathJson, "{\"path\":\"G7\",\"name\":\"b.txt\",\"content\":\"b\"}");
            // Posting the contents of a JSON file has the same effect as posting the JSON text
            // directly.
            CommonMethod.UploadByJsonPost(urlCreate, pathJson);
            Assert.Equal("b", File.ReadAllText(Path.Combine(GasRoot, "G7", "b.txt")));
        }

        // G8
        [Fact]
        public void GasFileDownload_ChecksMd5()
        {
            WriteGasFile("ApplicationExe/Tool.exe", "tool v2");
            WriteGasFile("HosAllReferencesDll/Lib.dll", "lib v2");
            var dir = NewTempDir();

            var gasFile = CommonMethod.FindGasFileInApplicationExe("Tool.exe");
            // The comparison ignores case, so upper- or lower-case hex digits of the checksum both
            // match.
            Assert.Equal(Md5("tool v2"), gasFile.md5Checksum, StringComparer.OrdinalIgnoreCase);
            Assert.Null(CommonMethod.FindGasFileInApplicationExe("Nothing.exe"));

            var pathTool = Path.Combine(dir, "Tool.exe");
            // On success, the destination path is returned.
            Assert.Equal(pathTool, CommonMethod.DownloadFile(gasFile, pathTool));
            Assert.Equal("tool v2", File.ReadAllText(pathTool));

            // a wrong md5 after every retry: nothing is written
            gasFile.md5Checksum = "00";
            Assert.Equal("", CommonMethod.DownloadFile(gasFile, Path.Combine(dir, "Wrong.exe")));
            Assert.False(File.Exists(Path.Combine(dir, "Wrong.exe")));

            // The local exe is made different from the Gas copy, so the check has to replace it.
            // The missing dll at 891 is fetched from HosAllReferencesDll, while the exe came from
            // ApplicationExe.
            File.WriteAllText(pathTool, "tool v1");
            CommonMethod.CheckAndDownloadFile(pathTool, null);
            Assert.Equal("tool v2", File.ReadAllText(pathTool));
            var pathLib = Path.Combine(dir, "Lib.dll");
            CommonMethod.CheckAndDownloadFile(pathLib, null);
            Assert.Equal("lib v2", File.ReadAllText(pathLib));

            // a dll of a high enough version stays; a lower one is replaced from Gas
            var pathCommon = Path.Combine(dir, "PELBETOR.Common.dll");
            File.Copy(Path.Combine(DirExe, "PELBETOR.Common.dll"), pathCommon);
            WriteGasFile("HosAllReferencesDll/PELBETOR.Common.dll", "common v9");
            // The built PELBETOR.Common.dll is at least 1.0, so it is kept. It is below 9.0, so
            // the second call replaces it with the Gas copy.
            CommonMethod.CheckVersionAndDownloadFile(pathCommon, new Version(1, 0));
            Assert.NotEqual("common v9", File.ReadAllText(pathCommon));
            CommonMethod.CheckVersionAndDownloadFile(pathCommon, new Version(9, 0));
            Assert.Equal("common v9", File.ReadAllText(pathCommon));
        }

        // G9
        [Fact]
        public void JsonAndDataTable_Convert()
        {
            var table = new DataTable();
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            table.Rows.Add(1, "Ánh");
            table.Rows.Add(2, "Bình");

            // Each row becomes an object in column order, and non-ASCII letters are left
            // unescaped.
            Assert.Equal("[{\"id\":1,\"name\":\"Ánh\"},{\"id\":2,\"name\":\"Bình\"}]", CommonMethod.SerializeJson(table));
            var rows = table.ToListEntityOnGas<Row>();
            Assert.Equal(new[] { "Ánh", "Bình" }, rows.Select(x => x.name));
            Assert.Equal(2, table.Rows[1].ToNewEntityOnGas<Row>().id);
            // An empty table gives an empty list, while SerializeJsonDatatable gives "" rather
            // than "[]".
            Assert.Empty(table.Clone().ToListEntityOnGas<Row>());
            Assert.Equal("", CommonMethod.SerializeJsonDatatable(table.Clone()));
            Assert.Equal(2, CommonMethod.DeserializeJson<Row>("{\"id\":2}").id);
            // Malformed JSON gives null instead of an exception.
            Assert.Null(CommonMethod.DeserializeJson<Row>("{bad"));
        }

        // G10: outside a module program an exception goes to Gas with where it happened and the arguments
        [Fact]
        public void LogException_SendsToGas()
        {
            // The returned exception's message names the calling method. A file under
            // 3.ApplicationException also holds the original message.
            var logged = CommonMethod.LogException(new InvalidOperationException("hỏng G10"), MethodBase.GetCurrentMethod(), "tham số");
            Assert.Contains("LogException_SendsToGas", logged.Message);
            Assert.Contains(GasFiles("ClientConnection/3.ApplicationException"), x => File.ReadAllText(x).Contains("hỏng G10"));
        }

        // G11, with the Roo way of logging: a .txt log beside the program goes to Gas and is deleted, an old one is only deleted
        [Fact]
        public void CleanLog_SendsLogsToGasOrKeepsThem()
        {
            Roo.Exe.Utils.LogException(new Exception("hỏng G11"), "mô tả", MethodBase.GetCurrentMethod(), new object[] { 1 });
            // Utils.LogException writes LogException-yyyyMMdd.txt beside the executable. Single()
            // requires that this log is the only .txt file in DirExe at this point.
            var pathLog = Directory.GetFiles(DirExe, "*.txt").Single();
            var pathOld = Path.Combine(DirExe, "old.txt");
            File.WriteAllText(pathOld, "old");
            // Dated eight days back, so CleanLog treats it as old.
            File.SetLastWriteTime(pathOld, DateTime.Now.AddDays(-8));
            var pathKept = Path.Combine(DirExe, "list_id_drive_app.txt");
            File.WriteAllText(pathKept, "ids");
            try
            {
                // without a live Gas the fresh log stays
                var field = typeof(ClsCustom).GetField("UrlGas");
                var url = field.GetValue(null);
                field.SetValue(null, "http://127.0.0.1:1/");
                try { CommonMethod.CleanLog(); } finally { field.SetValue(null, url); }
                // While Gas cannot be reached, the fresh log is kept.
                Assert.True(File.Exists(pathLog));

                CommonMethod.CleanLog();

                // With Gas reachable, the fresh log is uploaded to 2.ApplicationLog under the same
                // file name and then deleted. The old file is deleted without being uploaded.
                Assert.False(File.Exists(pathLog));
                Assert.False(File.Exists(pathOld));
                Assert.True(File.Exists(pathKept));
                var sent = GasFiles("ClientConnection/2.ApplicationLog");
                Assert.Contains(sent, x => Path.GetFileName(x) == Path.GetFileName(pathLog) && File.ReadAllText(x).Contains("hỏng G11"));
                Assert.DoesNotContain(sent, x => Path.GetFileName(x) == "old.txt");
            }
            finally
            {
                File.Delete(pathKept);
            }
        }

        // G12
        [Fact]
        public void CleanOldVersion_MovesNewDllsOutOfBin()
        {
            var dirBin = Path.Combine(DirExe, "Bin");
            Directory.CreateDirectory(Path.Combine(dirBin, "sub"));
            File.WriteAllText(Path.Combine(dirBin, "sub", "OldOnly.dll"), "old only");
            File.Copy(Path.Combine(DirExe, "PELBETOR.Common.dll"), Path.Combine(dirBin, "PELBETOR.Common.dll"));
            File.WriteAllText(Path.Combine(dirBin, "note.cfg"), "x");
            var pathOldOnly = Path.Combine(DirExe, "OldOnly.dll");
            try
            {
                // After this call the whole Bin folder is gone. The dll that existed only in
                // Bin/sub now sits directly in the program folder with its content.
                CommonMethod.CleanOldVersion();
                Assert.False(Directory.Exists(dirBin));
                Assert.Equal("old only", File.ReadAllText(pathOldOnly));
            }
            finally
            {
                File.Delete(pathOldOnly);
            }
        }

        // G13
        [Fact]
        public void ProcessHelpers_FindAndKill()
        {
            var pathExe = Path.Combine(NewTempDir(), "pelsleep");
            // A copy of /bin/sleep under its own name, so a lookup by path finds only this test's
            // process. chmod makes the copy executable before it is started.
            File.Copy("/bin/sleep", pathExe);
            Process.Start("chmod", "+x " + pathExe).WaitForExit();
            CommonMethod.RunExeHiddenDirectFile(pathExe, "60");
            Assert.True(WaitFor(() => CommonMethod.GetProcessByPathFile(pathExe).Any(), 10));
            // Kill returns true, and the wait then confirms that no process with that path
            // remains.
            Assert.True(CommonMethod.TryKillProcessByPathFile(pathExe, 1, 1));
            Assert.True(WaitFor(() => CommonMethod.GetProcessByPathFile(pathExe).Count == 0, 10));
            Assert.False(CommonMethod.AlreadyRunning());
        }

        // G14: Mono has no WMI: the name is UNKNOWN and the failure is logged (without logging itself over and over)
        [Fact]
        public void OSInfo_WithoutWmi()
        {
            // Without WMI the OS name becomes UNKNOWN, with the bitness added after it.
            // IsServerVersion is false in that case.
            Assert.Equal("UNKNOWN (64-Bit)", CommonMethod.OSInfo);
            Assert.Contains(GasFiles("ClientConnection/3.ApplicationException"), x => File.ReadAllText(x).Contains("Lỗi xác định NameOS"));
            Assert.False(CommonMethod.IsServerVersion());
        }

        // G15
        [Fact]
        public void FileAndStringHelpers()
        {
            var dir = NewTempDir();
            var path = CommonMethod.CombinePath(dir, "a", "b.txt");
            Assert.Equal(Path.Combine(dir, "a", "b.txt"), path);
            // A null first part gives "" instead of throwing.
            Assert.Equal("", CommonMethod.CombinePath(null, "x"));
            Assert.Equal(path, CommonMethod.WriteBytesByTemp(new byte[] { 1, 2 }, path));
            Assert.True(path.FileCopyToTryOverwrite(path + ".copy", 1, 1));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path + ".copy"));
            Assert.Equal(2, CommonMethod.GetFilesDirectory(dir, SearchOption.AllDirectories, "*.*").Count);
            Assert.True((path + ".copy").FileDeleteTry(1, 1));
            Assert.False((path + ".copy").ExistsFile());

            // Compress writes b.txt.gz next to the source. IsGZipFile accepts that file and
            // rejects the plain text, and decompressing restores identical bytes, compared by MD5.
            CommonMethod.Compress(new FileInfo(path));
            Assert.True(CommonMethod.IsGZipFile(path + ".gz"));
            Assert.False(CommonMethod.IsGZipFile(path));
            CommonMethod.Decompress(new FileInfo(path + ".gz"), path + ".out");
            Assert.Equal(path.GetMD5Checksum(), (path + ".out").GetMD5Checksum());
            // A missing file gives an empty checksum rather than an exception.
            Assert.Equal("", CommonMethod.GetMD5Checksum(path + ".none"));

            // Removes the a folder even though it still holds b.txt, b.txt.gz and b.txt.out.
            Assert.True(Path.Combine(dir, "a").DirectoryDeleteForce());
            Assert.False(Path.Combine(dir, "a").ExistsDirectory());
            Assert.True(Path.Combine(dir, "c").DirectoryCreateForce());

            // Wraps the value in single quotes and doubles any quote inside it. A null string
            // gives "''".
            Assert.Equal("'O''Brien'", "O'Brien".ToTPgVar());
            Assert.Equal("''", ((string)null).ToTPgVar());
            Assert.Equal("xin chào", "xin chào".ToTBase64Encode().ToTBase64Decode());
            Assert.Equal("a-X-c", "a-b-c".ReplaceIgnoreCase("B", "X"));
            // ByAnd needs every word and ByOr needs any one of them. Both ignore case, including
            // Vietnamese letters.
            Assert.True("Bệnh viện".ContainsIgnoreCaseByAnd("bệnh", "VIỆN"));
            Assert.False("Bệnh viện".ContainsIgnoreCaseByAnd("bệnh", "khoa"));
            Assert.True("Bệnh viện".ContainsIgnoreCaseByOr("khoa", "VIỆN"));
            // Null and "" count as equal.
            Assert.True(((string)null).EqualsIgnoreCase(""));
            // Ten characters, all upper-case A to Z.
            Assert.Matches("^[A-Z]{10}$", CommonMethod.RandomString(10));
        }
    }
}
