/*
 * Walks through the session editor: startup without a session, a new session's summary and
 * features, common info, icon, audio, and text subliminals with their settings. It also covers
 * both text script editors, a full save, load and restart round trip, and subliminal pictures.
 * Each test starts the editor with SessionMaker, drives it through Run, Click and property writes,
 * and reads back displayed text, colors and CurrentSessionModel, so the summary and the stored
 * model are checked to agree. The SaveAs helper returns the path it saved to, and later Load
 * clicks reuse it.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VelriRio;
using Xunit;

public class SessionMakerTests : Fixture
{
    /// <summary>
    /// Background color of an input field whose value is rejected; RuleTests compares against it
    /// too, while accepted fields show white.
    /// </summary>
    internal static readonly Color Invalid = new Color(1f, 0.6f, 0.6f, 1f);

    /// <summary>
    /// Clicks Save As with a path in the test folder and returns that same path, so a test can load
    /// it again later.
    /// </summary>
    string SaveAs(string name = "s")
    {
        Click("Ribbon/SaveAs", PathOf(name + ".torrador"));
        return PathOf(name + ".torrador");
    }

    /// <summary>
    /// Collects the displayed text of several children under one root, in the order given, for
    /// array comparison.
    /// </summary>
    static string[] Texts(string root, params string[] names) => names.Select(n => Shown(root + "/" + n)).ToArray();

    [Fact]
    public void StartShowsTitleAndRibbonWithoutSession()
    {
        SessionMaker(newSession: false);
        Assert.Equal("SessionMaker (v1.0)", Shown("Main"));
        Assert.True(On("Ribbon/New") && On("Ribbon/Load") && On("Ribbon/Wifi"));
        // Without a session there is nothing to save or finalize, and none of the editing panels
        // is shown.
        Assert.False(On("Ribbon/Save") || On("Ribbon/SaveAs") || On("Ribbon/Finalize"));
        Assert.False(Go("Summary").activeSelf || Go("Features").activeSelf || Go("Wifi").activeSelf);
    }

    [Fact]
    public void NewSessionShowsSummaryAndFeatures()
    {
        SessionMaker();
        Assert.True(Go("Summary").activeSelf && Go("Features").activeSelf && Go("Features/General").activeSelf);
        // A fresh session is named NewSession1, is not looping and shows no length until audio is
        // added.
        Assert.Equal(new[] { "NewSession1", "No", "0:00" }, Texts("Summary", "Name", "Looping", "Length"));
        Assert.Equal("NewSession1", Shown("Features/General/Name"));
        Assert.True(On("Ribbon/SaveAs"));
        Assert.False(On("Ribbon/Save"));
    }

    [Fact]
    public void CommonInfoShowsInSummaryAndEnablesSave()
    {
        SessionMaker();
        // The name is expected to arrive whole, space included, as "My Session".
        Run("Features/General OnNameEndEdit My Session");
        Run("Features/General OnDescriptionEndEdit Calm and deep");
        Run("Features/General OnLoopingToggled true");
        Assert.Equal(new[] { "My Session", "Calm and deep", "Yes" }, Texts("Summary", "Name", "Description", "Looping"));
        Assert.Equal(("My Session", "Calm and deep", true), (CurrentSessionModel.Title, CurrentSessionModel.Description, CurrentSessionModel.IsLooping));
        Assert.True(On("Ribbon/Save"));
    }

    [Fact]
    public void IconIsSelectedAndCleared()
    {
        const string icon = "Features/General/Icon";
        SessionMaker();
        // Before an icon is chosen, the Clear button and its caption are both off.
        Assert.False(On(icon + "/Clear") || Go(icon + "/Clear/Caption").activeSelf);
        // The 7 by 5 image must come back at its own size in the sprite texture.
        Click(icon + "/Select", Image("icon.png", 7, 5));
        var texture = Get<Image>(icon + "/Image").sprite.texture;
        Assert.Equal((7, 5), (texture.width, texture.height));
        Assert.True(On(icon + "/Clear") && Go(icon + "/Clear/Caption").activeSelf);
        Click(icon + "/Clear");
        // Clearing removes the sprite and counts as an unsaved change.
        Assert.True(Get<Image>(icon + "/Image").sprite == null);
        Assert.False(On(icon + "/Clear") || Go(icon + "/Clear/Caption").activeSelf);
        Assert.True(On("Ribbon/Save"));
    }

    [Fact]
    public void AudioFilesShowNameAndLengthAndAreCleared()
    {
        SessionMaker();
        // Each file is paired with the length it must show, and the summary length follows the
        // most recently selected audio; the 3-second wave reads 0:03.
        var files = new[] { (Wav("tone.wav", 3), "0:03"), (Mp3("voice.mp3", 80), "0:02"), (Path.Combine(Root, "tests/data/tiny.ogg"), "0:02") };
        foreach (var (file, length) in files)
        {
            Click("Features/Audio/Select", file);
            Frames();
            Assert.Equal(new[] { Path.GetFileName(file), length }, Texts("Features/Audio", "Filename", "Length"));
            Assert.Equal(length, Shown("Summary/Length"));
        }
        // After three selections, the temp folder holds only a file named after the last one.
        Assert.Equal(new[] { "tiny.ogg" }, Directory.GetFiles(Path.Combine(Application.persistentDataPath, "temp")).Select(Path.GetFileName));
        Click("Features/Audio/Clear");
        Assert.Equal(new[] { "- None -", "0:00" }, Texts("Features/Audio", "Filename", "Length"));
    }

    [Fact]
    public void TextSubliminalsAreStoredAndBringTheirSettings()
    {
        SessionMaker();
        var settings = Go("Features/TextSubliminalSettings").transform;
        // The settings panel is hidden at zero scale until subliminal text exists.
        Assert.Equal(Vector3.zero, settings.localScale);
        // The literal backslash-n in the argument is expected to arrive as a newline in both the
        // model and the input field.
        Run("Features/TextSubliminals OnEndEditTextSubliminals relax\\nbreathe");
        Assert.Equal("relax\nbreathe", CurrentSessionModel.TextSubliminals.Subliminals);
        Assert.Equal("relax\nbreathe", Shown("Features/TextSubliminals/Input"));
        Assert.Equal(Vector3.one, settings.localScale);
        // These are the defaults shown once the settings appear.
        Assert.Equal(new[] { "0.1", "0.1", "0.75", "1.25", "0.75", "1" },
            Texts("Features/TextSubliminalSettings", "StayTimeMin", "StayTimeMax", "ScaleMin", "ScaleMax", "Opacity", "Interval"));
    }

    [Fact]
    public void SubliminalSettingsFlagInvalidInputAndStoreValidValues()
    {
        SessionMaker();
        // The checks run on a session that has been saved and loaded once, and repeat for the text
        // and image settings panels.
        Click("Ribbon/Load", SaveAs());
        foreach (var (panel, settings) in new (string, Func<Session.SubliminalSettings>)[] {
            ("Text", () => CurrentSessionModel.TextSubliminalSettings), ("Image", () => CurrentSessionModel.ImageSubliminalsSettings) })
        {
            string p = "Features/" + panel + "SubliminalSettings";
            // An unparsable maximum scale is flagged on change, and ending the edit with it keeps
            // the default 1.25. A value of 2 is stored, shown as "2", and clears the mark.
            Run(p + " OnChangeScalingMax abc");
            Assert.Equal(Invalid, Get<Image>(p + "/ScaleMax").color);
            Run(p + " OnEndEditcalingMax abc");
            Assert.Equal(1.25f, settings().ScaleMax);
            Run(p + " OnEndEditcalingMax 2");
            Assert.Equal(2f, settings().ScaleMax);
            Assert.Equal("2", Shown(p + "/ScaleMax"));
            Assert.Equal(Color.white, Get<Image>(p + "/ScaleMax").color);
        }
    }

    [Fact]
    public void TextScriptIsCheckedAndStoredOnlyWhenValid()
    {
        const string good = "0 | 5 | relax\n10 | 65 | sleep";
        SessionMaker();
        var script = Get<TextScriptViewModel>("Features/TextScript");
        // Starting at 10 and staying 65 seconds ends the script at 75 seconds, shown as 1 minute
        // and 15 seconds.
        Run("Features/TextScript ScriptingInput 0 | 5 | relax\\n10 | 65 | sleep");
        Assert.Equal(("Length of Script: 1 minute and 15 seconds", ""), (script.LengthInfo, script.ErrorMessage));
        Assert.Equal(good, CurrentSessionModel.TextScript);
        // The second line starts at 3, before the first ends at 0 + 5 = 5. The error is shown, but
        // the stored script keeps the last valid one.
        Run("Features/TextScript ScriptingInput 0 | 5 | relax\\n3 | 1 | sleep");
        Assert.Equal("Error in Line 2, Line begins before last line finishes at 5", script.ErrorMessage);
        Assert.Equal(good, CurrentSessionModel.TextScript);
        Run("Features/TextScript AutoAddSecondsToggle true");
        // With auto-add on and a German culture, whose decimal separator is a comma, the appended
        // start 0 + 2.5 is still expected as "2.5".
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Run("Features/TextScript ScriptingInput 0 | 2.5 | relax\\n");
        Run("Features/TextScript OnInputValueChanged");
        Assert.Equal("0 | 2.5 | relax\n2.5 | ", script.ScriptingInput);
    }

    [Fact]
    public void OldTextScriptHandlerShowsLengthAndAddsSecondsOnEnter()
    {
        const string p = "Features/OldTextScript";
        SessionMaker();
        Run(p + " SetText 0 | 10 | relax\\n");
        Assert.Equal(new[] { "Length of Script: 10 seconds", "" }, Texts(p, "Length", "Error"));
        // With auto-add on but no Return key, a value change leaves the text untouched; pressing
        // Return appends the next start, 0 + 10 = 10.
        Get<Toggle>(p + "/AutoAddSeconds").isOn = true;
        Run(p + " OnInputValueChanged");
        Assert.Equal("0 | 10 | relax\n", Shown(p + "/Input"));
        Input.SetKeyDown(KeyCode.Return);
        Run(p + " OnInputValueChanged");
        Assert.Equal("0 | 10 | relax\n10 | ", Shown(p + "/Input"));
        // An unparsable stay time swaps the length for the fixed message, and the error names that
        // field.
        Run(p + " SetText 0 | x | relax");
        Assert.Equal(new[] { "Text cannot be parsed.", "Error in Line 1, could not parse StayTime" }, Texts(p, "Length", "Error"));
    }

    [Fact]
    public void SaveAsSaveAndLoadBringEveryFieldBack()
    {
        SessionMaker();
        Run("Features/General OnNameEndEdit Deep");
        Run("Features/General OnLoopingToggled true");
        Click("Features/General/Icon/Select", Image("icon.jpg", 6, 4));
        Click("Features/Audio/Select", Wav("tone.wav", 3));
        Run("Features/TextSubliminals OnEndEditTextSubliminals calm\\nfocus");
        Run("Features/TextSubliminalSettings OnEndEditOpacity 0.5");
        Run("Features/TextScript ScriptingInput 0 | 5 | relax");
        // The description is changed after Save As and written by Save, so the later reload shows
        // that Save writes to the same file.
        string file = SaveAs();
        Run("Features/General OnDescriptionEndEdit Later");
        Click("Ribbon/Save");
        using (var zip = ZipFile.OpenRead(file))
            Assert.Equal(new[] { "addendumV1.json", "session.json", "tone.wav" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
        Click("Ribbon/New");
        Assert.Equal(new[] { "NewSession1", "No", "0:00" }, Texts("Summary", "Name", "Looping", "Length"));
        Assert.True(Get<Image>("Features/General/Icon/Image").sprite == null);
        // The new session is edited and saved before loading, so the values checked next must come
        // from the file.
        Run("Features/General OnNameEndEdit Other");
        Click("Ribbon/Save");
        Click("Ribbon/Load", file);
        Assert.Equal(new[] { "Deep", "Later", "Yes", "0:03" }, Texts("Summary", "Name", "Description", "Looping", "Length"));
        Assert.Equal(new[] { "Deep", "Later" }, Texts("Features/General", "Name", "Description"));
        Assert.True(Get<Toggle>("Features/General/Looping").isOn);
        var texture = Get<Image>("Features/General/Icon/Image").sprite.texture;
        Assert.Equal((6, 4), (texture.width, texture.height));
        Assert.Equal(new[] { "tone.wav", "0:03" }, Texts("Features/Audio", "Filename", "Length"));
        Assert.Equal("calm\nfocus", Shown("Features/TextSubliminals/Input"));
        Assert.Equal("0.5", Shown("Features/TextSubliminalSettings/Opacity"));
        Assert.Equal("0 | 5 | relax", Get<TextScriptViewModel>("Features/TextScript").ScriptingInput);
        // After a restart the same file must load again, and its opacity must still be editable
        // and stored.
        Restart();
        SessionMaker(newSession: false);
        Click("Ribbon/Load", file);
        Assert.Equal("0.5", Shown("Features/TextSubliminalSettings/Opacity"));
        Run("Features/TextSubliminalSettings OnEndEditOpacity 0.3");
        Assert.Equal(0.3f, CurrentSessionModel.TextSubliminalSettings.MaxOpacity);
    }

    [Fact]
    public void SubliminalPicturesAreAddedRemovedAndSaved()
    {
        // Returns the names of the pictures currently in the session, in model order.
        static string[] Names() => CurrentSessionModel.GetSublimPictures().Select(s => s.name).ToArray();
        SessionMaker();
        // Both image paths go in one argument separated by a semicolon and are kept in the order
        // given.
        Run($"VelriRio.CurrentSessionModel AddSublimPictures {Image("a.png", 3, 2)};{Image("b.png", 4, 4)}");
        Assert.Equal(new[] { "a.png", "b.png" }, Names());
        Run("VelriRio.CurrentSessionModel RemoveSubliminalPicture a.png");
        Assert.Equal(new[] { "b.png" }, Names());
        string file = SaveAs();
        Click("Ribbon/New");
        Assert.Empty(Names());
        Click("Ribbon/Load", file);
        // Removing the picture after loading is not saved, so loading again brings it back at its
        // saved width of 4 pixels.
        Run("VelriRio.CurrentSessionModel RemoveSubliminalPicture b.png");
        Assert.Empty(Names());
        Click("Ribbon/Load", file);
        Assert.Equal(new[] { "b.png" }, Names());
        Assert.Equal(4, CurrentSessionModel.GetSublimPictures()[0].texture.width);
    }
}
