// The host example (not Unity code): reads the settings, builds the scene and runs the engine loop.
using System;
using System.IO;
using System.Text;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Settings: --data DIR (Application.persistentDataPath, default ~/.config/Evbetro), --port DEVICE
    /// (the IrDA interface's serial port, default /dev/ttyUSB0), --language NAME (the system language:
    /// Italian, English, French, German, Spanish or any other name; default from LANG).
    /// </summary>
    static int Main(string[] args)
    {
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Evbetro");
        string port = "/dev/ttyUSB0";
        for (int i = 0; i < args.Length; i += 2)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            if (args[i] == "--data" && value != null)
                data = value;
            else if (args[i] == "--port" && value != null)
                port = value;
            else if (args[i] == "--language" && value != null)
            {
                SystemLanguage language;
                Engine.SystemLanguage = Enum.TryParse(value, true, out language) ? language : SystemLanguage.Unknown;
            }
            else
            {
                Console.Error.WriteLine("usage: mono Player.exe [--data DIR] [--port DEVICE] [--language NAME]");
                return 2;
            }
        }
        Engine.PersistentDataPath = Path.GetFullPath(data);
        Scene.Build();
        Scene.Get("UnitySerialPort").GetComponent<UnitySerialPort>().ComPort = port;
        // The console speaks UTF-8 whatever locales the system has installed.
        Encoding utf8 = new UTF8Encoding(false);
        return Engine.Run(new StreamReader(Console.OpenStandardInput(), utf8), new StreamWriter(Console.OpenStandardOutput(), utf8));
    }
}
