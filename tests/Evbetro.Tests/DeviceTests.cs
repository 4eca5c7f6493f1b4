/*
 * Runs the player against the DiveComputer.exe device program. DiveComputerRun links a socat
 * pseudo-terminal pair and starts that program on the far end with a device.json written from the
 * given firmware and model, collecting its stdout as a log. Each test drives the player with
 * scripted commands through PlayerRun.Run. It then checks the object states the player prints,
 * what the device logged, and the rows PlayerRun.Query reads from the data folder. Plug, Stop and
 * Unplug can be called from timers or a thread while a run is in progress, and Dispose always
 * unplugs and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// socat's pseudo-terminal pair with the dive computer stand-in (DiveComputer.exe, SN 12345, SI units, 24 h,
    /// the dives of data/dives.json) on its far end; Port is the player's end. Needs socat and, for both
    /// programs' SerialPort, the LD_PRELOAD of ptyshim.so the test run has.
    /// </summary>
    public sealed class DiveComputerRun : IDisposable
    {
        /// <summary>
        /// One folder holds device.json and both pseudo-terminal links; description is set in the
        /// constructor.
        /// </summary>
        readonly string dir = PlayerRun.NewDataFolder(), description;
        /// <summary>
        /// Filled from the process's output thread and read by the tests, so every access takes the
        /// lock.
        /// </summary>
        readonly StringBuilder log = new StringBuilder();
        /// <summary>
        /// Replaced on each Plug, so Stop and Unplug act on the latest processes.
        /// </summary>
        Process socat, device;

        /// <summary>
        /// The serial is fixed at 12345, while firmware and model vary per test. The device is
        /// already plugged in when the constructor returns.
        /// </summary>
        public DiveComputerRun(int firmware, int model = 1)
        {
            Directory.CreateDirectory(dir);
            description = Path.Combine(dir, "device.json");
            File.WriteAllText(description, "{ \"serial\": 12345, \"model\": " + model + ", \"firmware\": " + firmware + " }");
            Plug();
        }

        /// <summary>
        /// The interface is plugged in: socat makes the port, the stand-in answers on its far end.
        /// </summary>
        public void Plug()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Log length before this start, so the wait below ends on the first line this process
            // prints rather than on older log.
            int printed = Log.Length;
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Port + " pty,raw,echo=0,link=" + Port + ".device")
                { UseShellExecute = false });
            // Waits at most 50 × 100 ms = 5 s, and only for the device-side link, before the
            // program opens it.
            for (int i = 0; i < 50 && !File.Exists(Port + ".device"); i++)
                Thread.Sleep(100);
            // Each argument is quoted so that paths with spaces reach mono as single arguments.
            device = new Process { StartInfo = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(bin, "DiveComputer.exe"),
                Port + ".device", description, Path.Combine(bin, "data", "dives.json") }.Select(a => "\"" + a + "\"")))
                { UseShellExecute = false, RedirectStandardOutput = true } };
            // Null Data arrives when the output stream closes and is skipped.
            device.OutputDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
            device.Start();
            device.BeginOutputReadLine();
            // Waits up to 10 s for the first printed line, taken as the device being ready; if
            // nothing comes, Plug returns anyway.
            for (int i = 0; i < 100 && Log.Length == printed; i++)
                Thread.Sleep(100);
        }

        public string Port { get { return Path.Combine(dir, "port"); } }

        /// <summary>
        /// What the stand-in printed: the commands it answered and what was written to it.
        /// </summary>
        public string Log { get { lock (log) return log.ToString(); } }

        /// <summary>
        /// The stand-in stops answering; the port stays.
        /// </summary>
        public void Stop()
        {
            // Kills only a running process, then waits for its exit. Stop can therefore be called
            // again, or after the process ended by itself, without throwing.
            if (!device.HasExited)
                device.Kill();
            device.WaitForExit();
        }

        /// <summary>
        /// The interface is pulled out with the device before it: both stop and the port goes.
        /// </summary>
        public void Unplug()
        {
            // The device program stops first, then socat; once the links are deleted the port path
            // no longer exists. Dispose calls this again after a test's own Unplug, which works
            // because both processes have already exited and File.Delete ignores a missing file.
            Stop();
            if (!socat.HasExited)
                socat.Kill();
            socat.WaitForExit();
            File.Delete(Port);
            File.Delete(Port + ".device");
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Counts non-overlapping literal occurrences; Regex.Escape keeps characters in part from
        /// acting as pattern syntax.
        /// </summary>
        public static int Count(string text, string part)
        {
            return Regex.Matches(text, Regex.Escape(part)).Count;
        }
    }

    public class DeviceDetectionTests
    {
        [Fact]
        public void ANewDeviceIsStoredAndOfferedForRenamingAKnownOneUpdatedAndALostOneShownGone()
        {
            // A named data folder lets the second run see the Device row the first run stored.
            string data = PlayerRun.NewDataFolder();
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                string found = PlayerRun.Run(new[] { "wait 7", "show StatusText", "show IconaConnessioneOK", "show PanelCambiaNome",
                    "show if_nomeDev", "show PanelConfermaSynch" }, data, port: computer.Port).Replace("\r", "");
                PlayerRun.InOrder(found, "Text.text = Dispositivo 12345 collegato", "IconaConnessioneOK active=true",
                    "PanelCambiaNome active=true", "InputField.text = 12345", "PanelConfermaSynch active=true");
                var device = PlayerRun.Query(data, "SELECT model_type, fw_version, serial_number, name, ultima_sincronizzazione FROM Device").Rows.Single();
                // Model 1 is the constructor's default and 900 the firmware given, and the name
                // starts as the serial. The sync time is kept aside for the comparison at the end.
                Assert.Equal("1|900|12345|12345", string.Join("|", device.Values.Take(4)));

                // Known now: its sync time is updated, no rename. Then the interface is pulled out while the device answers,
                // plugged in again, and the stand-in stops answering with the port left.
                using (new Timer(_ => computer.Unplug(), null, 25000, Timeout.Infinite))
                using (new Timer(_ => computer.Plug(), null, 39000, Timeout.Infinite))
                using (new Timer(_ => computer.Stop(), null, 55000, Timeout.Infinite))
                {
                    // The timers count from their creation just before this run: unplug at 25 s,
                    // plug at 39 s, stop at 55 s. The waits put the shows at about 14, 36, 50 and
                    // 70 s. Those read connected, then no interface, then connected again, then
                    // the port present but the device gone. The 90 s timeout covers the 70 s of
                    // waits.
                    string known = PlayerRun.Run(new[] { "wait 14", "show IconaDeviceConnesso", "show PanelCambiaNome", "show IconaConnessioneOK",
                        "wait 22", "show IconaConnessioneOK", "show IconaConnessioneKO", "show StatusText", "show IconaDeviceDisconnesso", "wait 14",
                        "show StatusText", "wait 20", "show IconaConnessioneOK", "show IconaDeviceConnesso", "show IconaDeviceDisconnesso" },
                        data, port: computer.Port, timeoutSeconds: 90).Replace("\r", "");
                    PlayerRun.InOrder(known, "IconaDeviceConnesso active=true", "PanelCambiaNome active=false", "IconaConnessioneOK active=true",
                        "IconaConnessioneOK active=false", "IconaConnessioneKO active=true", "Text.text = Collegare l'interfaccia USB",
                        "IconaDeviceDisconnesso active=true", "Text.text = Dispositivo 12345 collegato", "IconaConnessioneOK active=true",
                        "IconaDeviceConnesso active=false", "IconaDeviceDisconnesso active=true");
                }
                // The second run has rewritten the sync time of the same single Device row.
                Assert.NotEqual(device["ultima_sincronizzazione"], PlayerRun.Query(data, "SELECT ultima_sincronizzazione FROM Device").Rows.Single()["ultima_sincronizzazione"]);
            }
        }

        [Fact]
        public void AFirmwareWithNoCompatibleApiOpensTheUpdateInstructions()
        {
            string data = PlayerRun.NewDataFolder();
            using (DiveComputerRun computer = new DiveComputerRun(150))
            {
                // Firmware 150 brings up the update instructions panel, and no Device row is
                // stored.
                string output = PlayerRun.Run(new[] { "wait 7", "show PanelIstruzioniAggiornamento" }, data, port: computer.Port);

                Assert.Contains("PanelIstruzioniAggiornamento active=true", output);
                Assert.Empty(PlayerRun.Query(data, "SELECT ID FROM Device").Rows);
            }
        }
    }

    public class DeviceDownloadTests
    {
        /// <summary>
        /// One case per labelled firmware and model pair; all must store the same dives.
        /// </summary>
        [Theory]
        [InlineData(163, 2)] // V0
        [InlineData(167, 1)] // V1
        [InlineData(172, 2)] // V2
        public void TheLogbookDownloadBringsEveryKindOfDiveOnceWithItsProfile(int firmware, int model)
        {
            string data = PlayerRun.NewDataFolder();
            using (DiveComputerRun computer = new DiveComputerRun(firmware, model))
            {
                // The popup is closed and reopened after the download to check that the status
                // text stays at the finished message.
                string output = PlayerRun.Run(new[] { "wait 7", "send AppManager CommitSynch", "wait 5", "show PanelSincronizza/LoadingBar",
                    "show StatusText", "show ScrollerController", "send AppManager ClosePopup PanelSincronizza",
                    "send AppManager OpenPopup PanelSincronizza", "wait 4", "show StatusText" }, data, port: computer.Port).Replace("\r", "");

                // Four dives, newest first.
                PlayerRun.InOrder(output, "Image.fillAmount = 1", "Text.text = Sincronizzazione terminata",
                    "Righe = [1 3 03/06/2026 11:00:00  ---, 1 2 02/06/2026 09:15:00  ---, 2 1 01/06/2026 14:30:00  ---, 1 0 01/06/2026 10:00:00  ---]",
                    "Text.text = Sincronizzazione terminata");
                // Each dive is requested once, giving four dive requests and three header table
                // reads.
                Assert.Equal(4, DiveComputerRun.Count(computer.Log, "dive "));
                Assert.Equal(3, DiveComputerRun.Count(computer.Log, "header table"));
                // One query returns six columns: the scuba dive types 0 and 1, 34 scuba profile
                // points, one free dive with 16 points and one gauge dive with 9.
                Assert.Equal("0,1|34|1|16|1|9", string.Join("|", PlayerRun.Query(data, "SELECT (SELECT group_concat(DiveType) FROM ScubaDive), "
                    + "(SELECT COUNT(*) FROM ScubaProfilePoint), (SELECT COUNT(*) FROM FreeDive), (SELECT COUNT(*) FROM FreeProfilePoint), "
                    + "(SELECT COUNT(*) FROM GaugeDive), (SELECT COUNT(*) FROM GaugeProfilePoint)").Rows.Single().Values));
            }
        }

        [Fact]
        public void ClosingTheSyncPanelStopsTheDownload()
        {
            string data = PlayerRun.NewDataFolder();
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                // Closing the popup right after CommitSynch must stop the download before any dive
                // is requested.
                PlayerRun.Run(new[] { "wait 7", "send AppManager CommitSynch", "send AppManager ClosePopup PanelSincronizza", "wait 4" },
                    data, port: computer.Port);

                // Two header table reads, against three in a full download, and neither a dive
                // request nor a stored dive.
                Assert.Equal(2, DiveComputerRun.Count(computer.Log, "header table"));
                Assert.DoesNotContain("dive ", computer.Log);
                Assert.Empty(PlayerRun.Query(data, "SELECT ID FROM ScubaDive").Rows);
            }
        }
    }

    public class DeviceLostDuringDownloadTests
    {
        [Fact]
        public void ADeviceThatStopsAnsweringMidDownloadEndsTheSyncAsInterrupted()
        {
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                // The stand-in stops answering as soon as the first dive is asked for.
                Thread stop = new Thread(() =>
                {
                    for (int i = 0; i < 1000 && !computer.Log.Contains("dive "); i++)
                        Thread.Sleep(20);
                    computer.Stop();
                });
                stop.Start();
                string output = PlayerRun.Run(new[] { "wait 7", "send AppManager CommitSynch", "wait 6",
                    "show PanelSincronizza/btnPulsante/Text", "show IconaDeviceDisconnesso" }, port: computer.Port).Replace("\r", "");
                // Joined before asserting so the stop has certainly happened, and before Dispose
                // unplugs.
                stop.Join();

                // The failed read must not surface as an InvalidCastException in the player's
                // output.
                Assert.DoesNotContain("InvalidCastException", output);
                // The sync is over, so the device poll runs again and finds the device gone.
                PlayerRun.InOrder(output, "Text active=true inHierarchy=true\nText.text = OK", "IconaDeviceDisconnesso active=true");
            }
        }
    }

    public class DeviceSettingsTests
    {
        /// <summary>
        /// Every settings test starts once the device is connected, with the sync confirmation that
        /// a new connection opens already closed.
        /// </summary>
        static string RunWithDevice(DiveComputerRun computer, params string[] commands)
        {
            return PlayerRun.Run(new[] { "wait 7", "send AppManager ClosePopup PanelConfermaSynch" }.Concat(commands), port: computer.Port).Replace("\r", "");
        }

        [Fact]
        public void OpeningTheClockPanelSetsTheDeviceClockToThePcTime()
        {
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                string output = RunWithDevice(computer, "send AppManager OpenPopup PanelDataOra", "wait 2", "show StatusText");

                Assert.Contains("Text.text = Impostata ora corrente sul dispositivo", output);
                // The device logs the time it was given, which must fall within the last minute of
                // the PC clock.
                DateTime set = DateTime.Parse(Regex.Match(computer.Log, "clock set to (.*)").Groups[1].Value);
                Assert.InRange(set, DateTime.Now.AddMinutes(-1), DateTime.Now);
            }
        }

        [Fact]
        public void TheTimeFormatPanelShowsTheDeviceFormatAndWritesTheOther()
        {
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                string output = RunWithDevice(computer, "send AppManager OpenPopup PanelFormatoOra", "wait 2", "show ToggleFormatoOra",
                    "toggle ToggleFormatoOra on", "send BtnSalvaFormatoOra saveData", "wait 2",
                    "send AppManager OpenPopup PanelFormatoOra", "wait 2", "show ToggleFormatoOra");

                // The 24 h device shows the toggle off. After it is switched on and saved, the
                // device logs 12 h and the reopened panel reads the toggle back as on.
                PlayerRun.InOrder(output, "Toggle.isOn = false", "Toggle.isOn = true");
                Assert.Contains("time format set to 12 h", computer.Log);
            }
        }

        [Fact]
        public void TheDeviceUnitsPanelShowsTheDeviceUnitsAndWritesTheChosen()
        {
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                // setUM 1 picks imperial. After saving, the reopened panel shows the imperial
                // toggle on, as read back from the device.
                string output = RunWithDevice(computer, "send AppManager OpenPopup PanelImpostaUMDevice", "wait 2", "show ToggleMetriche",
                    "send PanelImpostaUMDevice setUM 1", "send BtnSalvaUMDevice saveDataUm", "wait 2",
                    "send AppManager OpenPopup PanelImpostaUMDevice", "wait 2", "show ToggleImperiali");

                PlayerRun.InOrder(output, "ToggleMetriche active=true inHierarchy=true\nToggle.isOn = true",
                    "ToggleImperiali active=true inHierarchy=true\nToggle.isOn = true");
                Assert.Contains("unit system set to imperial", computer.Log);
            }
        }

        [Fact]
        public void RenamingStoresTheFilledNamesOnly()
        {
            string data = PlayerRun.NewDataFolder();
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                // The second rename types Zero and leaves the diver field empty.
                string output = PlayerRun.Run(new[] { "wait 7", "type if_nomeDev Leonardo", "type if_nomeSub Mario",
                    "send BtnSalvaNomeDevice saveData", "show StatusText", "send AppManager OpenCambiaNome", "type if_nomeDev Zero",
                    "type if_nomeSub", "send BtnSalvaNomeDevice saveData" }, data, port: computer.Port);

                Assert.Contains("Text.text = Assegnato il nome 'Leonardo' al dispositivo collegato. Subacqueo: Mario", output);
                // The empty diver field is not stored, so Mario from the first save stays while
                // the name becomes Zero.
                Assert.Equal("Zero|Mario", string.Join("|", PlayerRun.Query(data, "SELECT name, NomeSub FROM Device").Rows.Single().Values));
            }
        }

        [Fact]
        public void SafeRemovalClosesThePortAndAsksToConnectTheInterface()
        {
            using (DiveComputerRun computer = new DiveComputerRun(900))
            {
                // The panel name is passed to DisconnectInterface. After 2.5 s the panel is shown,
                // the port is closed and the safe removal button is hidden.
                string output = RunWithDevice(computer, "show BtnRimozioneSicura", "send IRDAManager DisconnectInterface PanelRimozioneSicura",
                    "wait 2.5", "show PanelRimozioneSicura", "show StatusText", "show BtnRimozioneSicura");

                PlayerRun.InOrder(output, "BtnRimozioneSicura active=true", "PanelRimozioneSicura active=true",
                    "Text.text = Collegare l'interfaccia USB", "BtnRimozioneSicura active=false");
            }
        }
    }
}
