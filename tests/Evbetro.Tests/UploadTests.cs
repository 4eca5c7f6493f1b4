/*
 * Runs DanService.exe on a free loopback port and points the player's http_proxy at it, so the
 * connessioneWS upload goes to that local process. The test checks the answer line the player
 * prints and the single XML dive file the service writes into its folder. The service is then
 * stopped, and a second run checks that a failed upload is printed and the panel stays in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Job "Upload a dive to DAN": PnlBottom.connessioneWS through http_proxy to the DAN stand-in (DanService.exe).
    /// </summary>
    public class UploadTests
    {
        [Fact]
        public void ConnessioneWSUploadsTheDiveAndLogsTheAnswerOrTheError()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped at
            // once so DanService can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Only a path is made here; the service receives it and the test later reads the files
            // in it.
            string dives = PlayerRun.NewDataFolder();
            Dictionary<string, string> env = new Dictionary<string, string> { { "http_proxy", "http://127.0.0.1:" + port } };
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "DanService.exe") + "\" " + port + " \"" + dives + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            string output;
            using (Process dan = Process.Start(info))
                try
                {
                    // Reading the service's first output line holds the test until the service has
                    // printed something, before the player sends anything.
                    dan.StandardOutput.ReadLine();
                    output = PlayerRun.Run(new[] { "send PanelBottom connessioneWS" }, env: env);
                }
                finally
                {
                    // The service is killed even if the player run throws, and the later run
                    // relies on it being gone.
                    dan.Kill();
                }
            Assert.Contains("PRIMO OK BB01: 121 samples, max depth 60", output);
            string[] files = Directory.GetFiles(dives);
            // One click, one upload.
            Assert.Single(files);
            foreach (string file in files)
            {
                XElement dive = XDocument.Load(file).Root.Element("dive");
                // Depths of every element under <profile>, in document order.
                float[] depths = dive.Element("profile").Elements().Select(p => (float)p.Element("depth")).ToArray();
                Assert.Equal("BB01", (string)dive.Element("computercode"));
                Assert.Equal(2, (int)dive.Element("divetype"));
                Assert.Single(dive.Element("gasswitches").Elements());
                Assert.Equal(121, depths.Length);
                Assert.Equal(60, depths.Max());
                // 121 samples, a maximum of 60 and a last sample at 0, matching the answer line
                // checked above.
                Assert.Equal(0, depths.Last());
            }

            // The stand-in stopped: the upload error is logged and the program goes on.
            string refused = PlayerRun.Run(new[] { "send PanelBottom connessioneWS", "show PanelBottom" }, env: env);
            // With nothing listening on the proxy port, "ERRORE PRIMO" is printed and PanelBottom
            // is still active afterwards.
            PlayerRun.InOrder(refused, "ERRORE PRIMO", "PanelBottom active=true");
        }
    }
}
