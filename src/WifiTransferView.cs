/*
 * Lets the user queue session files, lists their names, and drives the transfer buttons around a
 * SessionTransmissionController. Picking files replaces the queue and enables the start button
 * when at least one file is chosen. Starting the server locks file selection and passes a callback
 * that sends the file list once a client connects. Each FileRequestedEvent is answered only for
 * paths in the queue. The status text is refreshed from the controller every frame.
 */
using System.IO;
using VelriRio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Picks .torrador session files and serves them over Wi‑Fi through the transmission controller.
/// </summary>
public class WifiTransferView : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI filesQueue;
    [SerializeField]
    private TextMeshProUGUI help;
    [SerializeField]
    private TextMeshProUGUI status;
    [SerializeField]
    private Button selectFilesButton;
    [SerializeField]
    private Button startServerButton;
    [SerializeField]
    private Button stopServerButton;

    [SerializeField]
    private SessionTransmissionController _sessionTransmissionController;
    /// <summary>
    /// Full paths as returned by the dialog; null until the first pick.
    /// </summary>
    private string[] filesToBeTransmitted;

    #region Lifecycle

    void OnEnable()
    {
        VelriRio.EventBus.Instance.Register(this);
    }

    void OnDisable()
    {
        VelriRio.EventBus.Instance.Unregister(this);
    }

    public void Start()
    {
        UpdateFileQueue();
    }

    public void Update()
    {
        status.text = _sessionTransmissionController.getStatusString();
    }

    #endregion

    public void OnClickAddSession()
    {
        string path = _Project.SessionMaker.PreferencesModel.SessionPath;
        NativeFileDialog.OpenMultipleFilesPanel("Add Session(s) for Wifi Transfer", path, new string[] { "torrador" },
            (bool canceled, string[] filePaths) =>
            {
                if (canceled)
                {
                    Debug.Log("[Add Picture(s)] Canceled");
                    return;
                }

                LoadSessionsInQueue(filePaths);

            });
    }
    private void LoadSessionsInQueue(string[] filePaths)
    {
        // Replaces rather than appends, so each pick defines the whole queue.
        filesToBeTransmitted = filePaths;
        UpdateFileQueue();

        // An empty pick leaves the start button as it was; it is not switched off here.
        if (filesToBeTransmitted == null || filesToBeTransmitted.Length == 0)
        {
            return;
        }

        // everything set -> ready to transmit!
        startServerButton.interactable = true;
    }
    private void UpdateFileQueue()
    {
        string fileNames = "";

        if (filesToBeTransmitted == null || filesToBeTransmitted.Length == 0)
        {
            filesQueue.text = "no files selected";
            return;
        }

        foreach (string file in filesToBeTransmitted)
        {
            // Only file names are listed, one per line; the full paths stay in the queue.
            fileNames = fileNames + Path.GetFileName(file) + "\n";
        }
        filesQueue.text = fileNames;
    }

    public void OnStartServerClick()
    {
        startServerButton.interactable = false;
        selectFilesButton.interactable = false;
        stopServerButton.interactable = true;

        // Start and file selection stay locked from here on, leaving the stop button as the only
        // active one.
        _sessionTransmissionController.OnStartServerButton(OnClientConnectedSuccessfully);
    }

    void OnClientConnectedSuccessfully()
    {
        _sessionTransmissionController.sendFileList(filesToBeTransmitted);
    }

    public void OnStopServerClick()
    {
        startServerButton.interactable = false;
        selectFilesButton.interactable = true;
        stopServerButton.interactable = false;
    }

    public void OnEvent(FileRequestedEvent e)
    {
        // Exact string match against the queued paths, so a request for any other path, even the
        // same file written differently, is refused.
        if (filesToBeTransmitted == null || System.Array.IndexOf(filesToBeTransmitted, e.file) < 0)
        {
            Debug.LogWarning("[Wifi Transfer] Requested file is not in the transfer queue");
            return;
        }

        // FileMode.Open throws if the file has been removed since it was queued.
        System.IO.FileStream fileStream = new System.IO.FileStream(e.file, FileMode.Open, FileAccess.Read);
        _sessionTransmissionController.SendFile(fileStream);
    }
}
