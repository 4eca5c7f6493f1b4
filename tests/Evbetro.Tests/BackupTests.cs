using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Job "Backup and restore": GUIManager.BackUp / Restore with the file dialog, through the player.
    /// </summary>
    public class BackupTests
    {
        private static readonly string[] Tables = { "ConfigEvbetroUCI", "Subacquei", "Device", "Localita", "Siti", "FreeDive",
            "FreeProfilePoint", "GaugeDive", "GaugeProfilePoint", "ScubaDive", "ScubaProfilePoint" };

        // The restore sets its status a second after the path; the interface poll overwrites it every 2 s, so look often.
        private static string[] Restore(string path)
        {
            return new[] { "send AppManager Restore", path, "wait 0.9" }.Concat(Enumerable.Range(0, 40)
                .SelectMany(i => new[] { "frames 2", "show StatusText" })).ToArray();
        }

        // Every row of the backed-up tables, table by table.
        private static List<string> Dump(string data)
        {
            return Tables.Select(t => t + ": " + string.Join("\n", PlayerRun.Query(data, "SELECT * FROM " + t + " ORDER BY ID").Rows
                .Select(r => string.Join("|", r.Values)))).ToList();
        }

        [Fact]
        public void BackupRestoresEverythingIntoAFreshFolderWhileNotABackupOrCancelChangesNothing()
        {
            string backup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "backup.json");
            string data = PlayerRun.NewDataFolder(), copy = data + ".json", other = PlayerRun.NewDataFolder();

            // The test backup into a fresh folder: every row of it is there, decimals included.
            string output = PlayerRun.Run(Restore(backup), data);
            Assert.Contains("Text.text = Ripristino effettuato", output);
            JObject json = JObject.Parse(File.ReadAllText(backup));
            foreach (string table in Tables)
                Assert.Equal(((JArray)json[table]).Count, PlayerRun.Query(data, "SELECT ID FROM " + table).Rows.Count);
            Assert.Equal("12345|1|172|Cartesio di Mario", string.Join("|", PlayerRun.Query(data,
                "SELECT serial_number, model_type, fw_version, name FROM Device").Rows[0].Values));
            Assert.Equal("Punta Chiappa|44,3236|Portofino", string.Join("|", PlayerRun.Query(data, "SELECT nome_sito, latitudine, nome_localita FROM Siti "
                + "JOIN Localita ON Localita.ID = ID_Localita WHERE Siti.ID = 1").Rows[0].Values));
            Assert.Equal(39.3, (double)PlayerRun.Query(data, "SELECT Depth FROM ScubaProfilePoint WHERE ID = 101").Rows[0]["Depth"]);

            // An air temperature with decimals and a note with quotes, as the dive panels save them.
            PlayerRun.Query(data, "UPDATE ScubaDive SET AirTemperature = 24.5, Note = @p0 WHERE ID = 1", "Vista una \"cernia\"");
            List<string> before = Dump(data);

            // Backup written, and one that cannot be written says so; cancelled dialogs and files that are missing or not a
            // backup leave the data and say so.
            string notJson = data + ".txt", notBackup = data + "-other.json", missing = data + "-missing.json";
            File.WriteAllText(notJson, "non un backup");
            File.WriteAllText(notBackup, "{\"Subacquei\":[]}");
            output = PlayerRun.Run(new[] { "send AppManager BackUp", copy, "send AppManager BackUp", "/nonexistent/backup.json", "show StatusText",
                "show PanelBlocker", "send AppManager BackUp", "cancel", "send AppManager Restore", "cancel",
                "frames 2", "show StatusText" }.Concat(Restore(notJson)).Concat(Restore(notBackup)).Concat(Restore(missing)).Concat(new[] { "show PanelBlocker" }), data);
            Assert.DoesNotContain("Exception", output);
            Assert.Equal(before, Dump(data));
            string[] restores = output.Split(new[] { "Load Backup" }, StringSplitOptions.None);
            Assert.Equal(5, restores.Length);
            PlayerRun.InOrder(restores[0], "Text.text = Backup corrotto", "PanelBlocker active=false");
            Assert.DoesNotContain("Ripristino", restores[1]);
            Assert.Contains("Text.text = Backup corrotto", restores[2]);
            Assert.Contains("Text.text = Backup corrotto", restores[3]);
            PlayerRun.InOrder(restores[4], "Text.text = Backup corrotto", "PanelBlocker active=false");
            Assert.Equal("24.5", (string)JObject.Parse(File.ReadAllText(copy))["ScubaDive"][0]["AirTemperature"]);

            // That backup restored into another fresh folder gives back the same rows.
            output = PlayerRun.Run(Restore(copy), other);
            Assert.Contains("Text.text = Ripristino effettuato", output);
            Assert.Equal(before, Dump(other));
            Assert.Equal(24.5, (double)PlayerRun.Query(other, "SELECT AirTemperature FROM ScubaDive WHERE ID = 1").Rows[0]["AirTemperature"]);
        }
    }
}
