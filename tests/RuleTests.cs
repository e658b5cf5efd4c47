/*
 * Checks rules that span several parts of the session editor. Both text script parsers must agree
 * on errors and length, and subliminal settings are stored only once every field is valid. The
 * EventBus must dispatch by event type, and the Save button must follow edits, saves and loads.
 * The wireless and audio paths must refuse what they cannot serve. Each test builds its scene,
 * drives it with Run, Click or direct property writes, and then asserts on displayed text, colors
 * and CurrentSessionModel.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OldSessionmaker;
using UnityEngine;
using UnityEngine.UI;
using VelriRio;
using Xunit;

public class RuleTests : Fixture
{
    [Theory]
    [InlineData("0 | 5", "Error in Line 1, invalid format")]
    [InlineData("0 | 5 | a\nx | 1 | b", "Error in Line 2, could not parse StartTime")]
    [InlineData("0 | -1 | a", "Error in Line 1, could not parse StayTime")]
    [InlineData("0 | 5 | a\n\n4 | 1 | b", "Error in Line 3, Line begins before last line finishes at 5")]
    [InlineData("0 | 5 |   ", "Error in Line 1, TextToDisplay is empty")]
    [InlineData("0 | 5 | a\n5 | 60 | b\n65 | 10.5 | c", "")]
    public void BothScriptParsersShowTheFirstErrorOrTheLength(string script, string error)
    {
        // The valid case ends at 65 + 10.5 = 75.5 seconds and is expected to read as 1 minute and
        // 15 seconds, so the half second does not show. Any error replaces the length with the
        // fixed message.
        string length = error == "" ? "Length of Script: 1 minute and 15 seconds" : "Text cannot be parsed.";
        SessionMaker();
        Get<TextScriptHandler>("Features/OldTextScript").SetText(script);
        // The old handler reports through its displayed labels while the newer view model exposes
        // properties, and both must give the same pair.
        Assert.Equal((error, length), (Shown("Features/OldTextScript/Error"), Shown("Features/OldTextScript/Length")));
        var model = Get<TextScriptViewModel>("Features/TextScript");
        model.ScriptingInput = script;
        Assert.Equal((error, length), (model.ErrorMessage, model.LengthInfo));
        // Only a script without errors reaches the session; on this fresh session an invalid one
        // leaves TextScript null.
        Assert.Equal(error == "" ? script : null, CurrentSessionModel.TextScript);
    }

    [Fact]
    public void SettingsFlagBadValuesAndAreStoredOnlyWhenAllAreValid()
    {
        const string p = "Features/TextSubliminalSettings";
        // Reads the background colors of the named input fields so they can be compared with
        // SessionMakerTests.Invalid and white.
        Color[] Colors(params string[] fields) => fields.Select(f => Get<Image>(p + "/" + f).color).ToArray();
        SessionMaker();
        // Entering subliminal text brings the text subliminal settings; the reference kept next is
        // checked at the end to show that rejected edits never reach it.
        Run("Features/TextSubliminals OnEndEditTextSubliminals x");
        var settings = CurrentSessionModel.TextSubliminalSettings;
        // Clearing the flag makes the later assertions measure only the settings edits.
        CurrentSessionModel.HasUnsavedChanges = false;
        // A minimum of 5 against the default maximum of 0.1 marks both stay-time fields invalid,
        // the unrelated opacity field stays white, and nothing counts as a change.
        Run(p + " StayTimeMin 5");
        Assert.Equal(new[] { SessionMakerTests.Invalid, SessionMakerTests.Invalid, Color.white }, Colors("StayTimeMin", "StayTimeMax", "Opacity"));
        Assert.False(CurrentSessionModel.HasUnsavedChanges || On("Ribbon/Save"));
        // Raising the maximum to 6 makes the pair consistent, so both marks clear and the edit is
        // recorded.
        Run(p + " StayTimeMax 6");
        Assert.Equal(new[] { Color.white, Color.white }, Colors("StayTimeMin", "StayTimeMax"));
        Assert.True(CurrentSessionModel.HasUnsavedChanges && On("Ribbon/Save"));
        CurrentSessionModel.HasUnsavedChanges = false;
        // Opacity 1.5 and a fade-in of -1 are flagged on change, while a fade-out of 0 is
        // accepted.
        Run(p + " OnChangeOpacity 1.5");
        Run(p + " OnChangeFadeInTime -1");
        Run(p + " OnChangeFadeOutTime 0");
        Assert.Equal(new[] { SessionMakerTests.Invalid, SessionMakerTests.Invalid, Color.white }, Colors("Opacity", "FadeTimeIn", "FadeTimeOut"));
        // Ending the edits with the same bad values, or with a minimum of 7 above the maximum of
        // 6, keeps the stored 0.75, 0.01 and 5 and records no change.
        Run(p + " OnEndEditOpacity 1.5");
        Run(p + " OnEndEditFadeInTime -1");
        Run(p + " OnEndEditStayTimeMin 7");
        Assert.Equal((0.75f, 0.01f, 5f), (settings.MaxOpacity, settings.FadeInTime, settings.StayMin));
        Assert.False(CurrentSessionModel.HasUnsavedChanges);
    }

    /// <summary>
    /// Handles two event types through separate OnEvent overloads, so any other posted type, such
    /// as SessionUpdatedEvent, is never recorded.
    /// </summary>
    class Probe
    {
        public readonly List<object> Got = new List<object>();
        public void OnEvent(CurrentSessionModel.SessionLoadedEvent e) => Got.Add(e);
        public void OnEvent(FileReceivedEvent e) => Got.Add(e);
    }

    /// <summary>
    /// Unregisters itself from inside its own handler, so the test can show that no later post
    /// reaches it.
    /// </summary>
    class OneShot
    {
        public int Count;
        public void OnEvent(FileReceivedEvent e) { Count++; EventBus.Instance.Unregister(this); }
    }

    [Fact]
    public void EventBusRoutesByEventTypeAndStopsAfterUnregister()
    {
        var bus = EventBus.Instance;
        var (probe, oneShot) = (new Probe(), new OneShot());
        bus.Register(oneShot);
        bus.Register(probe);
        var loaded = new CurrentSessionModel.SessionLoadedEvent();
        bus.PostEvent(loaded);
        bus.PostEvent(new CurrentSessionModel.SessionUpdatedEvent());
        Assert.Equal(new object[] { loaded }, probe.Got);
        bus.PostEvent(new FileReceivedEvent());
        bus.PostEvent(new FileReceivedEvent());
        // The one-shot handler fired once across two posts, and the probe holds the load event
        // plus both file events.
        Assert.Equal((1, 3), (oneShot.Count, probe.Got.Count));
        bus.Unregister(probe);
        // After unregistering, reposting an event the probe handles leaves its count at 3.
        bus.PostEvent(loaded);
        Assert.Equal(3, probe.Got.Count);
    }

    [Fact]
    public void SaveIsEnabledByEditsAndDisabledBySaveAndLoad()
    {
        SessionMaker();
        // A new unsaved session can be saved under a name or finalized, but plain Save stays off
        // until something changes.
        Assert.True(On("Ribbon/SaveAs") && On("Ribbon/Finalize") && !On("Ribbon/Save"));
        Run("Features/General OnNameEndEdit A");
        Assert.True(On("Ribbon/Save"));
        string file = PathOf("a.torrador");
        // Save As gives the session a file, and the following Save clears the change state and
        // turns itself off.
        Click("Ribbon/SaveAs", file);
        Click("Ribbon/Save");
        Assert.False(On("Ribbon/Save"));
        Run("Features/General OnLoopingToggled true");
        Assert.True(On("Ribbon/Save"));
        // Loading the saved file drops the pending looping edit and turns Save off again, while
        // Save As stays available.
        Click("Ribbon/Load", file);
        Assert.False(On("Ribbon/Save"));
        Assert.True(On("Ribbon/SaveAs"));
    }

    [Fact]
    public void OneServerButtonPerFoundHostUpToThree()
    {
        Scenes.BuildPlayer();
        Frames();
        // The server map from getServers is keyed by address. Each added host must show exactly
        // one more button, labelled with its address and host name on two lines, across three
        // entries.
        var servers = Get<SessionTransmitter>("WirelessImport/Transmitter").getServers();
        Assert.False(Go("WirelessImport/Server0").activeSelf);
        for (int n = 1; n <= 3; n++)
        {
            servers["127.0.0." + n] = new SessionTransmitter.LookAroundServerInfo("Host" + n, 0);
            Get<SessionTransmissionController>("WirelessImport").OnServerListUpdated();
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(i < n, Go("WirelessImport/Server" + i).activeSelf);
                if (i < n) Assert.Equal($"127.0.0.{i + 1}\nHost{i + 1}", Shown($"WirelessImport/Server{i}/Label"));
            }
        }
    }

    [Fact]
    public void FileRequestOutsideTheQueueIsRefused()
    {
        SessionMaker(newSession: false);
        string queued = PathOf("q.torrador");
        File.WriteAllBytes(queued, new byte[100]);
        Click("Ribbon/Wifi");
        Click("Wifi/Select", queued);
        Assert.True(On("Wifi/Start"));
        // A request for a file outside the selected queue, here the bundled legal text, leaves the
        // status at its idle text after a few frames.
        EventBus.Instance.PostEvent(new FileRequestedEvent(Path.Combine(Root, "Assets/Resources/legal/legal.txt")));
        Frames(5);
        Assert.Equal("OFF ", Shown("Wifi/Status"));
        // Requesting the queued file itself starts the transfer status.
        EventBus.Instance.PostEvent(new FileRequestedEvent(queued));
        Frames(5);
        Assert.StartsWith("OFF Reading/Sending File", Shown("Wifi/Status"));
    }

    [Fact]
    public void UnreadableOrUnsupportedAudioLeavesTheSessionWithoutAudio()
    {
        SessionMaker();
        // One file has a wave extension but no wave content, and the other has an unsupported
        // extension. Neither may set audio or leave a file in the temp folder.
        File.WriteAllText(PathOf("noise.wav"), "not a wave file");
        File.WriteAllText(PathOf("notes.txt"), "text");
        foreach (var name in new[] { "noise.wav", "notes.txt" })
        {
            Click("Features/Audio/Select", PathOf(name));
            Frames(3);
            Assert.Equal("- None -", Shown("Features/Audio/Filename"));
            Assert.True(string.IsNullOrEmpty(CurrentSessionModel.AudioFileName));
            Assert.Empty(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "temp")));
        }
    }
}
