/*
 * Gives the xUnit test classes an isolated start for each test and a small vocabulary for driving
 * the engine. The constructor points the data path, HOME and culture at a fresh temporary folder,
 * sets the working folder to the project root and resets the engine and the session model's static
 * state through reflection. The helpers then advance frames, wait for conditions, run console
 * commands, read and click widgets, and write small image, WAV and MP3 files into that folder.
 * Tests run one at a time because all of them share this static state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NAudio.Wave;
using StbImageWriteSharp;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using VelriRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from a fresh engine, session, data folder and HOME.</summary>
public abstract class Fixture : IDisposable
{
    /// <summary>
    /// Found by walking up from the test binary's folder to the first ancestor that holds an Assets
    /// folder.
    /// </summary>
    protected static readonly string Root = FindRoot();
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own temporary folder,
    /// deleted again in Dispose.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory("torrador-tests").FullName;
    /// <summary>
    /// Covers both static and instance members, public or not, so Field can reach private static
    /// fields such as the session model's.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    protected Fixture()
    {
        // Text formatted or parsed with the current culture then reads the same on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Application.persistentDataPath = Path.Combine(Dir, "data");
        // The player's import folder is expected under HOME/Documents, so that folder is made
        // before any scene is built.
        Directory.CreateDirectory(Path.Combine(Dir, "home", "Documents"));
        Environment.SetEnvironmentVariable("HOME", Path.Combine(Dir, "home"));
        // The legal-text test overrides this to run from outside the project folder.
        Environment.CurrentDirectory = Root;
        Restart();
        // Reading a line from this empty input returns null at once, so code that asks on the
        // console can't block until a test supplies answers.
        Console.SetIn(new StringReader(""));
    }

    /// <summary>Stops the engine and forgets the session, as quitting the program would.</summary>
    protected static void Restart()
    {
        // Clears the frame loop first; the session model's static fields then go back to their
        // empty values.
        EngineLoop.Reset();
        ((List<object>)Field(typeof(EventBus), "subscribers").GetValue(EventBus.Instance)).Clear();
        Field(typeof(CurrentSessionModel), "_currentSession").SetValue(null, null);
        Field(typeof(CurrentSessionModel), "_sessionIcon").SetValue(null, null);
        Field(typeof(CurrentSessionModel), "_hasUnsavedChanges").SetValue(null, false);
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        // A file still held open can stop the deletion; the folder is then left behind rather than
        // failing the test.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }

    static string FindRoot()
    {
        var d = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(d.FullName, "Assets"))) d = d.Parent;
        return d.FullName;
    }

    static FieldInfo Field(Type t, string name) => t.GetField(name, Any);

    protected static void Frames(int n = 2) { for (int i = 0; i < n; i++) EngineLoop.RunFrame(); }

    /// <summary>Runs frames with short real sleeps until the condition holds (bounded).</summary>
    protected static bool Until(Func<bool> done, int ms = 15000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        // Sleeps 10 ms between frames so background work, such as HTTP replies, can finish. The
        // condition is checked once more after the deadline, so the return value reflects the last
        // state.
        while (!done() && DateTime.UtcNow < end) { EngineLoop.RunFrame(); Thread.Sleep(10); }
        return done();
    }

    protected static void Run(string line) => Commands.Run(line);
    protected static GameObject Go(string path) => Scenes.Find(path);
    protected static T Get<T>(string path) where T : Component => Scenes.Get<T>(path);

    /// <summary>What the widget on that object shows: an input's, a TMP text's or a Text's text.</summary>
    protected static string Shown(string path)
    {
        var go = Go(path);
        // Tries an input field, then a TMP text, then a legacy Text. The extra "&& i" uses the
        // Unity-style null, so a destroyed component is passed over.
        return go.GetComponent<TMP_InputField>() is TMP_InputField i && i ? i.text
            : go.GetComponent<TextMeshProUGUI>() is TextMeshProUGUI t && t ? t.text : go.GetComponent<Text>().text;
    }

    protected static bool On(string path) => Get<Button>(path).interactable;

    /// <summary>Clicks the button; its file dialog gets the answer lines.</summary>
    protected static void Click(string path, params string[] answers)
    {
        // Each answer becomes one console line with a trailing newline. Click(path, file) feeds
        // "file\n"; with no answers, one empty line is fed.
        Console.SetIn(new StringReader(string.Join("\n", answers) + "\n"));
        Get<Button>(path).onClick.Invoke();
        Frames();
    }

    protected static void SessionMaker(bool newSession = true)
    {
        Scenes.BuildSessionMaker();
        Frames();
        if (newSession) Click("Ribbon/New");
    }

    protected string PathOf(string name) => Path.Combine(Dir, name);

    protected string Image(string name, int w, int h)
    {
        // Byte i is i*7 wrapped to a byte, four per RGBA pixel. For example, i = 37 gives 259,
        // which wraps to 3, and a 2x1 image is 8 bytes.
        var pixels = Enumerable.Range(0, w * h * 4).Select(i => (byte)(i * 7)).ToArray();
        using var s = File.Create(PathOf(name));
        if (name.EndsWith(".jpg")) new ImageWriter().WriteJpg(pixels, w, h, ColorComponents.RedGreenBlueAlpha, s, 90);
        else new ImageWriter().WritePng(pixels, w, h, ColorComponents.RedGreenBlueAlpha, s);
        // FileStream.Name is the full path of the file just written.
        return s.Name;
    }

    protected string Wav(string name, int seconds)
    {
        // 8000 Hz, 8-bit mono is 8000 bytes a second, so seconds = 3 writes 24000 zero bytes.
        using (var w = new WaveFileWriter(PathOf(name), new WaveFormat(8000, 8, 1)))
            w.Write(new byte[8000 * seconds], 0, 8000 * seconds);
        return PathOf(name);
    }

    /// <summary>MPEG-1 Layer III frames of silence, 128 kbps 44.1 kHz: each 417 bytes, 1152 samples.</summary>
    protected string Mp3(string name, int frames)
    {
        // 417 is 144 * 128000 / 44100 = 417.96 truncated, the unpadded frame size. 100 frames of
        // 1152 samples at 44.1 kHz last about 2.6 s.
        var data = new byte[417 * frames];
        for (int f = 0; f < frames; f++) new byte[] { 0xFF, 0xFB, 0x90, 0x00 }.CopyTo(data, f * 417);
        File.WriteAllBytes(PathOf(name), data);
        return PathOf(name);
    }
}
