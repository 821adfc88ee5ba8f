using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using PELBETOR.UpdaterNet;
using Xunit;
using static PELBETOR.Tests.Helpers;

namespace PELBETOR.Tests
{
    public class UpdaterNetTests
    {
        /// <summary>
        /// Release folder the example's updater reads, named after its executable.
        /// </summary>
        const string ReleaseDir = "HosApplication/PELBETOR.Example.exe";

        // U1, U4: the example finds a newer release, downloads what differs ahead, ZipExtractor installs it and restarts the program
        [Fact]
        public void StartCustom_InstallsTheChangedFileAndRestarts()
        {
            var dir = CopyExample();
            WriteGasFile(ReleaseDir + "/version.txt", "9.0.0.0");
            // The Gas dll is copied unchanged, so its md5 matches and Extra.dat is the one file
            // with new content.
            File.Copy(Path.Combine(dir, "PELBETOR.Gas.dll"), Path.Combine(GasRoot, ReleaseDir, "PELBETOR.Gas.dll"));
            WriteGasFile(ReleaseDir + "/Extra.dat", "new");
            var process = StartExample(dir, "");
            try
            {
                // Waits for the new file, for at least two InfoCount entries after the restart,
                // and for no [Content_Types].xml left in the copy.
                Assert.True(WaitFor(() => File.Exists(Path.Combine(dir, "Extra.dat")) && InfoCount(dir) >= 2
                    && !File.Exists(Path.Combine(dir, "[Content_Types].xml")), 90));
                Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "Extra.dat")));
            }
            finally
            {
                KillGroup(process);
                Directory.Delete(Path.Combine(GasRoot, ReleaseDir), true);
            }
        }

        // U2, U4: nothing newer: the window stays; a newer example: the active user's update installs it with an old file's
        // new content, starts it again with its argument, and the new version keeps its window open
        [Fact]
        public void StartActiveUser_InstallsTheNewerVersionAndRestarts()
        {
            var dir = CopyExample();
            var pathExe = Path.Combine(dir, "PELBETOR.Example.exe");
            File.WriteAllText(Path.Combine(dir, "Extra.dat"), "old");
            WriteGasFile(ReleaseDir + "/version.txt", "1.0.0.0");
            WriteGasFile(ReleaseDir + "/Extra.dat", "new");
            var process = StartExample(dir, "activeuser");
            try
            {
                Assert.True(WaitFor(() => InfoCount(dir) >= 1, 90));
                // Passes only if the command line with activeuser is seen running for the whole 5
                // seconds, that is, the program did not exit.
                Assert.False(WaitFor(() => !Runs(pathExe + " activeuser"), 5));
                Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "Extra.dat")));
                KillGroup(process);

                WriteGasFile(ReleaseDir + "/version.txt", "2.0.0.0");
                // Version.cs only feeds the AssemblyFileVersion to mcs. mcs compiles the example's
                // Program.cs straight into the release folder against the copy's dlls. The file is
                // deleted afterwards so it is not part of the release.
                var version = WriteGasFile(ReleaseDir + "/Version.cs", "[assembly: System.Reflection.AssemblyFileVersion(\"2.0.0.0\")]");
                var source = Path.Combine(DirExample, "Program.cs");
                Process.Start(new ProcessStartInfo("mcs", "-target:winexe -out:" + Path.Combine(GasRoot, ReleaseDir, "PELBETOR.Example.exe") +
                    " -r:System.Windows.Forms.dll -r:" + Path.Combine(dir, "PELBETOR.Gas.dll") + " -r:" + Path.Combine(dir, "PELBETOR.UpdaterNet.dll") +
                    " " + source + " " + version) { UseShellExecute = false }).WaitForExit();
                File.Delete(version);
                // Reassigned so the finally block kills the second process group.
                process = StartExample(dir, "activeuser");
                // InfoCount still includes the first run's files, hence at least 3.
                Assert.True(WaitFor(() => File.ReadAllText(Path.Combine(dir, "Extra.dat")) == "new" && InfoCount(dir) >= 3, 90));
                // The file version proves the executable itself was replaced.
                Assert.Equal("2.0.0.0", FileVersionInfo.GetVersionInfo(pathExe).FileVersion);
                Assert.False(WaitFor(() => !Runs(pathExe + " activeuser"), 5));
            }
            finally
            {
                KillGroup(process);
                Directory.Delete(Path.Combine(GasRoot, ReleaseDir), true);
            }
        }

        // U3: only the files whose md5 differs are downloaded (gzip from Gas), un-gzipped, checked and zipped
        [Fact]
        public void DownloadFile_ZipsOnlyTheFilesThatDiffer()
        {
            // Same.dat in DirExe matches the Gas copy byte for byte, so its md5 is equal and it
            // must be skipped.
            File.WriteAllText(Path.Combine(DirExe, "Same.dat"), "same");
            WriteGasFile("HosApplication/U3.exe/version.txt", "1.0.0.0");
            WriteGasFile("HosApplication/U3.exe/Same.dat", "same");
            WriteGasFile("HosApplication/U3.exe/New.dat", "new content");
            string url;
            using (var client = new WebClient())
                url = (string)Newtonsoft.Json.Linq.JObject.Parse(client.DownloadString(ClsCustom.UrlGas + "?nameExe=U3.exe"))["url"];

            var zip = ClsCustom.DownloadFile(url);

            using (var archive = ZipFile.OpenRead(zip))
            {
                var names = archive.Entries.Select(x => x.FullName).ToList();
                Assert.Contains("New.dat", names);
                Assert.DoesNotContain("Same.dat", names);
                using (var reader = new StreamReader(archive.GetEntry("New.dat").Open()))
                    Assert.Equal("new content", reader.ReadToEnd());
            }
        }

        [Fact]
        public void DownloadGasFile_PlainDownloadAndAlreadyDownloaded()
        {
            var source = Path.Combine(NewTempDir(), "Plain.dat");
            File.WriteAllText(source, "plain");
            var gasFile = new GasFile { name = "Plain.dat", md5Checksum = ClsCustom.GetMD5Checksum(source), downloadUrl = new Uri(source).AbsoluteUri };

            var path = ClsCustom.DownloadGasFile(gasFile);
            Assert.Equal("plain", File.ReadAllText(path));

            // the same md5 already in the download folder: no download (the url goes nowhere)
            gasFile.downloadUrl = "http://127.0.0.1:1/nothing";
            Assert.Equal(path, ClsCustom.DownloadGasFile(gasFile));
            // a name leaving the download folder is refused
            Assert.Equal("", ClsCustom.DownloadGasFile(new GasFile { name = "../escape.dat", md5Checksum = "", downloadUrl = gasFile.downloadUrl }));
        }

        [Fact]
        public void DownloadFile_BadJsonAndEmptyListGiveNothing()
        {
            Assert.Equal("", ClsCustom.DownloadFile("not json"));
            Assert.Equal("", ClsCustom.DownloadFile("[]"));
            // a file whose md5 never matches: nothing of the update is installed, not even the good file before it
            var source = Path.Combine(NewTempDir(), "Good.dat");
            File.WriteAllText(source, "good");
            // Both entries download the same content, but Bad.dat's declared md5 of 00 can never
            // match it.
            var url = new Uri(source).AbsoluteUri;
            Assert.Equal("", ClsCustom.DownloadFile(Newtonsoft.Json.JsonConvert.SerializeObject(new[] {
                new GasFile { name = "Good.dat", md5Checksum = ClsCustom.GetMD5Checksum(source), downloadUrl = url },
                new GasFile { name = "Bad.dat", md5Checksum = "00", downloadUrl = url } })));
            Assert.Equal("", ClsCustom.ZipFilesAfterDownload(new List<string>()));
        }

        [Fact]
        public void AutoUpdaterStart_FailedCheckReportsNull()
        {
            var reported = false;
            // Starts non-null, so Assert.Null proves the handler was given null.
            UpdateInfoEventArgs result = new UpdateInfoEventArgs();
            AutoUpdater.CheckForUpdateEventHandler handler = args => { reported = true; result = args; };
            AutoUpdater.CheckForUpdateEvent += handler;
            try
            {
                // Port 1 on localhost refuses connections, so the check fails. The asserts right
                // after rely on the event firing before Start returns.
                AutoUpdater.Start("http://127.0.0.1:1/");
            }
            finally
            {
                // The event is static, so the handler is removed even if Start throws, keeping it
                // from firing in other tests.
                AutoUpdater.CheckForUpdateEvent -= handler;
            }
            Assert.True(reported);
            Assert.Null(result);
        }

        // U5
        [Fact]
        public void RunExeHiddenDirectFile_RunsTheProgram()
        {
            var path = Path.Combine(NewTempDir(), "ran.txt");
            // Writes a file through the shell. The wait allows for the program finishing after the
            // call returns.
            ClsCustom.RunExeHiddenDirectFile("/bin/sh", "-c \"echo ran > '" + path + "'\"");
            Assert.True(WaitFor(() => File.Exists(path), 10));
            // A missing executable only has to return without throwing.
            ClsCustom.RunExeHiddenDirectFile(Path.Combine(NewTempDir(), "missing.exe"), "");
        }

        // U6
        [Fact]
        public void IsThrowError_ReadsTheDebugFile()
        {
            var pathDebug = Path.Combine(DirExe, "PELBETOR.UpdaterNet.dll.debug");
            try
            {
                // Expects no debug file at first. The checks below show that both key and value
                // are read case-insensitively.
                Assert.False(ClsCustom.IsThrowError);
                File.WriteAllText(pathDebug, "isthrowerror=TRUE");
                Assert.True(ClsCustom.IsThrowError);
                File.WriteAllText(pathDebug, "IsThrowError=false");
                Assert.False(ClsCustom.IsThrowError);
            }
            finally
            {
                File.Delete(pathDebug);
            }
        }
    }
}
