// The two programs' scenes, built in code as Unity's loader builds them from the scene files: objects
// are made inactive, their components added and serialized fields set, the inspector's UnityEvents
// wired, and then the objects are activated, so Awake and OnEnable see a finished scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using OldSessionmaker;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using VelriRio;
using _Project.SessionMaker;

/// <summary>
/// Builds one program's objects, keeping each under its slash path for the commands, and activates
/// them together at End.
/// </summary>
public static class Scenes
{
    /// <summary>Every built object by its path, in the order of building; both programs' paths differ.</summary>
    public static readonly Dictionary<string, GameObject> Objects = new Dictionary<string, GameObject>();
    /// <summary>
    /// Inactive root objects that End activates; roots made with active false are left out and stay
    /// hidden.
    /// </summary>
    static readonly List<GameObject> toActivate = new List<GameObject>();

    /// <summary>
    /// Null for an unknown path and for a destroyed object.
    /// </summary>
    public static GameObject Find(string path) => Objects.TryGetValue(path, out var go) && go ? go : null;

    /// <summary>
    /// The path must already be built.
    /// </summary>
    public static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();

    /// <summary>
    /// Missing parents are made first, recursively and active: Make("Wifi/Queue") with no "Wifi"
    /// makes "Wifi" as a root. Every root starts inactive and active only decides whether End turns
    /// it on; a child gets its own flag at once but stays hidden until its root is active.
    /// </summary>
    static GameObject Make(string path, bool active = true)
    {
        int slash = path.LastIndexOf('/');
        GameObject parent = slash < 0 ? null : Find(path.Substring(0, slash)) ?? Make(path.Substring(0, slash));
        var go = new GameObject(path.Substring(slash + 1));
        if (parent == null)
        {
            go.SetActive(false);
            if (active) toActivate.Add(go);
        }
        else
        {
            go.transform.SetParent(parent.transform);
            go.SetActive(active);
        }
        Objects[path] = go;
        return go;
    }

    /// <summary>
    /// Several Add calls on one path put their components on the same object. Because arguments are
    /// evaluated first, the Add, Make and Text calls among the fields build their objects before
    /// this component exists.
    /// </summary>
    static T Add<T>(string path, params object[] fields) where T : Component
    {
        T component = (Find(path) ?? Make(path)).AddComponent<T>();
        Set(component, fields);
        return component;
    }

    /// <summary>Sets serialized fields by name: pairs of name and value.</summary>
    static T Set<T>(T target, params object[] fields)
    {
        // Fields come as name and value pairs; each value is stored as it is, with no conversion.
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo f = null;
            // Each type up the chain is asked, since GetField does not return private fields
            // declared in a base class.
            for (Type t = target.GetType(); f == null && t != null; t = t.BaseType)
                f = t.GetField((string)fields[i], BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            (f ?? throw new MissingFieldException(target.GetType().Name, (string)fields[i])).SetValue(target, fields[i + 1]);
        }
        // Returned for chaining, as Binding does.
        return target;
    }

    static Button Button(string path, UnityAction onClick, bool interactable = true)
    {
        var button = Add<Button>(path);
        button.interactable = interactable;
        // A null action leaves the button without a listener, as for the import option buttons
        // that ImportOptionBinder.SetOption wires.
        if (onClick != null) button.onClick.AddListener(onClick);
        return button;
    }

    static T Text<T>(string path, string text = "") where T : Component
    {
        var c = Add<T>(path);
        // T must be Text or TextMeshProUGUI; any other type fails the cast.
        if (c is Text t) t.text = text; else ((TextMeshProUGUI)(object)c).text = text;
        return c;
    }

    static void Begin(string productName)
    {
        // Only the activation list is cleared; Objects keeps every path built before.
        toActivate.Clear();
        Application.productName = productName;
        Application.version = "1.0";
    }

    static void End()
    {
        // Roots activate in the order they were made.
        foreach (var go in toActivate) go.SetActive(true);
    }

    /// <summary>
    /// The key is set first, then the listed target fields:
    /// Binding&lt;DataBindingFloatToTMPInput&gt;(key, "input", input) yields a binding whose Apply
    /// writes to that input.
    /// </summary>
    static T Binding<T>(string key, params object[] fields) where T : DataBindingBase, new() =>
        Set(Set(new T(), "key", key), fields);

    public static void BuildSessionMaker()
    {
        Begin("SessionMaker");
        Add<UnityToolbag.Dispatcher>("Dispatcher");
        // Made inactive and left out of End's list, so these panels stay hidden; made before Main
        // so its fields can refer to them.
        Make("Summary", false);
        Make("Features", false);
        Make("Wifi", false);
        // The field values build first: Text<Text>("Main") creates the Main root, which Add then
        // reuses, and the tab manager goes on the hidden Features object.
        var main = Add<MainViewFlat>("Main", "titleText", Text<Text>("Main"), "SummaryRoot", Find("Summary"),
            "featuresRoot", Find("Features"), "wifiRoot", Find("Wifi"),
            "featuresTabManager", Add<FeaturesTabManager>("Features", "generalTab", Make("Features/General")));
        // main exists already, so its handlers can be passed; Finalize gets no listener.
        Add<RibbonMenuViewFlat>("Ribbon",
            "buttonNewSession", Button("Ribbon/New", main.OnButtonNewSession),
            "buttonLoadSession", Button("Ribbon/Load", main.OnButtonLoadSession),
            "buttonSaveSession", Button("Ribbon/Save", main.OnButtonSaveSession),
            "buttonSaveAs", Button("Ribbon/SaveAs", main.OnButtonSaveAs),
            "buttonTransferWireless", Button("Ribbon/Wifi", main.OnButtonWirelessTransferSession),
            "buttonFinalizeSession", Button("Ribbon/Finalize", null));
        Add<SummaryViewFlat>("Summary", "textName", Text<Text>("Summary/Name"), "textDescription", Text<Text>("Summary/Description"),
            "textLength", Text<Text>("Summary/Length"), "textIsLooping", Text<Text>("Summary/Looping"));

        Add<CommonInfoViewFlat>("Features/General", "inputName", Add<TMP_InputField>("Features/General/Name"),
            "inputDescription", Add<TMP_InputField>("Features/General/Description"), "toggleLooping", Add<Toggle>("Features/General/Looping"));
        var icon = Add<SessionIconViewModel>("Features/General/Icon");
        // Both button bindings use the same key, so the clear button's interactable state and its
        // caption's visibility follow one value.
        var iconView = Add<SessionIconViewFlat>("Features/General/Icon", "viewModel", icon,
            "imageIcon", Binding<DataBindingSpriteToImage>(SessionIconViewModel.KEY_SESSIONICON, "image", Add<Image>("Features/General/Icon/Image")),
            "buttonInteractable", Binding<DataBindingBoolToButtonInteractable>(SessionIconViewModel.KEY_CLEARBUTTON_INTERACTABLE,
                "button", Button("Features/General/Icon/Clear", icon.OnClearIconClicked)),
            "buttonCaptionActive", Binding<DataBindingBoolToGameObjectActive>(SessionIconViewModel.KEY_CLEARBUTTON_INTERACTABLE,
                "target", Text<Text>("Features/General/Icon/Clear/Caption", "Clear").gameObject));
        // Made after iconView, whose handler it needs.
        Button("Features/General/Icon/Select", iconView.OnClickSelectIcon);

        var audio = Add<AudioTabViewFlat>("Features/Audio", "textFilename", Text<Text>("Features/Audio/Filename"),
            "textLength", Text<Text>("Features/Audio/Length"));
        Button("Features/Audio/Select", audio.OnButtonSelectAudio);
        Button("Features/Audio/Clear", audio.OnButtonClearAudio);
        Add<TextScriptViewModel>("Features/TextScript");
        Add<TextScriptHandler>("Features/OldTextScript", "ScriptingInput", Add<TMP_InputField>("Features/OldTextScript/Input"),
            "LengthInfo", Text<TextMeshProUGUI>("Features/OldTextScript/Length"), "ErrorMessage", Text<TextMeshProUGUI>("Features/OldTextScript/Error"),
            "AutoAddSecondsToggle", Add<Toggle>("Features/OldTextScript/AutoAddSeconds"));

        var subliminals = Add<TextSubliminalsViewModel>("Features/TextSubliminals");
        Add<TextSubliminalsViewBehaviorFlat>("Features/TextSubliminals", "viewModel", subliminals, "textSubliminals",
            Binding<DataBindingStringToTMPInput>(TextSubliminalsViewModel.KEY_TEXTSUBLIMINALS, "input", Add<TMP_InputField>("Features/TextSubliminals/Input")));
        // Text and image subliminal settings get the same panel, differing only in
        // isForImageSubliminals.
        foreach (var (panel, forImages) in new[] { ("TextSubliminalSettings", false), ("ImageSubliminalSettings", true) })
        {
            string root = "Features/" + panel;
            var model = Add<SubliminalSettingsViewModel>(root, "isForImageSubliminals", forImages);
            var fields = new List<object> { "viewModel", model };
            foreach (var (field, key, invalidKey) in new[] {
                ("StayTimeMin", SubliminalSettingsViewModel.KEY_STAYTIME_MIN, SubliminalSettingsViewModel.KEY_STAYTIME_MIN_INVALID),
                ("StayTimeMax", SubliminalSettingsViewModel.KEY_STAYTIME_MAX, SubliminalSettingsViewModel.KEY_STAYTIME_MAX_INVALID),
                ("ScaleMin", SubliminalSettingsViewModel.KEY_SCALING_MIN, SubliminalSettingsViewModel.KEY_SCALING_MIN_INVALID),
                ("ScaleMax", SubliminalSettingsViewModel.KEY_SCALING_MAX, SubliminalSettingsViewModel.KEY_SCALING_MAX_INVALID),
                ("FadeTimeIn", SubliminalSettingsViewModel.KEY_FADETIME_IN, SubliminalSettingsViewModel.KEY_FADEIN_TIME_INVALID),
                ("FadeTimeOut", SubliminalSettingsViewModel.KEY_FADETIME_OUT, SubliminalSettingsViewModel.KEY_FADEOUT_TIME_INVALID),
                ("Opacity", SubliminalSettingsViewModel.KEY_OPACITY, SubliminalSettingsViewModel.KEY_OPACITY_INVALID),
                ("Interval", SubliminalSettingsViewModel.KEY_INTERVALL, SubliminalSettingsViewModel.KEY_INTERVAL_INVALID) })
            {
                // The Image goes on the input's own object, where
                // DataBindingBoolToTMPInputBackgroundColor looks for it.
                Add<Image>(root + "/" + field);
                var input = Add<TMP_InputField>(root + "/" + field);
                // Per row the view gets the field name with a value binding and "Invalid" plus the
                // name with a colour binding, e.g. StayTimeMin and InvalidStayTimeMin, both on one
                // input.
                fields.AddRange(new object[] { field, Binding<DataBindingFloatToTMPInput>(key, "input", input),
                    "Invalid" + field, Binding<DataBindingBoolToTMPInputBackgroundColor>(invalidKey, "input", input) });
            }
            // Eight rows give 16 bindings plus viewModel.
            Add<SubliminalSettingsViewFlat>(root, fields.ToArray());
        }

        var controller = Add<SessionTransmissionController>("Wifi");
        Add<SessionTransmitter>("Wifi/Transmitter", "discoveryAddress", "127.0.0.1");
        var wifi = Add<WifiTransferView>("Wifi", "_sessionTransmissionController", controller,
            "filesQueue", Text<TextMeshProUGUI>("Wifi/Queue"), "help", Text<TextMeshProUGUI>("Wifi/Help", "Add sessions, then start the server."),
            "status", Text<TextMeshProUGUI>("Wifi/Status"));
        // Set after wifi exists, since the buttons need its handlers; Start and Stop begin
        // non-interactable.
        Set(wifi, "selectFilesButton", Button("Wifi/Select", wifi.OnClickAddSession),
            "startServerButton", Button("Wifi/Start", wifi.OnStartServerClick, false),
            "stopServerButton", Button("Wifi/Stop", wifi.OnStopServerClick, false));
        End();
    }

    public static void BuildPlayer()
    {
        Begin("Player");
        // Make runs first as an argument, creating VrManager as an active root with its Controller
        // child before Add reuses it.
        Add<TorradorVrManager>("VrManager", "controllers", new[] { Make("VrManager/Controller") });
        Add<Camera>("Player");
        Make("Window");
        // Window is made just before, so the orbit target exists.
        Add<uMouseOrbit>("Player").target = Find("Window").transform;
        Add<Staredown>("Player", "reticle", Make("Player/Reticle"));
        // Loading and Blackness start opaque, Quitting transparent.
        Add<CanvasGroup>("Loading").alpha = 1;
        Add<Canvas>("Loading").renderMode = RenderMode.ScreenSpaceCamera;
        Add<CanvasGroup>("Quitting").alpha = 0;
        Add<CanvasGroup>("Blackness").alpha = 1;
        var sceneManager = Add<TorradorSceneManager>("SceneManager",
            "LoadingCanvasGroup", Get<CanvasGroup>("Loading"), "QuittingCanvasGroup", Get<CanvasGroup>("Quitting"),
            "BlacknessCanvasGroup", Get<CanvasGroup>("Blackness"), "_playerObject", Find("Player"));
        // Placed at height 1.6 above the origin; SetupCamera copies this pose to the main camera.
        Add<TorradorCameraConfig>("CameraConfig").transform.position = new Vector3(0, 1.6f, 0);
        Add<MainAppTitleBuilder>("Title", "targetLabel", Text<TextMeshProUGUI>("Title"));
        // Read from LEGAL_TEXT_URL; unset gives "", for which GeneralManager logs a warning and
        // downloads nothing.
        Add<GeneralManager>("General", "URL", Environment.GetEnvironmentVariable("LEGAL_TEXT_URL") ?? "");
        Add<ImpressManager>("Impress", "targetText", Text<TextMeshProUGUI>("Impress"));

        var local = new UnityEvent();
        // The import choices reach the scene manager as UnityEvents holding a TransitionTo call.
        local.AddListener(() => sceneManager.TransitionTo("LocalImport"));
        var wireless = new UnityEvent();
        wireless.AddListener(() => sceneManager.TransitionTo("WirelessImport"));
        Make("ImportOptions");
        // Each option's Button and button text share one object; the button has no listener until
        // ImportOptionBinder.SetOption adds one.
        foreach (var option in new[] { "ImportOptions/Primary", "ImportOptions/Secondary" })
            Add<ImportOptionBinder>(option, "descriptionText", Text<TextMeshProUGUI>(option + "/Description"),
                "button", Button(option + "/Button", null), "buttonText", Text<TextMeshProUGUI>(option + "/Button"));
        Add<ImportOptionsManager>("ImportOptions", "LocalImportButtonEvent", local, "WirelessImportButtonEvent", wireless,
            "PrimaryOption", Get<ImportOptionBinder>("ImportOptions/Primary"),
            "SecondaryOption", Get<ImportOptionBinder>("ImportOptions/Secondary"));

        Make("WirelessImport");
        var controller = Add<SessionTransmissionController>("WirelessImport");
        Add<SessionTransmitter>("WirelessImport/Transmitter", "discoveryAddress", "127.0.0.1");
        // Each entry names a button and the controller handler its click calls.
        var buttons = new Dictionary<string, UnityAction>
        {
            ["LookAround"] = controller.OnStartButton, ["Server0"] = controller.OnServerButton0Click,
            ["Server1"] = controller.OnServerButton1Click, ["Server2"] = controller.OnServerButton2Click,
        };
        foreach (var (name, onClick) in buttons)
        {
            // Each button gets its listener, a VrUGuiButton on the same object and a Label child
            // showing its name.
            Button("WirelessImport/" + name, onClick);
            Add<VrUGuiButton>("WirelessImport/" + name);
            Text<TextMeshProUGUI>("WirelessImport/" + name + "/Label", name);
        }
        // Set after the loop, since the controller's fields take the VrUGuiButton components it
        // made.
        Set(controller, "serverButton0", Get<VrUGuiButton>("WirelessImport/Server0"),
            "serverButton1", Get<VrUGuiButton>("WirelessImport/Server1"),
            "serverButton2", Get<VrUGuiButton>("WirelessImport/Server2"),
            "startLookAroundButton", Get<VrUGuiButton>("WirelessImport/LookAround"),
            "statusText", Text<TextMeshProUGUI>("WirelessImport/Status"));

        // Slider holds a Text, made before ShowSliderValue is added to the same object.
        Text<Text>("Slider");
        Add<ShowSliderValue>("Slider");
        Add<TiltWindow>("Window");
        // The spiral field gets the Effect child's Transform, which LockSpiralToHead parents to
        // the main camera when called.
        Add<FxPositionManager>("Spiral", "spiral", Make("Spiral/Effect").transform);
        Add<techTest1>("Spiral");
        End();
    }
}
