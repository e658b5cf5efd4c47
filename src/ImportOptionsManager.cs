/*
 * Fills two import-option slots in the UI when the component is enabled, choosing their order and
 * text by the running platform. OnEnable resolves the platform, builds ImportOption records from
 * the Create methods and passes them to the primary and secondary ImportOptionBinder. Local
 * options carry LocalImportButtonEvent and wireless ones carry WirelessImportButtonEvent, both set
 * in the inspector. After that it makes sure the torrador_imports folder under Documents exists;
 * that path is rebuilt from the environment on each call rather than cached.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

/// <summary>
/// Needs PrimaryOption and SecondaryOption assigned on the listed platforms, since OnEnable calls
/// SetOption on both without a null check.
/// </summary>
public class ImportOptionsManager : MonoBehaviour {
    /// <summary>
    /// Joined between the Documents path and the folder name, so the import path uses the
    /// platform's separator.
    /// </summary>
    static string SLASH = Path.DirectorySeparatorChar.ToString();

    /// <summary>
    /// Plain record passed to ImportOptionBinder.SetOption; ButtonEvent refers to the same
    /// UnityEvent instance as the serialized field, not a copy, so listeners added there show up
    /// here.
    /// </summary>
    public class ImportOption {
        public string Description;
        public string ButtonText;
        public UnityEvent ButtonEvent;
    }

    [SerializeField]
    private UnityEvent LocalImportButtonEvent;
    [SerializeField]
    private UnityEvent WirelessImportButtonEvent;

    [SerializeField]
    private ImportOptionBinder PrimaryOption;
    [SerializeField]
    private ImportOptionBinder SecondaryOption;

    /// <summary>
    /// Lets the editor preview another platform's layout; the override applies only when the real
    /// platform is one of the three editors, so built players ignore it.
    /// </summary>
    [SerializeField] private bool UseDebugPlatform = false;
    [SerializeField] private RuntimePlatform DebugPlatform;
    void OnEnable () {
        RuntimePlatform currentPlatform = Application.platform;        
        
        if (UseDebugPlatform) {
            if (currentPlatform == RuntimePlatform.WindowsEditor ||
                currentPlatform == RuntimePlatform.OSXEditor ||
                currentPlatform == RuntimePlatform.LinuxEditor) {
                // For example, running in WindowsEditor with DebugPlatform set to IPhonePlayer
                // puts the wireless option first and the iTunes File Sharing text second.
                currentPlatform = DebugPlatform;
            }
        }


        // Desktop lists local import first; Android and iPhone list wireless first. Any other
        // platform leaves both binders unset.
        switch (currentPlatform) {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.LinuxEditor:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.LinuxPlayer:
                // desktop
                PrimaryOption.SetOption(CreateOptionDesktopLocal());
                SecondaryOption.SetOption(CreateOptionDesktopWireless());
                break;
            case RuntimePlatform.Android:
                // android
                PrimaryOption.SetOption(CreateOptionPhoneWireless());
                SecondaryOption.SetOption(CreateOptionAndroidLocal());
                break;
            case RuntimePlatform.IPhonePlayer:
                PrimaryOption.SetOption(CreateOptionPhoneWireless());
                SecondaryOption.SetOption(CreateOptionIphoneLocal());
                break;
            default:
                break;
        }

        // Runs on every enable and for every platform, including the default case where no options
        // were set.
        CreateImportFolderIfNeeded();
    }

    /// <summary>
    /// Checks first, so an existing folder is left alone; exceptions thrown by
    /// Directory.CreateDirectory, such as for a denied path, are not caught here and propagate out
    /// of OnEnable.
    /// </summary>
    private void CreateImportFolderIfNeeded () {
        string desiredFolderPath = GetDesiredImportFolder();
        if (Directory.Exists(desiredFolderPath)) {
            // we already have the folder. continue;
            return;
        }

        var createdFolder = Directory.CreateDirectory(desiredFolderPath);
        if (createdFolder != null && createdFolder.Exists) {
            Debug.Log(createdFolder.Name + "successfully created");
        } else {
            Debug.LogError("failed to create torrador_imports subfolder");
        }
    }

    /// <summary>
    /// Built fresh on each call from the user's Documents folder, e.g. a Documents path of
    /// C:\Users\x\Documents gives C:\Users\x\Documents\torrador_imports.
    /// </summary>
    static string GetDesiredImportFolder () {
        string path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        string desiredFolderPath = path + SLASH + "torrador_imports";
        return desiredFolderPath;
    }


    #region CREATE OPTIONS

    /// <summary>
    /// Embeds the absolute import folder in the text, so the user sees exactly where to copy
    /// .torrador files.
    /// </summary>
    ImportOption CreateOptionDesktopLocal () {
        ImportOption option = new ImportOption();

        string desiredFolderPath = GetDesiredImportFolder();

        option.Description = "To import session files you have on your computer, please put the session files (.torrador files) into the following folder on your computer: " + desiredFolderPath + "\nThen proceed to the local import screen.";
        option.ButtonText = "Local Import";
        option.ButtonEvent = LocalImportButtonEvent;


        return option;
    }
    /// <summary>
    /// Takes no path, since the wireless route needs no local folder.
    /// </summary>
    ImportOption CreateOptionDesktopWireless () {
        ImportOption option = new ImportOption();

        option.Description = "If you have SessionMaker running on another computer you can transfer files via Wifi. Please select \"Transfer via Wifi\" in SessionMaker, then proceed to the wireless import screen. Both devices must be on the same Wifi and you might have to configure your computer's firewall.";
        option.ButtonText = "Wireless Import";
        option.ButtonEvent = WirelessImportButtonEvent;

        return option;
    }

    /// <summary>
    /// Uses the same text, label and event as the desktop wireless option.
    /// </summary>
    ImportOption CreateOptionPhoneWireless () {
        ImportOption option = new ImportOption();

        option.Description = "If you have SessionMaker running on another computer you can transfer files via Wifi. Please select \"Transfer via Wifi\" in SessionMaker, then proceed to the wireless import screen. Both devices must be on the same Wifi and you might have to configure your computer's firewall.";
        option.ButtonText = "Wireless Import";
        option.ButtonEvent = WirelessImportButtonEvent;

        return option;
    }

    ImportOption CreateOptionAndroidLocal () {
        ImportOption option = new ImportOption();
        string desiredFolderPath = GetDesiredImportFolder();

        option.Description = "To import session files you have on your computer, please put the session files (.torrador files) into the following folder on your computer: " + desiredFolderPath + "\nThen proceed to the local import screen.";
        option.ButtonText = "Local Import";
        option.ButtonEvent = LocalImportButtonEvent;

        return option;
    }

    /// <summary>
    /// The text names no folder path and points to iTunes File Sharing instead.
    /// </summary>
    ImportOption CreateOptionIphoneLocal () {
        ImportOption option = new ImportOption();

        GetDesiredImportFolder();
        

        option.Description = "You can use \"iTunes File Sharing\" to move session files (.torrador files) onto your device. If you have already done so, proceed to the local import screen.";
        option.ButtonText = "Local Import";
        option.ButtonEvent = LocalImportButtonEvent;

        return option;
    }

    #endregion
}
