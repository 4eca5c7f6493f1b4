using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Jobs "Device choice and logbook list" and "A selected dive", through the player on the test backup.
    /// </summary>
    public class LogbookTests
    {
        private static string Label(string name, string text)
        {
            return name + " active=true inHierarchy=true\nText.text = " + text;
        }

        // The arguments of every shown call of that page function, in order.
        private static List<JArray> Calls(string output, string function)
        {
            return Regex.Matches(output, @"Browser\.lastCalls = \[" + function + @"=(\[.*\])\]\n").Cast<Match>()
                .Select(m => JArray.Parse(m.Groups[1].Value)).ToList();
        }

        // impostaDati's chart: the number of points, the first and the last ("time depth temperature").
        private static string Chart(JArray call)
        {
            JArray points = JArray.Parse((string)call[0]);
            Func<JToken, string> point = p => p["date"] + " " + p["column-1"] + " " + p["column-2"];
            return points.Count + " " + point(points.First) + " .. " + point(points.Last);
        }

        [Fact]
        public void TheListShowsTheChosenDevicesDivesTheFiltersNarrowItAndRemovingThemRestoresIt()
        {
            string data = PlayerRun.Restored();
            // A second, newer device that owns the gauge dive; another diver on the nitrox dive, a site on the air dive.
            PlayerRun.Query(data, "INSERT INTO Device (ID, model_type, fw_version, serial_number, name, NomeSub) VALUES (2, 2, '172', @p0, @p1, @p2)",
                "67890", "Goa di Laura", "Laura Bianchi");
            PlayerRun.Query(data, "UPDATE GaugeDive SET ID_Device = @p0", "67890");
            PlayerRun.Query(data, "UPDATE ScubaDive SET NomeSub = @p0 WHERE ID = 2", "Laura Bianchi");
            PlayerRun.Query(data, "UPDATE ScubaDive SET ID_Sito = @p0 WHERE ID = 1", 1);

            string apply = "send PnlFiltriAperto ApplicaFiltriClick", list = "show ScrollerController";
            string output = PlayerRun.Run(new[] { "show DropdownDevices", list, "select DropdownDevices 0", list,
                "send AppManager OpenCloseFilter btnApriFiltri", "send Calendar Pick 2017-07-03", apply, list,
                "send Calendar Pick 2017-01-01", "send Calendar2 Pick 2017-07-02", apply, list,
                "type nomeSubacqueo Laura Bianchi", apply, list,
                "send PnlFiltriAperto RimuoviFiltriClick", list, "send AppManager OpenCloseFilter btnApriFiltri",
                "select DropdownPuntoImmersione 1", apply, list,
                "select DropdownPuntoImmersione 0", "toggle FlagTipoAria off", "toggle FlagTipoApnea off", apply, list,
                "send PnlFiltriAperto RimuoviFiltriClick", list, "show PnlFiltriAperto", "select DropdownDevices 1", list }, data).Replace("\r", "");

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("Dropdown.options = [Cartesio di Mario - CARTESIO, Goa di Laura - GOA]", output);
            Assert.Contains("PnlFiltriAperto active=false", output);
            // Each list as "ID type" per row, newest first (types: 0 air, 1 nitrox, 2 free, 3 gauge).
            List<string> lists = Regex.Matches(output, @"ScrollerController\.Righe = \[(.*)\]").Cast<Match>()
                .Select(m => string.Join(",", Regex.Matches(m.Groups[1].Value, @"(\d+ \d) \d\d/").Cast<Match>().Select(r => r.Groups[1].Value))).ToList();
            Assert.Equal(new[] {
                "1 3",              // at start the newest device, the GOA
                "1 2,2 1,1 0",      // the CARTESIO
                "1 2",              // from 3 July
                "2 1,1 0",          // up to 2 July, that whole day
                "2 1",              // and diver Laura Bianchi
                "1 2,2 1,1 0",      // filters removed
                "1 0",              // site Punta Chiappa
                "2 1",              // no air, no free dives
                "1 2,2 1,1 0",      // filters removed
                "1 3" }, lists);    // the GOA again
        }

        [Fact]
        public void ASelectedDiveGivesTheChartPageItsProfileDetailsReplayZoomAndFreeDiveSteps()
        {
            string data = PlayerRun.Restored();
            // The list, newest first: 0 gauge, 1 free-dive session, 2 nitrox, 3 air (40 m, deco).
            string output = PlayerRun.Run(new[] { "send ScrollerController Select 3", "show BrowserGUI", "show BrowserGUI_Light",
                "show Durata", "show ProfonditaMax", "show TemperaturaMin", "show If_NomeSub", "show Gas_1",
                "send BrowserGUI PageCall fillDetails 150", "show lblProfondita", "show lblTempoImmersione", "show titTempoNDL", "show lblTempoNDL",
                "show lblProssimaSosta", "show lblProssimaSostaProfonda", "show BrowserGUI2",
                "send BrowserGUI PageCall fillDetails 80", "show titTempoNDL", "show lblTempoNDL", "show lblProssimaSosta",
                "send BrowserGUI PageCall getZoomedDive 50 100", "show BtnReset", "show BrowserGUI",
                "send PanelGrafico resetZoom", "show BtnReset", "show BrowserGUI",
                "send ScrollerController Select 2", "show Gas_2", "send BrowserGUI PageCall fillDetails 100", "show lblPercentO2",
                "send ScrollerController Select 1", "show NumeroTuffo", "show lblProfonditaMax",
                "send PanelGrafico scorriTuffo 1", "show NumeroTuffo", "show lblProfonditaMax", "show lblVelocitaDiscesa", "show lblVelocitaRisalita",
                "send PanelGrafico scorriTuffo 1", "send PanelGrafico scorriTuffo 1", "show NumeroTuffo", "show lblProfonditaMax", "show lblDurataTuffo",
                "send AppManager OpenPopup PanelImpostaUM", "send PanelImpostaUM setUM 1", "send BtnSalvaUM saveDataUm",
                "send ScrollerController Select 3", "show BrowserGUI", "show ProfonditaMax", "show TemperaturaMin",
                "send BrowserGUI PageCall fillDetails 150", "show lblProssimaSosta" }, data).Replace("\r", "");

            Assert.DoesNotContain("Exception", output);
            List<JArray> charts = Calls(output, "impostaDati");
            Assert.Equal(5, charts.Count);
            Assert.Equal("231 00:00:05 1.5 21.6 .. 00:19:10 0 22.0", Chart(charts[0]));
            Assert.Equal("[\"02/07/2017 10:15\",\"---\",\"10,0\",\"22,0\",\"45\",0,0,1]", new JArray(charts[0].Skip(1)).ToString(Formatting.None));
            Assert.True(JToken.DeepEquals(charts[0], charts[1]));
            Assert.Equal("52 00:04:15 40 13.0 .. 00:08:25 39.3 13.0", Chart(charts[2]));
            Assert.True(JToken.DeepEquals(charts[0], charts[3]));
            Assert.Equal("231 00:00:05 4 70.9 .. 00:19:10 0 71.6", Chart(charts[4]));
            Assert.Equal("[\"02/07/2017 10:15\",\"---\",\"50,0\",\"71,6\",\"147\",1,0,1]", new JArray(charts[4].Skip(1)).ToString(Formatting.None));
            JArray tissues = JArray.Parse("[" + (string)Calls(output, "aggiornaDatiGrafico2").Single()[0] + "]");
            Assert.Equal("3.70 10", tissues[0]["maxtissuevalue"] + " " + tissues.Count);
            Assert.Equal(3.70, (double)tissues[1]["column-1"]);
            PlayerRun.InOrder(output, Label("Durata", "00:19:10"), Label("ProfonditaMax", "40,0 m"), Label("TemperaturaMin", "13,0 °C"),
                "If_NomeSub active=true inHierarchy=true\nInputField.text = Mario Rossi", "Gas_1 active=true inHierarchy=false\nText.text = 21% - 1,4 PPO2",
                // Point 150 is 12:30 into the dive, at 35.2 m on the ascent: in deco, first stop 3 m, deep stop 20 m.
                Label("lblProfondita", "35,2 m"), Label("lblTempoImmersione", "00:12:30"), Label("titTempoNDL", "Tempo totale"),
                Label("lblTempoNDL", "12 min."), Label("lblProssimaSosta", "3 m - 1 min."), Label("lblProssimaSostaProfonda", "20 m - 2 min."),
                // 6:40, at 40 m: still no-stop.
                Label("titTempoNDL", "Tempo NDL"), Label("lblTempoNDL", "2 min."), Label("lblProssimaSosta", "---"),
                "BtnReset active=true", "BtnReset active=false",
                // Nitrox: the second gas after the switch.
                "Gas_2 active=true inHierarchy=false\nText.text = 50% - 1,6 PPO2", Label("lblPercentO2", "50%"),
                // The free-dive session's three dips; the last one has no surface row after it.
                Label("NumeroTuffo", "1/3"), Label("lblProfonditaMax", "13,0 m"),
                Label("NumeroTuffo", "2/3"), Label("lblProfonditaMax", "15,3 m"), Label("lblVelocitaDiscesa", "66 m/min"), Label("lblVelocitaRisalita", "77 m/min"),
                Label("NumeroTuffo", "3/3"), Label("lblProfonditaMax", "13,9 m"), Label("lblDurataTuffo", "00:00:22"),
                // Imperial units.
                Label("ProfonditaMax", "131,0 ft"), Label("TemperaturaMin", "55,4 °F"), Label("lblProssimaSosta", "10 ft - 1 min."));
        }
    }
}
