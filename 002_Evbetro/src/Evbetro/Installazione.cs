/*
 * Sets Globals.flag_SetupOK to true when the database file exists in the local folder, and
 * otherwise leaves the flag unchanged.
 */
using System.Diagnostics;
using System.IO;
using Evbetro;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Evbetro {
    public class Installazione : MonoBehaviour {
        public static void CheckInstallazione() {
            if (File.Exists(Globals.LocalFolder + Globals.DBName)) {
                Globals.flag_SetupOK = true;
            }
        }
    }
}
