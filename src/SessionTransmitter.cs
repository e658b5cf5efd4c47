/*
 * Finds peers on the local network over UDP and moves session files over Telepathy TCP, acting as
 * either the server or the client. A client broadcasts a UTF-32 request and records each reply by
 * sender address, while a started server answers those requests until a peer connects. Update
 * drains the queued Telepathy events each frame and hands data messages to a server handler (file
 * requests) or a client state machine (file list, file header, chunks, end marker). The sending
 * coroutines must emit messages in exactly the order that state machine expects. Results reach the
 * rest of the app through EventBus events and a polled status string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using VelriRio;
using UnityEngine;

public class FileReceivedEvent
{
}

public class FileListReceivedEvent
{
    public string[] fileList;

    public FileListReceivedEvent(string[] fileList)
    {
        this.fileList = fileList;
    }
}

public class FileRequestedEvent
{
    public string file;

    public FileRequestedEvent(string fileName)
    {
        file = fileName;
    }
}

public class SessionTransmitter : MonoBehaviour
{
    /// <summary>
    /// One discovery reply: ServerName holds the reply text, which a server here sets to its device
    /// name, and LastlifeSign holds the Time.time of the latest reply from that address.
    /// </summary>
    public struct LookAroundServerInfo
    {
        public string ServerName;
        public float LastlifeSign;

        public LookAroundServerInfo(string serverName, float lastlifeSign)
        {
            ServerName = serverName;
            LastlifeSign = lastlifeSign;
        }
    }

    /// <summary>
    /// File header sent between the start marker and the chunks; it is written and read field by
    /// field with BinaryWriter/BinaryReader, name first and then size.
    /// </summary>
    [Serializable]
    private struct FileSendingInfo
    {
        public string fileName;
        public long fileSize;
    }
    /// <summary>
    /// Client-side receive state; only the start markers move it out of IDLE, and both the end
    /// marker and the list message move it back.
    /// </summary>
    private enum FileTransferState
    {
        IDLE,
        EXPECTING_INFO,
        RECEIVING_FILE,
        RECEIVING_FILELIST
    }
    
    
    /// <summary>
    /// Also ends the discovery and broadcast-answer coroutines, because their loops run only while
    /// it keeps their state.
    /// </summary>
    public SessionTransmissionController.WifiTransferState currentState = SessionTransmissionController.WifiTransferState.OFF;
    private int serverPort = 47112;
    [SerializeField] private string discoveryAddress = "255.255.255.255";
    private string serverIP = "";
    private string currentStatusString = "";
    private Telepathy.Client client = new Telepathy.Client();
    private Telepathy.Server server = new Telepathy.Server();
    private UdpClient listenServer;

    private Dictionary<string, LookAroundServerInfo> _discoveredServers =
        new Dictionary<string, LookAroundServerInfo>();

    public Action OnServerListUpdated;

    private FileTransferState _fileTransferState = FileTransferState.IDLE;
    public Action OnClientConnected;

    /// <summary>
    /// Caps both how many client messages Update handles per frame and how many chunks SendFileNow
    /// sends before yielding.
    /// </summary>
    private int _messagesToSendPerFrame = 8;

    /// <summary>
    /// Runs until currentState leaves LOOKING_FOR_SERVER; the coroutine then closes its socket.
    /// </summary>
    public void StartLookAround()
    {
        StartCoroutine(LookAroundOnClient());
    }

    private IEnumerator LookAroundOnClient()
    {
        currentState = SessionTransmissionController.WifiTransferState.LOOKING_FOR_SERVER;
        UdpClient udpClient = new UdpClient();
        // Servers compare the decoded text with this exact string, so the encoding must stay
        // UTF-32 on both sides.
        byte[] requestData = Encoding.UTF32.GetBytes("TORRADOR_SessionMaker");
        var ServerEp = new IPEndPoint(IPAddress.Any, 0);


        udpClient.EnableBroadcast = true;
        float receiveStep = 0.1f;
        float broadcastWait = 3.0f;
        var previousServerCount = 0;
        // Each round sends the request, drops stale entries, and then polls for replies every 0.1
        // s for about 3 s.
        while (currentState == SessionTransmissionController.WifiTransferState.LOOKING_FOR_SERVER)
        {
            var broadCastTimer = 0f;
            var anyIp = new IPEndPoint(IPAddress.Any, 0);
            foreach (var broadCastAddress in IPAddressUtility.GetBroadcastAdresses())
            {
                anyIp.Address = broadCastAddress;
                udpClient.Send(requestData, requestData.Length, new IPEndPoint(IPAddress.Parse(discoveryAddress), 8888));
            }
            // Entries expire after 5 s, so a server missing about two consecutive rounds drops out
            // of the list.
            cleanUpLookAroundResponses();
            if (_discoveredServers.Count != previousServerCount)
            {
                previousServerCount = _discoveredServers.Count;
                if (OnServerListUpdated != null) OnServerListUpdated();
            }
            bool waitForAnswers = true;
            while (waitForAnswers)
            {
                if (udpClient.Available > 0)
                {
                    var responseData = udpClient.Receive(ref ServerEp);
                    string returnData = Encoding.UTF32.GetString(responseData);
                    Debug.Log("Received " + returnData + " from " + ServerEp.Address.ToString());
                    // Keyed by sender address, so repeat replies only refresh the timestamp and
                    // name; the listener fires only when the count changes, not on a name change.
                    _discoveredServers[ServerEp.Address.ToString()] =
                        new LookAroundServerInfo(returnData, Time.time);
                    if (_discoveredServers.Count != previousServerCount)
                    {
                        previousServerCount = _discoveredServers.Count;
                        if (OnServerListUpdated != null) OnServerListUpdated();
                    }
                }

                yield return new WaitForSeconds(receiveStep);
                broadCastTimer += receiveStep;
                if (broadCastTimer > broadcastWait ||
                    currentState != SessionTransmissionController.WifiTransferState.LOOKING_FOR_SERVER)
                {
                    waitForAnswers = false;
                }
            }
        }

        udpClient.Close();
        yield return 0;
    }

    /// <summary>
    /// Removal is deferred to a second loop because a Dictionary cannot be modified while it is
    /// being enumerated.
    /// </summary>
    private void cleanUpLookAroundResponses()
    {
        var timeClean = 5; //sec

        var expiredServers = new List<string>();
        foreach (var pair in _discoveredServers)
        {
            if (Time.time - pair.Value.LastlifeSign > timeClean)
            {
                expiredServers.Add(pair.Key);
            }
        }

        foreach (var key in expiredServers)
        {
            _discoveredServers.Remove(key);
        }
    }

    public void StartTheServer()
    {
        currentState = SessionTransmissionController.WifiTransferState.STARTING_SERVER;
        StartCoroutine(StartServer());
    }

    /// <summary>
    /// All server events are drained every frame, but at most _messagesToSendPerFrame client
    /// messages are handled, so a long file spreads across frames.
    /// </summary>
    public void Update()
    {
        Telepathy.Message msg;
        if (server.Active)
        {
            while (server.GetNextMessage(out msg))
            {
                switch (msg.eventType)
                {
                    case Telepathy.EventType.Connected:
                        Debug.Log(msg.connectionId + " Connected");
                        // This state change also ends the StartServer loop, which closes the
                        // broadcast listener; the id becomes the target of every later server
                        // Send.
                        currentState = SessionTransmissionController.WifiTransferState.CONNECTED;
                        currentClientConnectionId = msg.connectionId;
                        if (OnClientConnected != null) OnClientConnected();
                        break;
                    case Telepathy.EventType.Data:
                        ServerHandleDataMessage(msg);
                        break;
                    case Telepathy.EventType.Disconnected:
                        Debug.Log(msg.connectionId + " Disconnected");
                        break;
                }
            }
        }

        if (client.Connected)
        {
            Telepathy.Message message;
            var numberOfMessagesTreated = _messagesToSendPerFrame;
            while (numberOfMessagesTreated > 0 && client.GetNextMessage(out message))
            {
                numberOfMessagesTreated--;

                switch (message.eventType)
                {
                    case Telepathy.EventType.Connected:
                        Debug.Log("Connected");
                        currentState = SessionTransmissionController.WifiTransferState.CONNECTED;
                        break;
                    case Telepathy.EventType.Data:
                        ClientHandleDataMessage(message);
                        break;
                    case Telepathy.EventType.Disconnected:
                        Debug.Log("Disconnected");
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Markers are compared as whole UTF-32 strings against whole messages, so each must arrive as
    /// its own message.
    /// </summary>
    private const string FILE_TRANSFER_START_MESSAGE_STRING = "TORRADOR_FILE_START_GO!";
    private const string FILE_TRANSFER_END_MESSAGE_STRING = "TORRADOR_FILE_TRANSFERR_COMPLETE!";
    private const string FILE_LIST_START_MESSAGE_STRING = "TORRADOR_FILE_LIST_START_GO!";
    private const string FILE_LIST_END_MESSAGE_STRING = "TORRADOR_FILE_LIST_COMPLETE!";
    private const string FILE_REQUEST_MESSAGE_STRING = "TORRADOR_FILE_REQUEST: ";

    /// <summary>
    /// A request reads "TORRADOR_FILE_REQUEST: \nname"; splitting on '\n' puts the file name at
    /// index 1.
    /// </summary>
    private void ServerHandleDataMessage(Telepathy.Message msg)
    {
        string receivedMsgString = Encoding.UTF32.GetString(msg.data);
        Debug.Log("Received from client: " + receivedMsgString);

        if (receivedMsgString.StartsWith(FILE_REQUEST_MESSAGE_STRING))
        {
            var dataStrings = receivedMsgString.Split(FILELIST_SEPARATOR);
            EventBus.Instance.PostEvent(new FileRequestedEvent(dataStrings[1]));
        }
    }

    private const char FILELIST_SEPARATOR = '\n';

    /// <summary>
    /// Expected order is start marker, header, chunks, end marker for a file, or list start, one
    /// list message, end marker for a list.
    /// </summary>
    private void ClientHandleDataMessage(Telepathy.Message msg)
    {
        switch (_fileTransferState)
        {
            case FileTransferState.IDLE:
                // In IDLE any other message is ignored, including the list end marker that follows
                // the list, because RECEIVING_FILELIST has already returned to IDLE.
                if (FILE_TRANSFER_START_MESSAGE_STRING.Equals(Encoding.UTF32.GetString(msg.data)))
                    _fileTransferState = FileTransferState.EXPECTING_INFO;
                else if (FILE_LIST_START_MESSAGE_STRING.Equals(Encoding.UTF32.GetString(msg.data)))
                    _fileTransferState = FileTransferState.RECEIVING_FILELIST;
                break;
            case FileTransferState.EXPECTING_INFO:
                using (var stream = new System.IO.MemoryStream(msg.data))
                using (var reader = new System.IO.BinaryReader(stream))
                {
                    //Assuming each read returns everything that is send, but could loop here for safety
                    var data = new FileSendingInfo { fileName = reader.ReadString(), fileSize = reader.ReadInt64() };
                    // Kept for the size used in progress and the final status text.
                    currentlyReceivingFileInfo = data;
                    _fileTransferState = FileTransferState.RECEIVING_FILE;
                }

                break;
            case FileTransferState.RECEIVING_FILE:
                // The target stream is created lazily on the first chunk and released again at the
                // end marker, so each transfer gets a fresh one.
                if (currentlyReceivingFileStream == null)
                {
                    currentlyReceivingFileStream = TorradorFileHandler.createTransmittableSessionFileStream();
                }

                // The end check comes before the write, so the marker itself is never stored in
                // the file.
                if (FILE_TRANSFER_END_MESSAGE_STRING.Equals(Encoding.UTF32.GetString(msg.data)))
                {
                    _fileTransferState = FileTransferState.IDLE;
                    currentlyReceivingFileStream.Close();
                    currentlyReceivingFileStream = null;
                    SetStatusString("transfer finished! " + (float)currentlyReceivingFileInfo.fileSize/1048576f + "MB received. Importing now...");
                    var qualityManager = GameObject.FindObjectOfType<TorradorVrManager>();
                    if (qualityManager)
                    {
                        qualityManager.resetQuality();
                    }
                    // The received temporary file is unzipped from this path and then deleted
                    // whether or not the unzip succeeded.
                    if (TorradorFileHandler.UnzipTemporaryFile(Application.persistentDataPath + "/TransmittableSession.torrador") )
                    {
                        SetStatusString("Download complete, session added successfully");
                    }
                    else
                    {
                        SetStatusString("Download failed, error in reading file");
                    }

                    if (System.IO.File.Exists(Application.persistentDataPath + "/TransmittableSession.torrador"))
                    {
                        System.IO.File.Delete(Application.persistentDataPath + "/TransmittableSession.torrador");
                    }

                    EventBus.Instance.PostEvent(new FileReceivedEvent());
                }
                else
                {
                    currentlyReceivingFileStream.Write(msg.data, 0, msg.data.Length);
                    // Example: 5 242 880 bytes written of a 10 485 760 byte file gives 0.5, shown
                    // as "50% of 10MB" (1048576 bytes per MB).
                    var progress = ((float) currentlyReceivingFileStream.Length / currentlyReceivingFileInfo.fileSize);
                    SetStatusString("transfer in progress: " + (progress * 100) + "% of " + (float)currentlyReceivingFileInfo.fileSize/1048576f + "MB");
                }
                break;
            case FileTransferState.RECEIVING_FILELIST:
                // The sender ends every name with '\n', so "a\nb\n" splits into ["a", "b", ""]
                // with an empty last entry.
                var receivedFileList = Encoding.UTF32.GetString(msg.data).Split(FILELIST_SEPARATOR);
                EventBus.Instance.PostEvent(new FileListReceivedEvent(receivedFileList));
                
                _fileTransferState = FileTransferState.IDLE;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }


    private IEnumerator StartClient()
    {
        yield return 0;
    }

    void OnConnectionToServer()
    {
    }

    /// <summary>
    /// Only begins connecting; Update sets CONNECTED once the client's Connected event is read.
    /// </summary>
    private IEnumerator Connect()
    {
        currentState = SessionTransmissionController.WifiTransferState.CONNECTING;
        client.Connect(serverIP, serverPort);
        yield return 0;
    }

    /// <summary>
    /// Opens the TCP listener and then answers discovery requests on UDP port 8888 every 0.1 s
    /// until a client connects or the state otherwise changes.
    /// </summary>
    private IEnumerator StartServer()
    {
        server.Start(serverPort);
        currentState = SessionTransmissionController.WifiTransferState.WAITING_FOR_CONNECTIONS;
        //answer broadcasts; a listener left from an earlier start is closed first
        if (listenServer != null) listenServer.Close();
        listenServer = new UdpClient(8888);

        // The reply is this device's name, which clients store as ServerName.
        byte[] responseData = Encoding.UTF32.GetBytes(SystemInfo.deviceName);
        while (currentState == SessionTransmissionController.WifiTransferState.WAITING_FOR_CONNECTIONS)
        {
            if (listenServer.Available > 0)
            {
                var ClientEp = new IPEndPoint(IPAddress.Any, 0);
                var returnedData = listenServer.Receive(ref ClientEp);
                string returnData = Encoding.UTF32.GetString(returnedData);
                if (returnData.Equals("TORRADOR_SessionMaker"))
                {
                    Debug.Log("Received " + returnData + " from " + ClientEp.Address.ToString() +
                              ", sending response");
                    listenServer.Send(responseData, responseData.Length,
                        ClientEp); /* Send him back the formatted data */
                }
                else
                {
                    Debug.Log("Received " + returnData + " from " + ClientEp.Address.ToString() + ", ignoring");
                }
            }

            yield return new WaitForSeconds(0.1f);
        }

        listenServer.Close();
        yield return 0;
    }


    private void SetStatusString(string status)
    {
        currentStatusString = status;
    }

    /// <summary>
    /// Called from OnDisable as well; the client connection is left alone here.
    /// </summary>
    public void Shutdown()
    {
        server.Stop();
        if (listenServer != null) listenServer.Close();
    }

    void OnDisable()
    {
        Shutdown();
    }

    public void ConnectToServer(string ip)
    {
        serverIP = ip;
        StartCoroutine(Connect());
    }

    /// <summary>
    /// Returns the live dictionary, so callers see later additions and removals.
    /// </summary>
    public Dictionary<string, LookAroundServerInfo> getServers()
    {
        return _discoveredServers;
    }

    /// <summary>
    /// Set by the most recent Connected event; all sends go to this single connection.
    /// </summary>
    int currentClientConnectionId;
    private System.IO.FileStream sendingFileStream;

    public void SendFile(System.IO.FileStream fileStream)
    {
        sendingFileStream = fileStream;
        StartCoroutine(SendFileNow());
    }

    /// <summary>
    /// Sends the start marker and header first, then the file in chunks of at most
    /// server.MaxMessageSize, then the end marker.
    /// </summary>
    private IEnumerator SendFileNow()
    {
        var messageSize = server.MaxMessageSize;
        var currentPos = 0;
        var fileSize = sendingFileStream.Length;

        Debug.Log("Reading/Sending File of Size(MB): " + ( (float)fileSize / 1048576f));
        
        var currentProgressF = 0.0f;
        var fileSizeF = ((float) fileSize);
        var complete = false;

        // The name is sent without directory or extension.
        FileSendingInfo fileSendInfo =
            new FileSendingInfo { fileName = System.IO.Path.GetFileNameWithoutExtension(sendingFileStream.Name), fileSize = fileSize };

        byte[] infoToSend;
        using (var stream = new System.IO.MemoryStream())
        using (var writer = new System.IO.BinaryWriter(stream))
        {
            writer.Write(fileSendInfo.fileName);
            writer.Write(fileSendInfo.fileSize);
            writer.Flush();
            infoToSend = stream.ToArray();
        }

        server.Send(currentClientConnectionId, Encoding.UTF32.GetBytes(FILE_TRANSFER_START_MESSAGE_STRING));
        server.Send(currentClientConnectionId, infoToSend);

        int messagesToSendPerFrame = _messagesToSendPerFrame;
        int messagesSentThisFrame = 0;
        while (!complete)
        {
            var dataToSend = new byte[messageSize];
            // Example: a 100-byte file with a 40-byte message size is read as 40, 40 and 20 bytes;
            // the next read asks for 0 bytes, returns 0 and ends the loop.
            var nextReadLength = (int) Math.Min(fileSize - currentPos, messageSize);
            var readLengthFile = sendingFileStream.Read(dataToSend, 0, nextReadLength);
            if (readLengthFile > 0)
            {
                // The last chunk is trimmed so the receiver writes no padding bytes.
                if (readLengthFile < dataToSend.Length)
                {
                    Array.Resize(ref dataToSend, readLengthFile);
                }
                currentPos += readLengthFile;
                server.Send(currentClientConnectionId, dataToSend);
                currentProgressF = currentPos / fileSizeF;
                SetStatusString("Reading/Sending File: " + (currentProgressF * 100) + " % done...");
                // Yields after every _messagesToSendPerFrame chunks to keep the frame from
                // stalling on large files.
                if (++messagesSentThisFrame >= messagesToSendPerFrame)
                {
                    messagesSentThisFrame = 0;
                    yield return 0;
                }
            }
            else
            {
                complete = true;
            }
        }

        // The stream passed to SendFile is closed here once its bytes are sent.
        sendingFileStream.Close();
        sendingFileStream = null;
        server.Send(currentClientConnectionId, Encoding.UTF32.GetBytes(FILE_TRANSFER_END_MESSAGE_STRING));
        SetStatusString("Reading/Sending File: 100% done!");
        Debug.Log("Reading/Sending File: 100% done!");
        yield return 0;
    }

    public string GetStatusString()
    {
        return currentStatusString;
    }

    public void SendFileList(string[] filesToBeTransmitted)
    {
        StartCoroutine(SendFileListNow(filesToBeTransmitted));
    }

    /// <summary>
    /// Sends three messages a frame apart: list start marker, all names joined by '\n', then the
    /// list end marker.
    /// </summary>
    private IEnumerator SendFileListNow(string[] filesToBeTransmitted)
    {
        server.Send(currentClientConnectionId, Encoding.UTF32.GetBytes(FILE_LIST_START_MESSAGE_STRING));
        yield return 0;
        StringBuilder sb = new StringBuilder();
        for (var i = 0; i < filesToBeTransmitted.Length; i++)
        {
            sb.Append(filesToBeTransmitted[i]);
            sb.Append(FILELIST_SEPARATOR);
        }
        
        server.Send(currentClientConnectionId, Encoding.UTF32.GetBytes(sb.ToString()));
        yield return 0;
        server.Send(currentClientConnectionId, Encoding.UTF32.GetBytes(FILE_LIST_END_MESSAGE_STRING));
        yield return 0;
    }

    public void RequestFile(string nextFile)
    {
        // The inserted '\n' is the separator the server handler splits on to find the name.
        client.Send(Encoding.UTF32.GetBytes(FILE_REQUEST_MESSAGE_STRING + "\n" + nextFile));   
    }

    public void StopClient()
    {
        client.Disconnect();
    }

    private FileSendingInfo currentlyReceivingFileInfo;
    private System.IO.FileStream currentlyReceivingFileStream;
}
