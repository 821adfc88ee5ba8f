/*
 * Integration tests of the PostgreSQL update path. Each test fills the module table through helper
 * calls, keyed by a run name. It then checks which files PgApp reports as needing an update, that
 * missing files are written back from their large objects, and that an example program installs a
 * file and restarts. The tests also cover reading InfoDbPg.json and sending application info to
 * Gas. The module table, the program folder and the Gas folders are shared, so tests clear their
 * rows and restore files in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using PELBETOR.Gas;
using PELBETOR.UpdaterNet;
using Xunit;
using static PELBETOR.Tests.Helpers;

namespace PELBETOR.Tests
{
    public class GasPgTests
    {
        /// <summary>
        /// The test runner's executable name, used as the run key. Rows under it describe the
        /// process that is executing these tests.
        /// </summary>
        const string Run = "xunit.console.exe";
        const string RunExample = "PELBETOR.Example.exe";
        /// <summary>
        /// A runner row carrying this exact version asks for no update by itself, as the asserts at
        /// 655 and 721 show.
        /// </summary>
        static readonly string RunVersion = CommonVar.VersionExeRunning;

        // G1: a missing UpdaterNet dll comes back from its large object; the versions decide whether to update
        [Fact]
        public void IsUpdateValiableOnPgApp_RestoresDllAndComparesVersions()
        {
            var pathDll = Path.Combine(DirExe, "PELBETOR.UpdaterNet.dll");
            var bytes = File.ReadAllBytes(pathDll);
            Assert.NotEmpty(ClsCustom.UrlGas);
            try
            {
                ClearModule(Run);
                AddModuleRow(Run, Run, RunVersion, null);
                AddModuleRow(Run, "PELBETOR.UpdaterNet.dll", "", null);
                // Removes the large object reference from every row, so nothing can be restored
                // from the database.
                Sql("UPDATE public.module SET noid = NULL WHERE run = @p0", Run);
                File.Delete(pathDll);
                // a row with no large object: the dll stays missing, which asks for an update
                Assert.True(PgApp.IsUpdateValiableOnPgApp());
                Assert.Equal(new[] { "PELBETOR.UpdaterNet.dll" }, PgApp.IsUpdateValiableOnPgAppByJson().DsUpdate.Select(x => x.name).ToArray());

                ClearModule(Run);
                AddModuleRow(Run, Run, RunVersion, null);
                AddModuleRow(Run, "PELBETOR.UpdaterNet.dll", "", bytes);
                Assert.False(PgApp.IsUpdateValiableOnPgApp());
                Assert.Equal(bytes, File.ReadAllBytes(pathDll));

                AddModuleRow(Run, "Missing.dat", "", null);
                // Any row for a file that is absent on disk and has no stored data turns the
                // result back to true.
                Assert.True(PgApp.IsUpdateValiableOnPgApp());

                ClearModule(Run);
                AddModuleRow(Run, Run, "1.0.0.0", null);          // older than FinishDevelopVer
                Assert.False(PgApp.IsUpdateValiableOnPgApp());

                ClearModule(Run);
                AddModuleRow(Run, Run, "99.0.0.0", null);
                Assert.True(PgApp.IsUpdateValiableOnPgApp());

                ClearModule(Run);
                // An empty table means there is nothing to update.
                Assert.False(PgApp.IsUpdateValiableOnPgApp());
            }
            finally
            {
                // Puts the dll back if a check left it missing, so later tests in the same folder
                // can still load it.
                if (!File.Exists(pathDll)) File.WriteAllBytes(pathDll, bytes);
                ClearModule(Run);
            }
        }

        // G1 through the example: started without the UpdaterNet and Newtonsoft dlls, it writes both back and opens its window
        [Fact]
        public void Example_RestoresMissingDllsFromPostgres()
        {
            var dir = CopyExample();
            var names = new[] { "PELBETOR.UpdaterNet.dll", "Newtonsoft.Json.dll" };
            // The bytes are read before the files are deleted, so they can be stored as large
            // objects and compared after the restore.
            var bytes = names.Select(x => File.ReadAllBytes(Path.Combine(dir, x))).ToArray();
            ClearModule(RunExample);
            for (int i = 0; i < names.Length; i++)
            {
                AddModuleRow(RunExample, names[i], "", bytes[i]);
                File.Delete(Path.Combine(dir, names[i]));
            }
            var process = StartExample(dir, "");
            try
            {
                Assert.True(WaitFor(() => InfoCount(dir) >= 1, 90));
                for (int i = 0; i < names.Length; i++)
                    Assert.Equal(bytes[i], File.ReadAllBytes(Path.Combine(dir, names[i])));
                // The wait for the example to stop is expected to time out. The example keeps
                // running after restoring its dlls instead of exiting for an update.
                Assert.False(WaitFor(() => !Runs(Path.Combine(dir, RunExample)), 5));
            }
            finally
            {
                KillGroup(process);
                ClearModule(RunExample);
            }
        }

        // G2: the list holds the rows whose file is missing or of another version
        [Fact]
        public void IsUpdateValiableOnPgAppByJson_ListsWhatNeedsUpdate()
        {
            try
            {
                ClearModule(Run);
                Assert.False(PgApp.IsUpdateValiableOnPgAppByJson().Isupdate);

                AddModuleRow(Run, Run, RunVersion, null);
                AddModuleRow(Run, "Missing.dat", "", new byte[] { 1 });
                AddModuleRow(Run, "PELBETOR.dll", "9.9.9.9", null);
                AddModuleRow(Run, "PELBETOR.Common.dll", CommonMethod.GetVersionStringFile(Path.Combine(DirExe, "PELBETOR.Common.dll")), null);

                var update = PgApp.IsUpdateValiableOnPgAppByJson();

                Assert.True(update.Isupdate);
                Assert.Equal(new[] { "Missing.dat", "PELBETOR.dll" }, update.DsUpdate.Select(x => x.name).OrderBy(x => x).ToArray());
            }
            finally
            {
                ClearModule(Run);
            }
        }

        // G3: nothing to update: the dialog closes without starting ZipExtractor
        [Fact]
        public void ShowDialogDownload_NothingToUpdate()
        {
            ClearModule(Run);
            // With no rows, both overloads return false, meaning no extractor was started.
            Assert.False(PgApp.ShowDialogDownload());
            Assert.False(PgApp.ShowDialogDownloadByJson(new EPgAppUpdate()));
        }

        // G3 through the example: the missing file comes from its large object, the program restarts and shows TenBV
        [Fact]
        public void Example_InstallsMissingFileFromPostgres()
        {
            var dir = CopyExample();
            // Per the assert at 756, this file makes the example's info show the code and hospital
            // name joined by a hyphen: "79001-Benh vien A".
            File.WriteAllText(Path.Combine(dir, "InfoDbPg.json"), "{\"VersionPg\":\"15\",\"Mabvbh\":\"79001\",\"Tenbv\":\"Benh vien A\"}");
            ClearModule(RunExample);
            AddModuleRow(RunExample, RunExample, "1.0.0.0", null);
            AddModuleRow(RunExample, "Extra2.dat", "", System.Text.Encoding.UTF8.GetBytes("pg data"));
            var process = StartExample(dir, "");
            try
            {
                Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "Extra2.dat")) && InfoCount(dir) >= 1, 90));
                Assert.Equal("pg data", File.ReadAllText(Path.Combine(dir, "Extra2.dat")));
                var info = File.ReadAllText(GasFiles("ClientConnection/1.ApplicationInfo/[" + Path.GetFileName(dir) + "]").First());
                Assert.Contains("TenBV:79001-Benh vien A", info);
            }
            finally
            {
                KillGroup(process);
                ClearModule(RunExample);
            }
        }

        // G4
        [Fact]
        public void VersionPgAndTenBV_ReadInfoDbPg()
        {
            try
            {
                // Before the file exists, VersionPg is null and TenBV gives "-".
                Assert.Null(PgApp.VersionPg());
                Assert.Equal("-", PgApp.TenBV());
                File.WriteAllText(CommonVar.PathInfoDbPg, "{\"VersionPg\":\"15.2\",\"Mabvbh\":\"79001\",\"Tenbv\":\"BV A\"}");
                Assert.Equal("15.2", PgApp.VersionPg());
                Assert.Equal("79001-BV A", PgApp.TenBV());
                Assert.Equal("79001", CommonSystem.mabvbh);
                File.WriteAllText(CommonVar.PathInfoDbPg, "{not json");
                // Malformed JSON falls back to "-" instead of throwing.
                Assert.Equal("-", PgApp.TenBV());
            }
            finally
            {
                // Deleted so that later tests start without the file again.
                File.Delete(CommonVar.PathInfoDbPg);
            }
        }

        // G5
        [Fact]
        public void SendApplicationInfo_WritesInfoOnGas()
        {
            // The Gas folder keeps files from earlier runs, so the test counts before and expects
            // exactly one more file after the call.
            var before = GasFiles("ClientConnection/1.ApplicationInfo").Length;
            PgApp.SendApplicationInfo();
            var files = GasFiles("ClientConnection/1.ApplicationInfo");
            Assert.Equal(before + 1, files.Length);
            var newest = files.OrderBy(x => new FileInfo(x).LastWriteTime).Last();
            // The new file's path carries the program folder name in brackets, and its content
            // carries the executable name between pipes.
            Assert.Contains("[" + CommonVar.NameDirExeRunning + "]", newest);
            Assert.Contains("|xunit.console.exe|", File.ReadAllText(newest));
        }
    }
}
