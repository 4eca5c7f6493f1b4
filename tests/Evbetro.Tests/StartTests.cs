/*
 * Checks how the program starts. A new folder gets dati.db created and its language taken from the
 * system locale, which PlayerRun sets to Italian; a locale with no matching language gives
 * English. A later start with another --language keeps the language already stored.
 */
using System;
using System.IO;
using Xunit;

namespace Evbetro.Tests
{
    /// <summary>
    /// Job "Start": Main.Start and GameManager.Inizializza, through the player.
    /// </summary>
    public class StartTests
    {
        private static int StoredLanguage(string data)
        {
            // ID_Lingua from the configuration row with ID 1, read from the first row returned and
            // converted to an int.
            return Convert.ToInt32(PlayerRun.Query(data, "SELECT ID_Lingua FROM ConfigEvbetroUCI WHERE ID = 1")[0]["ID_Lingua"]);
        }

        [Fact]
        public void FirstStartCopiesTheDatabaseTakesTheSystemLanguageAndShowsTheStartUpState()
        {
            string data = PlayerRun.NewDataFolder();
            string output = PlayerRun.Run(new[] { "show Tab1", "show Tab2", "show SchedaLogbook", "show SchedaDevice",
                "show btnGenerale", "show pnlGenerale", "show pnlNote", "show PnlFiltriAperto", "show PnlFiltriChiuso",
                "show IconaDeviceDisconnesso", "show IconaDeviceConnesso", "show IconaConnessioneKO", "show IconaConnessioneOK" }, data);

            // The database file exists after the first start, created in the empty folder.
            Assert.True(File.Exists(Path.Combine(data, "dati.db")));
            // 1 is Italiano, taken from LANG it_IT.
            Assert.Equal(1, StoredLanguage(data));
            foreach (string shown in new[] { "Tab1 active=true inHierarchy=true\nImage.sprite = TabAccesa",
                "Tab2 active=true inHierarchy=true\nImage.sprite = TabSpenta",
                "SchedaLogbook active=true", "SchedaDevice active=false", "btnGenerale active=true inHierarchy=true\nButton.interactable = false",
                "pnlGenerale active=true", "pnlNote active=false", "PnlFiltriAperto active=false", "PnlFiltriChiuso active=true",
                "IconaDeviceDisconnesso active=true", "IconaDeviceConnesso active=false", "IconaConnessioneKO active=true",
                "IconaConnessioneOK active=false" })
                Assert.Contains(shown, output.Replace("\r", ""));
            Assert.DoesNotContain("Exception", output);

            // A later start with another system language keeps the saved one (the interface poll shows it).
            output = PlayerRun.Run(new[] { "wait 3", "show StatusText" }, data, "English");
            // After a run with --language English the stored value is still 1. The status text,
            // shown after waiting, is still in Italian.
            Assert.Equal(1, StoredLanguage(data));
            Assert.Contains("Text.text = Collegare l'interfaccia USB", output);
        }

        [Fact]
        public void AnUnlistedSystemLanguageGivesEnglish()
        {
            string data = PlayerRun.NewDataFolder();
            // Even with no commands the player starts, runs its startup, and quits, which is
            // enough to store the language.
            PlayerRun.Run(new string[0], data, "Japanese");
            // 2 is English.
            Assert.Equal(2, StoredLanguage(data));
        }
    }
}
