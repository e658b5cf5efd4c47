/*
 * Wraps a SessionTransmitter found on this object or its children so that UI buttons can drive
 * server discovery, connecting and file transfer. Discovered servers appear on up to three
 * buttons, and targetIPs maps each button index back to a server key. Receiving works through
 * events: a FileListReceivedEvent stores the list, and each FileReceivedEvent requests the next
 * name until the list runs out. Start must run before any button handler, because every public
 * method uses _sessionTransmitter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using VelriRio;
using TMPro;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SessionTransmissionController : MonoBehaviour
{

    /// <summary>
    /// Only read back here through getState, which returns the transmitter's currentState;
    /// getStatusString puts its name in front of the status text.
    /// </summary>
    public enum WifiTransferState
    {
        OFF,
        ERROR,
        LOOKING_FOR_SERVER,
        STARTING_SERVER,
        STARTING_CLIENT,
        WAITING_FOR_CONNECTIONS,
        CONNECTING,
        CONNECTED,
        TRANSMITTING,
        SHUTTING_DOWN
    }

    private SessionTransmitter _sessionTransmitter;

    [SerializeField] private VrUGuiButton serverButton0;
    [SerializeField] private VrUGuiButton serverButton1;
    [SerializeField] private VrUGuiButton serverButton2;
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private VrUGuiButton startLookAroundButton;
    /// <summary>
    /// Stored by OnStartServerButton and run from OnClientConnected whenever the transmitter
    /// reports a client.
    /// </summary>
    private Action OnClientConnectedAction;
    
    /// <summary>
    /// Holds the server keys in dictionary enumeration order, so entry i matches the label on
    /// serverButton i.
    /// </summary>
    private List<string> targetIPs = new List<string>();

    private void Start()
    {
        // Every public method uses this field, so none of them can be called before Start has run.
        _sessionTransmitter = GetComponentInChildren<SessionTransmitter>();

        SetupButtonStatesOnStart();
    }

    /// <summary>
    /// Sets the idle layout: the look-around button is shown and enabled, and the server buttons
    /// stay hidden until a list arrives. This runs again after a download finishes.
    /// </summary>
    private void SetupButtonStatesOnStart()
    {
        if (startLookAroundButton != null)
        {
            startLookAroundButton.gameObject.SetActive(true);
            startLookAroundButton.IsDisabled = false;
        }

        if (serverButton0 != null)
            serverButton0.gameObject.SetActive(false);
        if (serverButton1 != null)
            serverButton1.gameObject.SetActive(false);
        if (serverButton2 != null)
            serverButton2.gameObject.SetActive(false);
    }

    public void OnStartButton()
    {
        _sessionTransmitter.StartLookAround();
        // Plain assignment replaces any earlier handler instead of adding another one.
        _sessionTransmitter.OnServerListUpdated = OnServerListUpdated;

        startLookAroundButton.gameObject.SetActive(false);
        // These buttons are re-enabled because ConnectToServer disables all three.
        serverButton0.IsDisabled = false;
        serverButton1.IsDisabled = false;
        serverButton2.IsDisabled = false;
    }


    public void OnStartServerButton(Action OnClientConnectedAction)
    {
        this.OnClientConnectedAction = OnClientConnectedAction;
        _sessionTransmitter.StartTheServer();
        _sessionTransmitter.OnClientConnected = OnClientConnected;
    }

    private void Update()
    {
        if (statusText != null)
        {
            // Rebuilt every frame from the state name and the transmitter's own status.
            statusText.text = getStatusString();
        }
    }

    void OnEnable()
    {
        EventBus.Instance.Register(this);
    }

    void OnDisable()
    {
        EventBus.Instance.Unregister(this);

        // Unity's object bool check is false for a missing or destroyed component; disabling this
        // object shuts the transmitter down.
        if (_sessionTransmitter)
        {
            _sessionTransmitter.Shutdown();
        }
    }

    public WifiTransferState getState()
    {
        return _sessionTransmitter.currentState;
    }

    
    public void OnServerListUpdated()
    {
        Dictionary<string, SessionTransmitter.LookAroundServerInfo> servers = _sessionTransmitter.getServers();
        int i = 0;

        // Everything is hidden and the key list cleared first, so a shorter list leaves no stale
        // labels or indices behind.
        serverButton0.gameObject.SetActive(false);
        serverButton1.gameObject.SetActive(false);
        serverButton2.gameObject.SetActive(false);
        targetIPs.Clear();

        // Every server adds its key, but only the first three get a button. With five servers,
        // targetIPs holds five keys and buttons 0–2 show the first three, each labelled as the key
        // with the name on a second line.
        foreach (var server in servers)
        {
            string s = server.Key + "\n" + server.Value.ServerName;
            targetIPs.Add(server.Key);
            switch (i)
            {
                case 0:
                    serverButton0.gameObject.SetActive(true);
                    serverButton0.GetComponentInChildren<TextMeshProUGUI>().text = s;
                    break;
                case 1:
                    serverButton1.gameObject.SetActive(true);
                    serverButton1.GetComponentInChildren<TextMeshProUGUI>().text = s;
                    break;
                case 2:
                    serverButton2.gameObject.SetActive(true);
                    serverButton2.GetComponentInChildren<TextMeshProUGUI>().text = s;
                    break;
            }

            i++;
        }

        // Visibility is set again from the count: one server shows button 0, two show buttons 0
        // and 1, three or more show all three, and none or null hides all of them.
        if (servers != null && servers.Count > 0)
        {
            serverButton0.gameObject.SetActive(true);
            if (servers.Count == 1)
            {
                serverButton1.gameObject.SetActive(false);
                serverButton2.gameObject.SetActive(false);
            }
            else
            {
                serverButton1.gameObject.SetActive(true);
                if (servers.Count == 2)
                {
                    serverButton2.gameObject.SetActive(false);
                }
                else
                {
                    serverButton2.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            serverButton0.gameObject.SetActive(false);
            serverButton1.gameObject.SetActive(false);
            serverButton2.gameObject.SetActive(false);
        }
    }

    public void OnClientConnected()
    {
        // This is null if OnStartServerButton was never called.
        if (OnClientConnectedAction != null)
        {
            OnClientConnectedAction();
        }
    }

    private string GetServerInfo()
    {
        return "unknown";
    }

    public void OnServerButton0Click()
    {
        ConnectToServer(0);
    }
    
    public void OnServerButton1Click()
    {
        ConnectToServer(1);
    }
    
    public void OnServerButton2Click()
    {
        ConnectToServer(2);
    }

    /// <summary>
    /// All three buttons are disabled so that a second connect can't start; OnStartButton enables
    /// them again. The index picks the key stored at that position by OnServerListUpdated.
    /// </summary>
    private void ConnectToServer(int i)
    {
        serverButton0.IsDisabled = true;
        serverButton1.IsDisabled = true;
        serverButton2.IsDisabled = true;
        _sessionTransmitter.ConnectToServer(targetIPs[i]);
    }

    public void SendFile(FileStream fileStream)
    {
        _sessionTransmitter.SendFile(fileStream);
    }

    public string getStatusString()
    {
        // For example, "CONNECTED " followed by the transmitter's text.
        return getState() + " " + _sessionTransmitter.GetStatusString();
    }

    public void sendFileList(string[] filesToBeTransmitted)
    {
        _sessionTransmitter.SendFileList(filesToBeTransmitted);
    }

    private string[] receivingFileList;
    private int receivedFilesCounter;

    /// <summary>
    /// Starts a receive: the list is stored, each name is logged on its own line, the counter is
    /// reset to 0 and the first entry is requested.
    /// </summary>
    public void OnEvent(FileListReceivedEvent e)
    {
        receivingFileList = e.fileList;

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < e.fileList.Length; i++)
        {
            sb.Append("\n");
            sb.Append(e.fileList[i]);
        }
        Debug.Log("FileListReceived: " + sb);

        receivedFilesCounter = 0;

        RequestNextFile();
    }

    private void RequestNextFile()
    {
        // An empty name is never requested; a FileReceivedEvent is posted instead, so the counter
        // moves on just as it does after a real file.
        var filename = receivingFileList[receivedFilesCounter];
        if (filename.Length == 0)
        {
            EventBus.Instance.PostEvent(new FileReceivedEvent());
            return;
        }
        _sessionTransmitter.RequestFile(filename);
    }

    public void OnEvent(FileReceivedEvent e)
    {
        // With a list of three, the third event makes the counter 3, which is not less than the
        // length, so the client stops and the idle layout returns.
        receivedFilesCounter++;
        if (receivingFileList.Length > receivedFilesCounter)
        {
            RequestNextFile();
        }
        else
        {
            _sessionTransmitter.StopClient();
            SetupButtonStatesOnStart();
        }
        
    }
}
