/*
 * End-to-end tests of the player, each built fresh on the Fixture base and driven frame by frame
 * through scenes, console commands and simulated input. They cover scene fades and transitions,
 * import options that change with the simulated platform, and the legal text, which shows a
 * bundled file and is then replaced from a local HTTP server. Further tests check the title and
 * slider labels, window tilt, camera orbit and spiral parenting. The last test saves a session in
 * the session maker, serves it over its Wifi server, and imports it into the player.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : Fixture
{
    /// <summary>
    /// The two frames let start-up code run before any assertion.
    /// </summary>
    static void Player() { Scenes.BuildPlayer(); Frames(); }

    /// <summary>
    /// GetSceneByName wraps null when no scene has the name, and an unloaded scene is flagged, so
    /// both cases read as not loaded.
    /// </summary>
    static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).IsValid();

    /// <summary>
    /// A quaternion and its negation are the same rotation, hence the absolute value. |dot| =
    /// cos(θ/2), so &gt; 0.99999 means within about 0.51 degrees.
    /// </summary>
    static float Dot(Quaternion a, Quaternion b) => Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w);

    [Fact]
    public void StartFadesIntoSplashThenTransitionsAndShutsDown()
    {
        Player();
        Frames(30);
        Assert.True(Loaded("splash"));
        // After 30 frames, both overlays must have faded fully out and been switched off.
        Assert.Equal((0f, 0f), (Get<CanvasGroup>("Loading").alpha, Get<CanvasGroup>("Blackness").alpha));
        Assert.False(Go("Loading").activeSelf || Go("Blackness").activeSelf);
        var manager = Get<TorradorSceneManager>("SceneManager");
        // The original and its clone both become roots of Main. Since the original survives the
        // transition, the clone's destruction comes from the manager tracking what it
        // instantiated.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName("Main"));
        var original = new GameObject("Prop");
        var tracked = manager.InstantiateSceneObject(original, Vector3.zero, Quaternion.identity);
        manager.TransitionTo("menu");
        Frames(40);
        Assert.True(Loaded("menu") && !Loaded("splash"));
        Assert.True(tracked == null && original != null);
        Assert.False(Go("Loading").activeSelf);
        // An additive scene is present during the next transition; the test still expects end
        // loaded and menu gone.
        SceneManager.LoadSceneAsync("decor", LoadSceneMode.Additive);
        Frames(3);
        manager.TransitionTo("end");
        Frames(40);
        Assert.True(Loaded("end") && !Loaded("menu"));
        manager.ShutDown();
        Frames(30);
        // The quit overlay must have faded fully in before the quit request is made.
        Assert.Equal(1f, Get<CanvasGroup>("Quitting").alpha);
        Assert.True(EngineLoop.QuitRequested);
    }

    [Fact]
    public void ImportOptionsFollowThePlatformAndOpenTheirScene()
    {
        Player();
        // HOME points into the test folder, so building the player must create this import folder
        // there.
        string folder = Path.Combine(Dir, "home", "Documents", "torrador_imports");
        Assert.True(Directory.Exists(folder));
        // Without the debug platform, local import comes first and its description names the
        // Documents folder.
        Assert.Equal(("Local Import", "Wireless Import"), (Shown("ImportOptions/Primary/Button"), Shown("ImportOptions/Secondary/Button")));
        Assert.Contains(folder, Shown("ImportOptions/Primary/Description"));
        Run("ImportOptions UseDebugPlatform true");
        // On both simulated mobile platforms the order flips to wireless first. The secondary
        // description then names the Documents folder on Android and iTunes on iPhone.
        foreach (var (platform, local) in new[] { ("Android", folder), ("IPhonePlayer", "iTunes") })
        {
            Run("ImportOptions DebugPlatform " + platform);
            // Each check follows a deactivate/activate cycle of the options object.
            Run("ImportOptions SetActive false");
            Run("ImportOptions SetActive true");
            Assert.Equal(("Wireless Import", "Local Import"), (Shown("ImportOptions/Primary/Button"), Shown("ImportOptions/Secondary/Button")));
            Assert.Contains(local, Shown("ImportOptions/Secondary/Description"));
        }
        // The last platform was iPhone, so Primary is now Wireless Import, and clicking it must
        // load that scene and leave splash.
        Get<Button>("ImportOptions/Primary/Button").onClick.Invoke();
        Frames(40);
        Assert.True(Loaded("WirelessImport") && !Loaded("LocalImport") && !Loaded("splash"));
    }

    [Fact]
    public void LegalTextIsBundledThenDownloadedAndKeptOnFailure()
    {
        // Binding to port 0 makes the OS pick a free port; the listener is then stopped so
        // HttpListener can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port, served = 0;
        listener.Stop();
        using var http = new HttpListener();
        http.Prefixes.Add($"http://127.0.0.1:{port}/");
        http.Start();
        // The server holds every reply until this is set, so the first frame can only show the
        // bundled text.
        var release = new ManualResetEventSlim();
        Task.Run(() =>
        {
            try
            {
                while (true)
                {
                    var c = http.GetContext();
                    release.Wait();
                    // Only /legal answers 200 with "Downloaded terms"; any other path gets 404
                    // "Not found".
                    bool found = c.Request.Url.AbsolutePath == "/legal";
                    c.Response.StatusCode = found ? 200 : 404;
                    c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(found ? "Downloaded terms" : "Not found"));
                    c.Response.Close();
                    // Counts finished replies; the test waits on it to know the second request was
                    // answered.
                    Interlocked.Increment(ref served);
                }
            }
            catch (Exception) { }
        });
        // Set only around BuildPlayer and cleared right after, so the player must take the URL
        // while it is built.
        Environment.SetEnvironmentVariable("LEGAL_TEXT_URL", $"http://127.0.0.1:{port}/legal");
        Environment.CurrentDirectory = Dir; // a build runs outside the project folder
        Scenes.BuildPlayer();
        Environment.SetEnvironmentVariable("LEGAL_TEXT_URL", null);
        Frames(1);
        // After one frame, with no reply yet released, the label must hold the bundled file's
        // contents.
        Assert.Equal(File.ReadAllText(Path.Combine(Root, "Assets/Resources/legal/legal.txt")), Shown("Impress"));
        release.Set();
        Assert.True(Until(() => Shown("Impress") == "Downloaded terms", 5000));
        // Points the download at a path that returns 404.
        Run($"General URL http://127.0.0.1:{port}/missing");
        Run("General DownloadLegalText");
        Until(() => served == 2, 5000);
        // A condition that never holds just runs about 300 ms of frames, so the failed reply has
        // time to reach the label.
        Until(() => false, 300);
        // The 404 reply must not replace the previously downloaded text.
        Assert.Equal("Downloaded terms", Shown("Impress"));
    }

    [Fact]
    public void TitleShowsProductAndVersion()
    {
        Player();
        Assert.Equal("Player (v1.0)", Shown("Title"));
    }

    [Fact]
    public void SliderShowsPercent()
    {
        Player();
        Run("Slider UpdateLabel 0.456");
        // 0.456 is 45.6%, which rounds to 46.
        Assert.Equal("46%", Shown("Slider"));
    }

    [Fact]
    public void WindowTiltsTowardTheMouse()
    {
        Player();
        var window = Go("Window").transform;
        Frames(60);
        // At the starting mouse position the window settles at (3, -5, 0). At (1920, 1080) it
        // reaches the opposite tilt (-3, 5, 0).
        Assert.True(Dot(window.localRotation, Quaternion.Euler(3, -5, 0)) > 0.99999f);
        Input.mousePosition = new Vector3(1920, 1080, 0);
        Frames(60);
        Assert.True(Dot(window.localRotation, Quaternion.Euler(-3, 5, 0)) > 0.99999f);
    }

    [Fact]
    public void CameraOrbitsTheTargetWhileTheButtonIsDown()
    {
        Player();
        var player = Go("Player").transform;
        Assert.Equal(0f, player.eulerAngles.y, 3);
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", 1);
        // With the button held and Mouse X at 1, six frames turn the player to 30 degrees, i.e. 5
        // degrees a frame.
        Frames(6);
        Assert.Equal(30f, player.eulerAngles.y, 1);
        // Consistent with an orbit radius of 10 about the origin: x = -10 sin 30 = -5 and z = -10
        // cos 30 = -8.66.
        Assert.Equal((-5f, -8.66f), ((float)Math.Round(player.position.x, 2), (float)Math.Round(player.position.z, 2)));
    }

    [Fact]
    public void SpiralIsLockedToTheHead()
    {
        Player();
        // Assert.Same checks that the spiral effect is parented directly to the camera's
        // transform, not to a copy.
        Assert.Same(Get<Camera>("Player").transform, Go("Spiral/Effect").transform.parent);
    }

    [Fact]
    public void SessionMakerServerSendsAQueuedSessionThatThePlayerImports()
    {
        SessionMaker();
        // The session name becomes the folder name the import is checked under at the end.
        Run("Features/General OnNameEndEdit Wifi Session");
        string file = PathOf("wifi.torrador");
        Click("Ribbon/SaveAs", file);
        Click("Ribbon/Wifi");
        Assert.True(Go("Wifi").activeSelf && !Go("Features").activeSelf);
        Click("Wifi/Select", file);
        Assert.Equal("wifi.torrador\n", Shown("Wifi/Queue"));
        Click("Wifi/Start");
        // The panel is closed and reopened, and the file queued and started again; the status
        // check below follows this second start.
        Click("Ribbon/Wifi");
        Click("Ribbon/Wifi");
        Click("Wifi/Select", file);
        Click("Wifi/Start");
        // Kept so the finally block can switch the maker's Wifi object off even if a player step
        // fails.
        var makerWifi = Go("Wifi");
        Assert.StartsWith("WAITING_FOR_CONNECTIONS", Shown("Wifi/Status"));
        try
        {
            Player();
            Click("WirelessImport/LookAround");
            Assert.True(Until(() => Go("WirelessImport/Server0").activeSelf));
            // The found server is labelled with the loopback address and the machine name on two
            // lines.
            Assert.Equal("127.0.0.1\n" + Environment.MachineName, Shown("WirelessImport/Server0/Label"));
            Click("WirelessImport/Server0");
            // The imported session is written under persistentDataPath, in a folder named after
            // the session; Until waits up to its 15 s default.
            string json = Path.Combine(Application.persistentDataPath, "sessions", "Wifi Session", "session.json");
            Assert.True(Until(() => File.Exists(json)));
            Assert.Contains("\"Wifi Session\"", File.ReadAllText(json));
        }
        finally { makerWifi.SetActive(false); }
    }
}
