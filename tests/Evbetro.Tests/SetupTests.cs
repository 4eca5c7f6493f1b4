/*
 * Drives the player through the setup screens with no connected device. Each test pipes a command
 * script into a data folder, then checks the printed interface state in order with
 * PlayerRun.InOrder and reads the stored rows straight from dati.db. Some tests run the player
 * twice on the same folder, so the second run starts from what the first one saved; that is how
 * they check that values survive a restart. The Run helper normalises and screens every output,
 * and Rows turns a table into one string so a whole table can be compared in one assertion.
 */
using System;
using System.IO;
using System.Linq;
using Dalsavex.Data;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Jobs "Navigation", "Divers", "Sites", "Localities", "Language" and "Units", through the player with no device.
    /// </summary>
    public class SetupTests
    {
        /// <summary>
        /// With data null, PlayerRun.Run makes its own fresh folder, which the test then cannot
        /// query. Removing "\r" lets the expected strings use "\n" between a control's name line
        /// and its property line.
        /// </summary>
        private static string Run(string data, params string[] commands)
        {
            string output = PlayerRun.Run(commands, data).Replace("\r", "");
            // The word "Exception" anywhere in standard output or standard error fails the test,
            // whatever command produced it.
            Assert.DoesNotContain("Exception", output);
            return output;
        }

        /// <summary>
        /// Rows are joined with "; " and values within a row with "|", in the table's order; for
        /// example, two diver rows give "0|Subacqueo|||; 1|Mariano|Rossi|D1|pw1".
        /// </summary>
        private static string Rows(DataTable dt)
        {
            return string.Join("; ", dt.Rows.Cast<DataRow>().Select(r => string.Join("|", r.Values)));
        }

        [Fact]
        public void NavigationSwitchesTabsBottomPanelsFilterAndPopupsAndRefusesDevicePopupsWithoutADevice()
        {
            // The run has no folder of its own. The device popup PanelDataOra is opened while no
            // device is present, so the checks expect it to stay closed and show a status text
            // instead. The filter panel is opened and then closed to check both of its states.
            string output = Run(null, "frames 2", "show PanelBlockerDevice",
                "send AppManager changeTAB Tab2", "show SchedaDevice", "show SchedaLogbook", "show Tab2",
                "send AppManager OpenPopup PanelDataOra", "show PanelDataOra", "show StatusText",
                "send AppManager changeTAB Tab3", "show SchedaPcSetup", "send AppManager OpenPopup PanelImpostaUM", "show PanelImpostaUM",
                "send AppManager ClosePopup PanelImpostaUM", "show PanelImpostaUM",
                "send AppManager changeTAB Tab1", "show SchedaLogbook", "show Tab2",
                "send AppManager changeBottomNav btnNote", "show pnlNote", "show pnlGenerale", "show btnNote",
                "send AppManager changeBottomNav btnPuntoImmersione", "show Map", "send AppManager changeBottomNav btnGenerale", "show pnlGenerale",
                "send AppManager OpenCloseFilter btnApriFiltri", "show PnlFiltriAperto", "show PnlFiltriChiuso",
                "send AppManager OpenCloseFilter btnChiudiFiltri", "show PnlFiltriAperto", "show PnlFiltriChiuso");
            // Each expected string must appear after the one before it, so this list follows the
            // order of the show commands. The status text is in Italian because PlayerRun sets
            // LANG to it_IT.
            PlayerRun.InOrder(output, "PanelBlockerDevice active=true",
                "SchedaDevice active=true", "SchedaLogbook active=false", "Tab2 active=true inHierarchy=true\nImage.sprite = TabAccesa",
                "PanelDataOra active=false", "Text.text = Collegare un dispositivo",
                "SchedaPcSetup active=true", "PanelImpostaUM active=true", "PanelImpostaUM active=false",
                "SchedaLogbook active=true", "Tab2 active=true inHierarchy=true\nImage.sprite = TabSpenta",
                "pnlNote active=true", "pnlGenerale active=false", "btnNote active=true inHierarchy=true\nButton.interactable = false",
                "OnlineMaps.markers = [Sito non impostato at 0,0]", "pnlGenerale active=true",
                "PnlFiltriAperto active=true", "PnlFiltriChiuso active=false", "PnlFiltriAperto active=false", "PnlFiltriChiuso active=true");
        }

        [Fact]
        public void DiversAreAddedEditedByTheirRowAfterARestartAndDeletedButNotTheDefaultOne()
        {
            // The folder is named here because the second run and the final query must see the
            // divers saved by the first run.
            string data = PlayerRun.NewDataFolder();
            string output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelListaSubacquei", "show PanelListaSubacquei/GrigliaSub",
                "send AppManager OpenPopup PanelAggiungiSub", "type InputFieldNomeSub Mario", "type InputFieldCognomeSub Rossi",
                "type InputFieldDanID D1", "type InputFieldDanPassword pw1", "send BtnSalvaSub saveDataSub",
                "send AppManager OpenPopup PanelAggiungiSub", "type InputFieldNomeSub Luigi", "type InputFieldCognomeSub Verdi",
                "send BtnSalvaSub saveDataSub", "show PanelAggiungiSub", "show PanelListaSubacquei/GrigliaSub");
            // At first the grid holds only the default "Subacqueo" row; after the two saves it
            // holds both new divers before it.
            PlayerRun.InOrder(output, "Table.data = [Subacqueo | del]", "PanelAggiungiSub active=false",
                "Table.data = [Luigi | del, Mario | del, Subacqueo | del]");

            // After a restart the edit form first opens from the row (its first activation), a moment before the save.
            output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelListaSubacquei",
                "send PanelListaSubacquei/GrigliaSub ClickCell 1 0", "show InputFieldCognomeSub", "show InputFieldDanPassword", "wait 0.2",
                "type InputFieldNomeSub Mariano", "send BtnSalvaSub saveDataSub", "show PanelListaSubacquei/GrigliaSub",
                "send PanelListaSubacquei/GrigliaSub ClickCell 0 1", "show PanelListaSubacquei/GrigliaSub",
                "send PanelListaSubacquei/GrigliaSub ClickCell 1 1", "show PanelListaSubacquei/GrigliaSub");
            // In the second run, ClickCell 1 0 opens row 1 (Mario) for editing, and its surname
            // and password are still filled in. ClickCell 0 1 is the delete cell of Luigi's row.
            // ClickCell 1 1 is the delete cell of the default diver, and the grid is unchanged
            // afterwards.
            PlayerRun.InOrder(output, "InputField.text = Rossi", "InputField.text = pw1", "Table.data = [Luigi | del, Mariano | del, Subacqueo | del]",
                "Table.data = [Mariano | del, Subacqueo | del]", "Table.data = [Mariano | del, Subacqueo | del]");
            // The default diver keeps ID 0 with empty fields. ID 1 is Mario, renamed but keeping
            // the surname, DAN ID and password from the first run. Luigi's row is gone.
            Assert.Equal("0|Subacqueo|||; 1|Mariano|Rossi|D1|pw1", Rows(PlayerRun.Query(data, "SELECT * FROM Subacquei ORDER BY ID")));
        }

        [Fact]
        public void SitesTakeDotOrCommaRefuseAMissingOrLetteredCoordinateInRedAndADeletedSiteLeavesItsDivesOnSiteZero()
        {
            string data = PlayerRun.NewDataFolder();
            // The filter panel is left open in the hidden logbook tab: a saved site must not refresh it there.
            string output = Run(data, "send AppManager OpenCloseFilter btnApriFiltri", "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelListaSiti",
                "send AppManager OpenPopup PanelAggiungiSito", "type InputFieldNomeSito Portofino", "type InputDataLatitudine 44.3",
                "type InputDataLongitudine 9,21", "send BtnSalvaSito SaveDataSito",
                "send AppManager OpenPopup PanelAggiungiSito", "type InputFieldNomeSito Elba", "type InputDataLatitudine 42.8",
                "send BtnSalvaSito SaveDataSito", "show PanelAggiungiSito", "show InputDataLatitudineText", "show InputDataLongitudineText",
                "type InputDataLongitudine est,ovest", "send BtnSalvaSito SaveDataSito", "show PanelAggiungiSito", "show InputDataLongitudineText",
                "type InputDataLongitudine 10.2", "send BtnSalvaSito SaveDataSito", "show PanelAggiungiSito", "show PanelListaSiti/GrigliaSiti");
            // For Elba, with no longitude, the latitude label keeps its grey colour and the
            // longitude label turns red while the panel stays open. Letters in the longitude keep
            // it red and the panel open. "10.2" saves the site and closes the panel.
            PlayerRun.InOrder(output, "PanelAggiungiSito active=true", "Text.color = RGBA(50, 50, 50, 255)", "Text.color = RGBA(255, 0, 0, 255)",
                "PanelAggiungiSito active=true", "Text.color = RGBA(255, 0, 0, 255)", "PanelAggiungiSito active=false",
                "Table.data = [Elba | del, Portofino | del]");
            // Only rows above ID 0 are read. Portofino was typed with a dot latitude and a comma
            // longitude, and both values come back in the same comma form.
            Assert.Equal("1|Portofino|44,3|9,21; 2|Elba|42,8|10,2", Rows(PlayerRun.Query(data, "SELECT ID, nome_sito, latitudine, longitudine FROM Siti WHERE ID > 0 ORDER BY ID")));
            // A dive written directly on site 1 (Portofino), so the deletion below can show what
            // happens to a site's dives.
            PlayerRun.Query(data, "INSERT INTO ScubaDive (ID, ID_Sito) VALUES (1, @p0)", 1);

            // In the grid order Elba, Portofino, ClickCell 0 0 opens Elba and shows its latitude
            // as 42,8. After the rename, ClickCell 1 1 is Portofino's delete cell.
            output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelListaSiti",
                "send PanelListaSiti/GrigliaSiti ClickCell 0 0", "show InputDataLatitudine", "type InputFieldNomeSito Isola d'Elba",
                "send BtnSalvaSito SaveDataSito", "send PanelListaSiti/GrigliaSiti ClickCell 1 1", "show PanelListaSiti/GrigliaSiti");
            PlayerRun.InOrder(output, "InputField.text = 42,8", "Table.data = [Isola d'Elba | del]");
            // Elba keeps ID 2 and its coordinates through the rename.
            Assert.Equal("2|Isola d'Elba|42,8|10,2", Rows(PlayerRun.Query(data, "SELECT ID, nome_sito, latitudine, longitudine FROM Siti WHERE ID > 0")));
            // The dive that was on the deleted site 1 now points to site 0.
            Assert.Equal("0", Rows(PlayerRun.Query(data, "SELECT ID_Sito FROM ScubaDive")));
        }

        [Fact]
        public void ALocalityIsAddedWithoutADevice()
        {
            string data = PlayerRun.NewDataFolder();
            string output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelListaLocalita", "show PanelListaLocalita",
                "send AppManager OpenPopup PanelAggiungiLoc", "type InputFieldNomeLocalita Liguria", "send BtnSalvaLocalita saveDataLocalita",
                "show PanelAggiungiLoc", "show PanelConferma");
            // Saving closes the add panel and opens PanelConferma.
            PlayerRun.InOrder(output, "PanelListaLocalita active=true", "PanelAggiungiLoc active=false", "PanelConferma active=true");
            // A row with ID 0 and the name "---" is there from the start; the new locality gets ID
            // 1.
            Assert.Equal("0|0|---; 1|0|Liguria", Rows(PlayerRun.Query(data, "SELECT * FROM Localita ORDER BY ID")));
        }

        [Fact]
        public void AChosenLanguageIsStoredAndChangesStatusTextsAndConditionDropdowns()
        {
            string data = PlayerRun.NewDataFolder();
            // ClickCell 2 0 picks row 2 of the language grid, Français, which is then saved.
            string output = Run(data, "send AppManager changeBottomNav btnPuntoImmersione", "send AppManager changeBottomNav btnGenerale",
                "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelImpostaLingua", "show GrigliaLingue",
                "send GrigliaLingue ClickCell 2 0", "send BtnSalvaLingua saveDataLingua", "show PanelImpostaLingua",
                "send AppManager OpenPopup PanelDataOra", "show StatusText", "show DropdownMeteo", "show DropdownCorrente");
            // Row 0 (Italiano) is selected at first because the fresh folder took its language
            // from LANG. After saving, the status text and the weather and current dropdowns are
            // in French.
            PlayerRun.InOrder(output, "Table.data = [Italiano, English, Français, Deutsch, Español]\nTable.selectedRow = 0",
                "PanelImpostaLingua active=false", "Text.text = Connectez un appareil",
                "Dropdown.options = [Non précisé, Dégagé, Peu nuageux, Nuageux, Pluie, Venteux]",
                "Dropdown.options = [Non précisé, Nulle, Faible, Modérée, Forte]");
            // The stored ID for Français is 3. With Italiano 1 and English 2 (see StartTests),
            // each ID is the grid row plus one.
            Assert.Equal("3", Rows(PlayerRun.Query(data, "SELECT ID_Lingua FROM ConfigEvbetroUCI WHERE ID = 1")));

            output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelImpostaLingua", "show GrigliaLingue");
            // A new run reopens the grid with the saved language (row 2) selected.
            PlayerRun.InOrder(output, "Table.selectedRow = 2");
        }

        [Fact]
        public void TheChosenUnitSystemIsStoredAndShown()
        {
            string data = PlayerRun.NewDataFolder();
            // In a fresh folder the metric toggle is on. setUM 1 followed by the save switches to
            // imperial, and the logbook's air-temperature unit label changes to " °F" (its text
            // has a leading space).
            string output = Run(data, "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelImpostaUM", "show PanelImpostaUM/ToggleMetriche",
                "send PanelImpostaUM setUM 1", "send BtnSalvaUM saveDataUm", "show PanelImpostaUM", "send AppManager changeTAB Tab1", "show UMTemperaturaAria");
            PlayerRun.InOrder(output, "Toggle.isOn = true", "PanelImpostaUM active=false", "Text.text =  °F");
            // UM in the configuration row stores 1 for imperial.
            Assert.Equal("1", Rows(PlayerRun.Query(data, "SELECT UM FROM ConfigEvbetroUCI WHERE ID = 1")));

            // The second run first shows " °F" before any change, which proves the stored choice
            // is read at start. The imperial toggle is on, and setUM 0 switches back.
            output = Run(data, "show UMTemperaturaAria", "send AppManager changeTAB Tab3", "send AppManager OpenPopup PanelImpostaUM",
                "show PanelImpostaUM/ToggleImperiali", "send PanelImpostaUM setUM 0", "send BtnSalvaUM saveDataUm",
                "send AppManager changeTAB Tab1", "show UMTemperaturaAria");
            PlayerRun.InOrder(output, "Text.text =  °F", "Toggle.isOn = true", "Text.text =  °C");
            // UM is back to 0 for metric.
            Assert.Equal("0", Rows(PlayerRun.Query(data, "SELECT UM FROM ConfigEvbetroUCI WHERE ID = 1")));
        }
    }
}
