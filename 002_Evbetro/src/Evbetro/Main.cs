/*
 * Prepares the app at startup: it deletes a leftover device file, runs system and installation
 * checks, and on first setup copies the bundled database into the local folder and stores a
 * language ID taken from the system language. It then opens the database, maps the stored language
 * ID to a localization language name, and loads the nation table and the diver, site and language
 * lists. Dive lists load only when a device record exists. Last, it clears the selected logbook
 * entry and starts the game manager.
 */
using Evbetro.Data;
using I2.Loc;
using Dalsavex.Data;
using System;
using System.IO;
using UnityEngine;

namespace Evbetro
{
  public class Main : MonoBehaviour
  {
    public GameManager GM;
    private string sql = string.Empty;

    private void Start()
    {
      string path = "C:\\Evbetro";
      if (File.Exists(Path.Combine(path, "device.txt")))
        File.Delete(Path.Combine(path, "device.txt"));
      SystemInit.Initialize();
      Installazione.CheckInstallazione();
      if (!Globals.flag_SetupOK)
      {
        // Any existing local database is deleted first, because File.Copy without overwrite throws
        // when the target file already exists.
        if (File.Exists(Path.Combine(Globals.LocalFolder, Globals.DBName)))
          File.Delete(Path.Combine(Globals.LocalFolder, Globals.DBName));
        File.Copy(Path.Combine(this.GetStreamingAssetsPath(), Globals.DBName), Path.Combine(Globals.LocalFolder, Globals.DBName));
        Globals.dbPath = Path.Combine(Globals.LocalFolder, Globals.DBName);
        Globals.Db = new DB(Globals.LocalFolder + Globals.DBName);
        ConfigEvbetroUCI configEvbetroUci = new ConfigEvbetroUCI(1, Globals.Db);
        // Language IDs are 1 Italian, 2 English, 3 French, 4 German and 5 Spanish. Any other
        // system language falls back to 2, and the switch below reads the same mapping back.
        switch (Application.systemLanguage)
        {
          case SystemLanguage.Italian:
            configEvbetroUci.mnID_Lingua = 1;
            break;
          case SystemLanguage.English:
            configEvbetroUci.mnID_Lingua = 2;
            break;
          case SystemLanguage.French:
            configEvbetroUci.mnID_Lingua = 3;
            break;
          case SystemLanguage.German:
            configEvbetroUci.mnID_Lingua = 4;
            break;
          case SystemLanguage.Spanish:
            configEvbetroUci.mnID_Lingua = 5;
            break;
          default:
            configEvbetroUci.mnID_Lingua = 2;
            break;
        }
        configEvbetroUci.Save();
        Globals.flag_SetupOK = true;
      }
      if (!Globals.flag_SetupOK)
        return;
      try
      {
        // An open failure is logged and rethrown, so nothing below runs.
        Globals.Db = new DB(Globals.LocalFolder + Globals.DBName);
      }
      catch (Exception ex)
      {
        Debug.LogError("Impossibile aprire il database");
        Debug.LogError(ex.Message);
        throw;
      }
      Globals.ApplicationPreference = new ConfigEvbetroUCI(Globals.Db);
      // An ID outside 1 to 5 leaves the current localization language unchanged.
      switch (Globals.ApplicationPreference.mnID_Lingua)
      {
        case 1:
          LocalizationManager.CurrentLanguage = "Italian";
          break;
        case 2:
          LocalizationManager.CurrentLanguage = "English";
          break;
        case 3:
          LocalizationManager.CurrentLanguage = "French";
          break;
        case 4:
          LocalizationManager.CurrentLanguage = "German";
          break;
        case 5:
          LocalizationManager.CurrentLanguage = "Spanish";
          break;
      }
      Globals.Db.Open();
      Globals.DtNazioni = Globals.Db.GetDataTable("SELECT ID, Nazione, Continente FROM nazioni ORDER BY ID");
      Globals.Db.Close();
      Subacqueo.fillSubacquei();
      Sito.fillSiti();
      Lingua.fillLingue();
      Globals.ConnectedDevice = Device.GetFirst(Globals.Db);
      // GetFirst returning null means no device record, so the dive lists stay unfilled.
      if (Globals.ConnectedDevice != null)
      {
        FreeDive.fillFreeDive();
        GaugeDive.fillGaugeDive();
        ScubaDive.fillScubaDive();
      }
      Globals.LogbookDataSelected = null;
      // Runs last, after every global table above is loaded.
      this.GM.Inizializza();
    }

    private string GetStreamingAssetsPath()
    {
      return Application.streamingAssetsPath;
    }
  }
}
