using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Dalsavex.Data;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Runs the player (mono Player.exe beside the tests) with LANG=it_IT.UTF-8, pipes the console commands
    /// (then quit) and returns what it printed (standard output and error).
    /// </summary>
    public static class PlayerRun
    {
        /// <summary>
        /// A fresh empty data folder.
        /// </summary>
        public static string NewDataFolder()
        {
            return Path.Combine(Path.GetTempPath(), "evbetro-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// A fresh data folder with the test backup (data/backup.json) restored through the program.
        /// </summary>
        public static string Restored()
        {
            string data = NewDataFolder();
            Run(new[] { "send AppManager Restore", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "backup.json"), "wait 3" }, data);
            return data;
        }

        /// <summary>
        /// Runs the SQL (values as @p0, @p1...) on the data folder's dati.db and returns its rows.
        /// </summary>
        public static DataTable Query(string data, string sql, params object[] args)
        {
            DB db = new DB(Path.Combine(data, "dati.db"));
            db.Open();
            DataTable dt = db.GetDataTable(sql, args);
            db.Close();
            return dt;
        }

        /// <summary>
        /// Each part is found in the output after the one before it.
        /// </summary>
        public static void InOrder(string output, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = output.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, "not shown after position " + at + ": " + part + "\n" + output);
                at = found + part.Length;
            }
        }

        /// <summary>
        /// data: the data folder (a fresh one when null); language: --language (from LANG when null); port:
        /// --port (a missing device when null); env: more environment variables. Throws TimeoutException
        /// (with the output so far) when the player has not ended after timeoutSeconds.
        /// </summary>
        public static string Run(IEnumerable<string> commands, string data = null, string language = null, string port = null,
            IDictionary<string, string> env = null, int timeoutSeconds = 60)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string args = "\"" + Path.Combine(dir, "Player.exe") + "\" --data \"" + (data ?? NewDataFolder()) + "\" --port \""
                + (port ?? "/nonexistent/ttyUSB0") + "\"" + (language != null ? " --language " + language : "");
            ProcessStartInfo info = new ProcessStartInfo("mono", args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = dir,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.EnvironmentVariables["LANG"] = "it_IT.UTF-8";
            if (env != null)
                foreach (KeyValuePair<string, string> pair in env)
                    info.EnvironmentVariables[pair.Key] = pair.Value;

            StringBuilder output = new StringBuilder();
            using (Process player = new Process { StartInfo = info })
            {
                player.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                player.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
                player.Start();
                player.BeginOutputReadLine();
                player.BeginErrorReadLine();
                using (StreamWriter input = new StreamWriter(player.StandardInput.BaseStream, new UTF8Encoding(false)))
                {
                    foreach (string command in commands)
                        input.WriteLine(command);
                    input.WriteLine("quit");
                }
                if (!player.WaitForExit(timeoutSeconds * 1000))
                {
                    player.Kill();
                    lock (output)
                        throw new TimeoutException("player still running after " + timeoutSeconds + " s:\n" + output);
                }
                player.WaitForExit();
            }
            lock (output)
                return output.ToString();
        }
    }
}
