using Evbetro.Data;
using Dalsavex.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evbetro
{
    /// <summary>
    /// Contains a list of constants used throughout the application.
    /// Include this file in the project, and you can access all the constant simply by calling them. Each constant is commented too.
    /// </summary>
    public static class Globals
    {
        public static bool isDebug = false; // flag per visualizzare o meno il messaggio di debug
        /// <summary>
        /// Looked up once, when Globals is first touched. If no active AppManager exists at that
        /// moment, the field stays null, and nothing here looks it up again.
        /// </summary>
        public static GameObject mainGameObject = GameObject.Find("AppManager"); // riferimento all'oggetto di entry point dell'applicazione
        public static string LocalFolder = string.Empty; // cartella del file system dove va messo il database dell'applicazione
        /// <summary>
        /// Platform name plus a fixed suffix, e.g. "Android_0001" on Android. Changing the suffix
        /// changes the identifier on every platform at once.
        /// </summary>
        public static string Versione = Application.platform.ToString() + "_0001"; // identificatore della versione della piattaforma e dell'applicazione corrente
        public static bool flag_SetupOK = false; // flag di setup del database, per sapere la presenza del db nel file system o meno
        public static GameObject MainCanvas; // riferimento alla canvas principale per aprire le popup windows
        /// <summary>
        /// Null until assigned. TableManager calls Open and Close on it, so it must be set before
        /// any table that reads the language setting is built.
        /// </summary>
        public static DB Db = null; // riferimento al DB di SQLite installato
        public static string DBName = "dati.db";
        public static string dbPath = string.Empty; // path dove collocare il db
        public static string Host = "server1.example"; // indirizzo server principale
        public static string Host2 = "server2.example"; // indirizzo secondario server
        public static string login = "x"; // username per accesso divecloud (login obbligatorio)
        public static string password = "x"; // password per accesso divecloud (login obbligatorio)
        public static DateTime? UltimoAggiornamento = new DateTime(2016,8,30); // data ultimo aggiornamento database uddf
        public static string DestFolder = @"C:\Evbetro";
        public static string BatFile = @"listDevice.bat";
        public static string DeviceTxtFile = @"device.txt";
        public static float Progress = 0.0f;
        public static bool InterfaceFound = false;
        public static bool DeviceFound = false;
        public static bool NewDeviceFound = false;
        public static bool IsSynching = false;
        public static bool StopSynch = false;
        public static Device ConnectedDevice = null; // indica se il device usb è connesso
        public static ConfigEvbetroUCI ApplicationPreference;
        public static LogbookData LogbookDataSelected;
        /// <summary>
        /// TableManager indexes these tables by the row uid it assigned when building each grid, so
        /// their row order must match the data the grid was built from.
        /// </summary>
        public static DataTable DtSubacquei; // dati tabella Subacquei
        public static DataTable DtNazioni; // dati tabella Nazioni
        public static DataTable DtSiti; // dati tabella Siti
        public static DataTable DtLingue; // dati tabella Lingue

        /* Regole di compatibilità del firmware device rispetto alla revisione Api del Db */
        public static List<DeviceCompatibility> DeviceCompatibilityList = new List<DeviceCompatibility>
        {
            new DeviceCompatibility
            {
                // There is one entry per firmware and model, and Hardware is always 0 here. RevApi
                // steps up with firmware: 161 to 165 map to 0, 166 to 169 to 1, and 170 to 174 to
                // 2. A new firmware release needs one entry per model. A firmware not listed, such
                // as 162, has no entry at all.
                FirmwareVersion = 161,
                Model = 1,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 161,
                Model = 2,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 163,
                Model = 1,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 163,
                Model = 2,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 165,
                Model = 1,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 165,
                Model = 2,
                Hardware = 0,
                RevApi = 0,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 166,
                Model = 1,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 166,
                Model = 2,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 167,
                Model = 1,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 167,
                Model = 2,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 168,
                Model = 1,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 168,
                Model = 2,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 169,
                Model = 1,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 169,
                Model = 2,
                Hardware = 0,
                RevApi = 1,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 170,
                Model = 1,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 170,
                Model = 2,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 171,
                Model = 1,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 171,
                Model = 2,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 172,
                Model = 1,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 172,
                Model = 2,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 173,
                Model = 1,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 173,
                Model = 2,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 174,
                Model = 1,
                Hardware = 0,
                RevApi = 2,
            },
            new DeviceCompatibility
            {
                FirmwareVersion = 174,
                Model = 2,
                Hardware = 0,
                RevApi = 2,
            },
        };

        public static int PollingCounter = 0; // polling dell'acquisizione device sul server secondario

        /// <summary>
        /// Member values equal the RevApi numbers used in DeviceCompatibilityList. Casting a RevApi
        /// outside 0 to 2 gives an unnamed value, so a new revision needs a member here too.
        /// </summary>
        public enum ApiVersionSupportedType
        {
            /// <summary>
            /// Values are explicit so that reordering or inserting members cannot shift them away
            /// from the RevApi numbers.
            /// </summary>
            VERSIONE_API_0 = 0,
            VERSIONE_API_1 = 1,
            VERSIONE_API_2 = 2
        }
    }
}
