// Stand-in for the FileBrowser store asset (the native file dialog): the chosen path, or "cancel", is the next console line.
using System;
using UnityEngine;

public static class FileBrowser
{
    public static void SaveFilePanel(string title, string message, string startDirectory, string defaultName, string[] extensions, object filter, Action<bool, string> onDone)
    {
        Ask(title + " (" + startDirectory + ", " + defaultName + ")", onDone);
    }

    public static void OpenFilePanel(string title, string startDirectory, string[] extensions, object filter, Action<bool, string> onDone)
    {
        Ask(title + " (" + startDirectory + ")", onDone);
    }

    private static void Ask(string prompt, Action<bool, string> onDone)
    {
        Debug.Log(prompt + ": type a path, or cancel");
        Engine.RequestLine(line =>
        {
            line = line.Trim();
            bool canceled = line == "cancel";
            onDone(canceled, canceled ? null : line);
        });
    }
}
