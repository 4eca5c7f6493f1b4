using System.IO;
using UnityEngine;

namespace Evbetro
{
    public static class SystemInit
    {
        /// <summary>
        /// Sets Globals.LocalFolder to the data folder, ending with a separator, and creates it.
        /// </summary>
        public static void Initialize()
        {
            Globals.LocalFolder = Application.persistentDataPath.TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Globals.LocalFolder);
        }
    }
}
