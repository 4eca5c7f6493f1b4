/*
 * Edits dives through the player on a freshly restored backup and checks the results four ways:
 * the list rows the player prints, the stored values read back with Row, the map state printed
 * after each selection, and the text of the PDF report read with PdfSharp. The last test drags a
 * panel with the pointer. Each test restores its own data folder, so edits do not carry from one
 * test to another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Jobs "Dive editing", "Map", "PDF report" and "Deep stops and dragging a panel", through the player on the
    /// test backup (list rows at start: 0 gauge, 1 free, 2 nitrox, 3 air; diver rows 0 Laura, 1 Mario; site rows
    /// 0 "---", 1 Punta Chiappa, 2 Secca di Capo Noli).
    /// </summary>
    public class DiveEditTests
    {
        /// <summary>
        /// Joins the first row's values with '|', each formatted with the invariant culture so
        /// decimals compare with a point on any machine culture; the query must return at least one
        /// row.
        /// </summary>
        private static string Row(string data, string sql)
        {
            return string.Join("|", PlayerRun.Query(data, sql)[0].Values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }

        // The texts the PDF's page shows (WinAnsi text operators), one a line.
        private static string PdfText(string path)
        {
            // Only the first page is read, and only text drawn with the Tj operator, one string
            // per operator, so a phrase split across operators would not be found.
            PdfDocument pdf = PdfReader.Open(path, PdfDocumentOpenMode.ReadOnly);
            return string.Join("\n", ContentReader.ReadContent(pdf.Pages[0]).OfType<COperator>()
                .Where(o => o.OpCode.Name == "Tj").Select(o => ((CString)o.Operands[0]).Value));
        }

        [Fact]
        public void SaveDataWritesTheOpenPanelsToTheDiveAndTheListShowsIt()
        {
            string data = PlayerRun.Restored();
            string save = "send PanelBottom SaveData";
            // Air temperature is typed with a decimal comma. In imperial units 77 °F is stored as
            // (77 − 32) × 5 / 9 = 25 °C.
            string output = PlayerRun.Run(new[] {
                // Only a diver picked: the dive keeps its start.
                "send ScrollerController Select 2", "send PanelBottom OpenListaSub", "send PnlSelezionaSub/GrigliaSub ClickCell 1 0", save,
                "send ScrollerController Select 3", "send PanelBottom OpenListaSub", "send PnlSelezionaSub/GrigliaSub ClickCell 0 0",
                "type If_NomeSub Laura Bianchi", "send DataInizio Pick 2017-07-05", "send OraInizio Pick \"2017-07-05 11:42\"", save,
                "send AppManager SetBottomNavActive btnPuntoImmersione", "send PanelBottom OpenListaSiti",
                "send PnlSelezionaSito/GrigliaSiti ClickCell 1 0", "select DropdownMeteo 2", "select DropdownVisibilita 1",
                "select DropdownCorrente 3", "type InputFieldTempAria 24,5", save,
                "send AppManager SetBottomNavActive btnNote", "type InputNote Bella immersione", save, "show ScrollerController",
                // Imperial: typed in F, stored in C; blank stores 999 (rows now: 0 air, 1 gauge, 2 free).
                "send AppManager OpenPopup PanelImpostaUM", "send PanelImpostaUM setUM 1", "send BtnSalvaUM saveDataUm",
                "send ScrollerController Select 2", "send AppManager SetBottomNavActive btnPuntoImmersione", "type InputFieldTempAria 77", save,
                "send ScrollerController Select 1", "type InputFieldTempAria \"\"", save }, data);

            Assert.DoesNotContain("Exception", output);
            // The edited air dive moves to the top because its new start, 05/07/2017, is now the
            // latest.
            Assert.Contains("Righe = [1 0 05/07/2017 11:42:00 Laura Bianchi Punta Chiappa, 1 3 03/07/2017 15:20:00 Mario Rossi ---,"
                + " 1 2 03/07/2017 09:00:00 Mario Rossi ---, 2 1 02/07/2017 14:30:00 Mario Rossi ---]", output);
            // Diver grid row 0 is stored as ID_Subacqueo 2 and row 1 as 1, so grid rows are not
            // IDs.
            Assert.Equal("1|2|Laura Bianchi|05/07/2017 11:42:00|2|1|3|24.5|Bella immersione",
                Row(data, "SELECT ID_Sito, ID_Subacqueo, NomeSub, DiveStart, Weather, Visibility, [Current], AirTemperature, Note FROM ScubaDive WHERE ID = 1"));
            Assert.Equal("1|02/07/2017 14:30:00", Row(data, "SELECT ID_Subacqueo, DiveStart FROM ScubaDive WHERE ID = 2"));
            Assert.Equal("25", Row(data, "SELECT AirTemperature FROM FreeDive WHERE ID = 1"));
            // The blank air temperature is stored as 999.
            Assert.Equal("999", Row(data, "SELECT AirTemperature FROM GaugeDive WHERE ID = 1"));
        }

        [Fact]
        public void TheMapShowsTheDivesOrThePickedSitesMarkerAndSitoNonImpostatoWithoutOne()
        {
            string data = PlayerRun.Restored();
            string map = "show Map", site = "send AppManager SetBottomNavActive btnPuntoImmersione";
            // Row 3 starts without a site and gets Secca di Capo Noli once row 2 of the site grid
            // is picked and saved. Dive row 2 has no site. Picking site row 0 shows none again,
            // without saving.
            string output = PlayerRun.Run(new[] { "send ScrollerController Select 3", site, map,
                "send PanelBottom OpenListaSiti", "send PnlSelezionaSito/GrigliaSiti ClickCell 2 0", map, "send PanelBottom SaveData",
                "send ScrollerController Select 2", site, map, "send ScrollerController Select 3", site, map,
                "send PanelBottom OpenListaSiti", "send PnlSelezionaSito/GrigliaSiti ClickCell 0 0", map }, data).Replace("\r", "");

            // The zoom is filled in per show: 0 on the first, and 7 once a site at zoom 7 has been
            // shown.
            string none = "OnlineMaps.position = (0, 0)\nOnlineMaps.zoom = {0}\nOnlineMaps.markers = [Sito non impostato at 0,0]";
            string noli = "OnlineMaps.position = (8.4172, 44.2011)\nOnlineMaps.zoom = 7\nOnlineMaps.markers = [Secca di Capo Noli at 8.4172,44.2011]";
            // Splits on each map header and drops the text before the first, leaving one piece per
            // show.
            string[] shown = output.Split(new[] { "Map active=true inHierarchy=true\n" }, StringSplitOptions.None).Skip(1).ToArray();
            Assert.Equal(5, shown.Length);
            Assert.Contains(string.Format(none, 0), shown[0]);
            Assert.Contains(noli, shown[1]);
            Assert.Contains(string.Format(none, 7), shown[2]);
            Assert.Contains(noli, shown[3]);
            Assert.Contains(string.Format(none, 7), shown[4]);
        }

        [Fact]
        public void PrintWritesTheSelectedDivesReportAndNothingWithoutOne()
        {
            string data = PlayerRun.Restored();
            PlayerRun.Query(data, "UPDATE ScubaDive SET ID_Sito = 1, Weather = 2, Visibility = 1, [Current] = 3, AirTemperature = 24.5, Note = @p0 WHERE ID = 1",
                "Bella immersione");
            string pdf = Path.Combine(data, "pdf");

            // With no dive selected, printing writes no file.
            PlayerRun.Run(new[] { "send BtnStampa print", "wait 1.5" }, data);
            Assert.Empty(Directory.GetFiles(pdf));

            // Printed once in imperial units, then in metric again in the same session.
            string[] print = { "send ScrollerController Select 3", "send BtnStampa print", "wait 1.5" };
            // Units are changed from Tab3, and Tab1 is restored before printing.
            Func<int, string[]> units = um => new[] { "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelImpostaUM",
                "send PanelImpostaUM setUM " + um, "send BtnSalvaUM saveDataUm", "send AppManager changeTAB Tab1" };
            PlayerRun.Run(units(1).Concat(print).Concat(units(0)).Concat(print).ToArray(), data);
            // The latest file is the metric print, so the values below are in m and °C with
            // decimal commas.
            string text = PdfText(Directory.GetFiles(pdf).OrderBy(File.GetLastWriteTimeUtc).Last());
            // Each phrase must match a whole line of the page text.
            foreach (string shown in new[] { "DIVING REPORT", "Air", "Punta Chiappa", "02/07/2017 10:15", "Profondità massima", "40,0 m",
                "Durata totale", "00:19:10", "Temperatura minima", "13,0 °C", "Subacqueo", "Mario Rossi", "Temperatura aria", "24,5 °C",
                "Meteo", "Poco nuvoloso", "Visibilità", "Scarsa", "Corrente", "Moderata", "Mix 1 %o2/PPO2", "21% / 1,4", "Note",
                "Bella immersione" })
                Assert.Contains("\n" + shown + "\n", "\n" + text + "\n");

            // On a system whose culture writes a decimal point, the air temperature keeps its value.
            PlayerRun.Run(print, data, env: new Dictionary<string, string> { { "LANG", "en_US.UTF-8" } });
            // With LANG set to en_US, the same temperature prints with a decimal point.
            Assert.Contains("\n24.5 °C\n", "\n" + PdfText(Directory.GetFiles(pdf).OrderBy(File.GetLastWriteTimeUtc).Last()) + "\n");
        }

        [Fact]
        public void SaveSosteProfondeClosesAndConfirmsAndThePointerDragsThePanel()
        {
            // The pointer goes down at (10, 10) and moves to (130, -30), and the panel ends at
            // that same offset, (120, -40, 0). After release, moving to (500, 500) must leave it
            // there, and it stays there once saving hides it.
            string output = PlayerRun.Run(new[] { "send AppManager SetTabActive Tab2", "send AppManager OpenPopup PanelSosteProfonde",
                "show PanelSosteProfonde", "mouse 10 10", "send PanelBkg2 OnPointerDown", "mouse 130 -30", "frames 2", "show PanelBkg2",
                "send PanelBkg2 OnPointerUp", "mouse 500 500", "frames 2", "send BtnSalvaSosteProfonde saveData", "show PanelSosteProfonde",
                "show PanelConferma", "show PanelBkg1", "show PanelBkg2" }, PlayerRun.Restored()).Replace("\r", "");

            Assert.DoesNotContain("Exception", output);
            foreach (string shown in new[] { "PanelSosteProfonde active=true", "PanelBkg2 active=true inHierarchy=true\nTransform.position = (120.0, -40.0, 0.0)",
                "PanelSosteProfonde active=false", "PanelConferma active=true", "PanelBkg1 active=false",
                "PanelBkg2 active=false inHierarchy=false\nTransform.position = (120.0, -40.0, 0.0)" })
                Assert.Contains(shown, output);
        }
    }
}
