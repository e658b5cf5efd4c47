// Stand-in for the NativeFileDialog plug-in (the system's file dialogs): prints the dialog to
// standard output and takes the answer from the next line of standard input; an empty line or the
// end of input is a cancel. Callbacks get (canceled, path) and are called at once.
using System;
using System.Linq;

public static class NativeFileDialog
{
    public static void OpenFilePanel(string title, string directory, string[] extensions, Action<bool, string> callback)
    {
        string answer = Ask("Open file", title, null, directory, null, extensions, "a path");
        if (answer == null) callback(true, null);
        else callback(false, answer);
    }

    public static void OpenMultipleFilesPanel(string title, string directory, string[] extensions, Action<bool, string[]> callback)
    {
        string answer = Ask("Open files", title, null, directory, null, extensions, "paths separated by ';'");
        string[] paths = answer == null ? new string[0]
            : answer.Split(';').Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
        if (paths.Length == 0) callback(true, null);
        else callback(false, paths);
    }

    public static void SaveFilePanel(string title, string message, string directory, string defaultName, string[] extensions, Action<bool, string> callback)
    {
        string answer = Ask("Save file", title, message, directory, defaultName, extensions, "a path");
        if (answer == null) callback(true, null);
        else callback(false, answer);
    }

    // Prints the dialog and reads one line; null for a cancel.
    private static string Ask(string kind, string title, string message, string directory, string defaultName, string[] extensions, string wanted)
    {
        Console.Out.WriteLine("[" + kind + " dialog] " + title);
        if (!string.IsNullOrEmpty(message)) Console.Out.WriteLine("  message: " + message);
        Console.Out.WriteLine("  folder: " + directory);
        if (!string.IsNullOrEmpty(defaultName)) Console.Out.WriteLine("  default name: " + defaultName);
        if (extensions != null && extensions.Length > 0) Console.Out.WriteLine("  extensions: " + string.Join(", ", extensions));
        Console.Out.WriteLine("  answer with " + wanted + " (empty line cancels):");
        Console.Out.Flush();
        string line = Console.In.ReadLine();
        if (line == null) return null;
        line = line.Trim();
        return line.Length == 0 ? null : line;
    }
}
