// The host's part: plays Unity's editor for SessionMaker or the player. It builds the program's scene
// in code (Scenes), runs about 60 frames a second and reads a user's actions as typed commands.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// Returns 2 for a missing or unknown program name and 0 on quit or end of input; each pass
    /// runs at most one command and then one frame, sleeping 16 ms first when no line waits.
    /// </summary>
    public static int Main(string[] args)
    {
        string program = args.Length > 0 ? args[0] : "";
        if (program != "sessionmaker" && program != "player")
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- sessionmaker|player");
            return 2;
        }
        var input = new LineQueue(Console.In);
        // File dialogs read Console.In too: they get the next line from the same queue.
        Console.SetIn(input);
        EngineLoop.Reset();
        if (program == "sessionmaker") Scenes.BuildSessionMaker(); else Scenes.BuildPlayer();
        // One frame runs before the first command is read, so the built scene has started before
        // anything is typed.
        EngineLoop.RunFrame();
        while (!EngineLoop.QuitRequested)
        {
            if (input.TryTake(out string line))
            {
                // Null is the marker the reader thread adds when standard input closes.
                if (line == null) break;
                // A failing command is reported and the loop goes on; reflection wraps a script's
                // exception, so InnerException carries the script's own message.
                try { Commands.Run(line); }
                catch (Exception e) { Console.WriteLine("error: " + (e.InnerException ?? e).Message); }
            }
            else Thread.Sleep(16);
            EngineLoop.RunFrame();
        }
        return 0;
    }

    /// <summary>Standard input read on a thread, so frames go on while nobody types.</summary>
    class LineQueue : TextReader
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public LineQueue(TextReader source)
        {
            // Background, so the thread blocked in ReadLine does not keep the process alive after
            // Main returns.
            new Thread(() =>
            {
                string l;
                while ((l = source.ReadLine()) != null) lines.Add(l);
                lines.Add(null);
            }) { IsBackground = true }.Start();
        }

        public bool TryTake(out string line) => lines.TryTake(out line);
        /// <summary>
        /// Blocks until a line arrives, so a dialog reading one halts frames meanwhile.
        /// </summary>
        public override string ReadLine() => lines.Take();
    }
}

/// <summary>The typed commands; README lists them.</summary>
public static class Commands
{
    public static void Run(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return;
        // Three words at most, so the value keeps its spaces: "Summary/Name text Hello world"
        // gives the path, the member and "Hello world".
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "show": Show(); return;
            case "wait":
                // Seconds become frames at 60 a second, truncated: "wait 1.5" runs 90 frames,
                // "wait 0.01" runs none.
                for (int frames = (int)(Parse<float>(words[1]) * 60); frames > 0; frames--)
                {
                    EngineLoop.RunFrame();
                    Thread.Sleep(16);
                }
                return;
            // Split again without a limit, since axis names may span several words.
            case "input": Input(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); return;
        }
        // A typed backslash-n becomes a line break; with only two words the value is null, meaning
        // read the member or call it without argument.
        string value = words.Length > 2 ? words[2].Replace("\\n", "\n") : null;
        GameObject target = Scenes.Find(words[0]);
        // A type of the scripts instead of an object reaches a static model such as CurrentSessionModel.
        Type type = target ? null : typeof(SummaryViewFlat).Assembly.GetType(words[0]) ?? throw new ArgumentException("no object " + words[0]);
        object result = target ? Invoke(target, words[1], value) : Invoke(type, null, words[1], value);
        if (result != null) Console.WriteLine(Describe(result));
    }

    static void Input(string[] w)
    {
        // For example "input axis Mouse X 0.5" sets axis "Mouse X" to 0.5, the last word being the
        // value; "input button" presses on "down" and releases on any other word.
        switch (w[1])
        {
            case "mouse": UnityEngine.Input.mousePosition = new Vector3(Parse<float>(w[2]), Parse<float>(w[3]), 0); break;
            case "button": UnityEngine.Input.SetMouseButton(0, w[2] == "down"); break;
            case "axis": UnityEngine.Input.SetAxis(string.Join(" ", w[2..^1]), Parse<float>(w[^1])); break;
            case "key": UnityEngine.Input.SetKeyDown(Enum.Parse<KeyCode>(w[2])); break;
            default: throw new ArgumentException("input mouse|button|axis|key");
        }
    }

    /// <summary>
    /// Finds the member on the object, its Transform or a component; a dotted member (onClick.Invoke)
    /// goes on through fields and properties. Methods are called, fields and properties set or read.
    /// </summary>
    public static object Invoke(GameObject target, string member, string value)
    {
        string[] parts = member.Split('.');
        // The GameObject is tried before its components, and the first owner having the first part
        // wins, so the GameObject's own SetActive shadows any component member of that name.
        object owner = new object[] { target }.Concat(target.GetComponents<Component>())
            .FirstOrDefault(o => Find(o.GetType(), parts[0]) != null)
            ?? throw new ArgumentException("no member " + parts[0]);
        return Invoke(owner.GetType(), owner, member, value);
    }

    /// <summary>
    /// Inner parts are read with Get, so they must name fields or properties: onClick.Invoke reads
    /// the button's onClick, then calls Invoke on it.
    /// </summary>
    static object Invoke(Type type, object owner, string member, string value)
    {
        string[] parts = member.Split('.');
        for (int i = 0; i < parts.Length - 1; i++)
        {
            owner = Get(owner, Find(type, parts[i]));
            type = owner.GetType();
        }
        MemberInfo m = Find(type, parts[^1]) ?? throw new ArgumentException("no member " + member);
        switch (m)
        {
            case MethodInfo method:
                var p = method.GetParameters();
                // A one-parameter method gets the converted value; a parameterless one ignores it.
                return method.Invoke(owner, p.Length == 0 ? null : new[] { Convert(value, p[0].ParameterType) });
            case FieldInfo f when value != null: f.SetValue(owner, Convert(value, f.FieldType)); return null;
            case PropertyInfo pr when value != null: pr.SetValue(owner, Convert(value, pr.PropertyType)); return null;
            default: return Get(owner, m);
        }
    }

    const BindingFlags Public = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Each type, most derived first, is asked for a property, then a field, then the first method
    /// of at most one parameter; DeclaredOnly keeps each step to that one type.
    /// </summary>
    static MemberInfo Find(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            MemberInfo m = type.GetProperty(name, Public);
            // Private fields count only with [SerializeField], as in the inspector.
            m ??= type.GetField(name, Public | BindingFlags.NonPublic) is FieldInfo f
                && (f.IsPublic || f.IsDefined(typeof(SerializeField))) ? f : null;
            m ??= type.GetMethods(Public)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            if (m != null) return m;
        }
        return null;
    }

    static object Get(object owner, MemberInfo m) =>
        m is FieldInfo f ? f.GetValue(owner) : ((PropertyInfo)m).GetValue(owner);

    /// <summary>
    /// Null strings become empty, string arrays split on ';', enum names ignore case, and the rest
    /// uses the invariant culture, so "0.5" always reads with a dot.
    /// </summary>
    static object Convert(string value, Type type)
    {
        if (type == typeof(string)) return value ?? "";
        if (type == typeof(string[])) return value.Split(';');
        if (type.IsEnum) return Enum.Parse(type, value, true);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    static T Parse<T>(string s) => (T)Convert(s, typeof(T));

    /// <summary>
    /// Collections other than strings print their items joined by ", ", each described the same
    /// way.
    /// </summary>
    static string Describe(object o) => o is UnityEngine.Object u ? u.name
        : o is System.Collections.IEnumerable list && !(o is string) ? string.Join(", ", list.Cast<object>().Select(Describe))
        : System.Convert.ToString(o, CultureInfo.InvariantCulture);

    /// <summary>One line per widget of every active object.</summary>
    public static void Show()
    {
        foreach (var (path, go) in Scenes.Objects)
        {
            // Skips destroyed objects and those hidden by themselves or a parent.
            if (!go || !go.activeInHierarchy) continue;
            foreach (Component c in go.GetComponents<Component>())
            {
                string shown = c switch
                {
                    UnityEngine.UI.Text t => "text: " + t.text,
                    TMPro.TextMeshProUGUI t => "text: " + t.text,
                    TMPro.TMP_InputField i => "input: " + i.text,
                    UnityEngine.UI.Toggle t => "toggle: " + t.isOn,
                    UnityEngine.UI.Button b => "button interactable: " + b.interactable,
                    UnityEngine.UI.Image i => "image: " + (i.sprite ? i.sprite.name + " " + i.sprite.texture.width + "x" + i.sprite.texture.height : "none") + ", colour " + i.color,
                    CanvasGroup g => "alpha: " + g.alpha.ToString("0.##", CultureInfo.InvariantCulture),
                    _ => null
                };
                // Line breaks print as \n, keeping one line per widget.
                if (shown != null) Console.WriteLine(path + " " + shown.Replace("\n", "\\n"));
            }
        }
    }
}
