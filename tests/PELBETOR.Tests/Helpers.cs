/*
 * Shared helpers for the updater tests. They write files under the folder named by
 * PELBETOR_GAS_ROOT, query and reset the public.module table through Npgsql, copy the built
 * example program into a fresh temp folder, run it under mono, poll for results and kill it. A
 * test typically calls CopyExample and StartExample, waits with WaitFor on files or InfoCount, and
 * calls KillGroup in a finally block. All state lives on disk, in the database or in /proc, which
 * is why the assembly attribute turns off parallel test runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using PELBETOR.UpdaterNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELBETOR.Tests
{
    /// <summary>
    /// The Gas stand-in's folder, the tests' database and the example program run in a folder of its own.
    /// </summary>
    static class Helpers
    {
        public static readonly string GasRoot = Environment.GetEnvironmentVariable("PELBETOR_GAS_ROOT");
        public static readonly string DirExe = Path.GetDirectoryName(ClsCustom.PathExeRuning);
        /// <summary>
        /// Climbs five folder levels up from the test binary's folder to reach the repository's
        /// example project.
        /// </summary>
        public static readonly string DirExample = Path.GetFullPath(Path.Combine(DirExe, "../../../../../example"));

        public static string NewTempDir()
        {
            // Gives each copy its own folder name, pelbetor- followed by 8 hex digits of a new
            // Guid; InfoCount depends on that name being unique.
            var dir = Path.Combine(Path.GetTempPath(), "pelbetor-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string WriteGasFile(string relPath, string content)
        {
            var path = Path.Combine(GasRoot, relPath);
            // Creates any missing parent folders, so a test can write into a release folder that
            // does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public static string[] GasFiles(string relDir)
        {
            var dir = Path.Combine(GasRoot, relDir);
            // A missing folder gives an empty array instead of an exception, so counts start at
            // zero.
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 300 ms until the deadline. The call after the loop gives the condition
            // one more try, but outside the try block, so an IOException there reaches the test.
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(300))
                try
                {
                    if (condition()) return true;
                }
                catch (IOException) { }     // a file in the middle of being replaced
            return condition();
        }

        /// <summary>Whether a running process has <paramref name="text"/> in its command line (arguments joined by spaces).</summary>
        public static bool Runs(string text)
        {
            // Linux only: reads /proc/<pid>/cmdline, where arguments are NUL-separated. Entries
            // without a readable cmdline, such as non-process folders or processes that just
            // exited, count as no match.
            return Directory.GetDirectories("/proc").Any(x =>
            {
                try
                {
                    return File.ReadAllText(x + "/cmdline").Replace('\0', ' ').Contains(text);
                }
                catch (Exception)
                {
                    return false;
                }
            });
        }

        public static object Sql(string sql, params object[] values)
        {
            // Opens a new connection per call from the App connection string. Values bind by
            // position to @p0, @p1 and so on, and the result is the first column of the first row.
            using (var conn = new NpgsqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["App"].ConnectionString))
            using (var cmd = new NpgsqlCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, values[i]);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>public.module from the shipped file, emptied of the rows of program <paramref name="run"/>.</summary>
        public static void ClearModule(string run)
        {
            // Runs the shipped module.sql first. Large objects are unlinked before the rows are
            // deleted, because the noid column is the only reference to them here. count() folds
            // the unlink calls into one scalar.
            Sql(File.ReadAllText(Path.Combine(DirExe, "module.sql")));
            Sql("SELECT count(lo_unlink(noid::bigint::oid)) FROM public.module WHERE run = @p0 AND noid > 0", run);
            Sql("DELETE FROM public.module WHERE run = @p0", run);
        }

        public static void AddModuleRow(string run, string name, string versionFile, byte[] bytes)
        {
            // A null bytes gives noid 0, which ClearModule skips; otherwise lo_from_bytea creates
            // a large object and its oid is stored. The fourth value is always passed, even when
            // the SQL does not use @p3.
            Sql("INSERT INTO public.module (module, name, folder, version, version_file, noid, run) VALUES ('Tests', @p0, '', '1.0', @p1, " +
                (bytes == null ? "0" : "lo_from_bytea(0, @p3)::bigint") + ", @p2)", name, versionFile, run, bytes ?? new byte[0]);
        }

        /// <summary>Copies the example program into a folder of its own and starts it there in a process group of its own.</summary>
        public static string CopyExample()
        {
            var dir = Path.Combine(DirExample, "bin/Debug/net48");
            var copy = NewTempDir();
            // Only top-level files are copied; subfolders of the build output are left out.
            foreach (var file in Directory.GetFiles(dir))
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            return copy;
        }

        public static Process StartExample(string dir, string args)
        {
            // setsid puts mono in a new session whose process group id is this process's id, which
            // lets KillGroup reach it and anything it starts. MONO_IOMAP=all makes Mono map
            // Windows-style paths and letter case.
            var info = new ProcessStartInfo("setsid", "mono " + Path.Combine(dir, "PELBETOR.Example.exe") + " " + args) { WorkingDirectory = dir, UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        public static void KillGroup(Process process)
        {
            // The negative id after -- sends SIGKILL to the whole process group, so restarted
            // programs die too; the call waits for kill to finish.
            Process.Start("kill", "-9 -- -" + process.Id).WaitForExit();
        }

        public static int InfoCount(string dirExample)
        {
            // Counts files under a folder named after the copy's folder name in brackets, so runs
            // from different copies are counted separately.
            return GasFiles("ClientConnection/1.ApplicationInfo/[" + Path.GetFileName(dirExample) + "]").Length;
        }
    }
}
