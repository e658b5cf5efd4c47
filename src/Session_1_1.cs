/// <summary>
/// wrapper around session, so we can add information to the session without breaking 
/// old session files if we need to add a variable we didnt think of when we first made the system
/// </summary>
public class Session_1_1 {
    /// <summary>
    /// Every wrapped property reads and writes straight through to these two objects, so changes
    /// show up in what getSessionCore and getAddendumV1 return.
    /// </summary>
    private Session _sessionCore;
    private SessionAddendumV1 _sessionAddendumV1;

    #region wrapper

    public string Name { get { return _sessionCore.Name; } set { _sessionCore.Name = value; } }
    
    public string Description { get { return _sessionCore.Description; } set { _sessionCore.Description = value; } }
    
    public string HypnoticEffect { get { return _sessionCore.HypnoticEffect; } set { _sessionCore.HypnoticEffect = value; } }
    
    public int formatVersion { get { return _sessionCore.formatVersion; } set { _sessionCore.formatVersion = value; } }
    
    public Session.AudioFile audiofile { get { return _sessionCore.audiofile; } set { _sessionCore.audiofile = value; } }
    
    public Session.TextSubliminals textSubliminals { get { return _sessionCore.textSubliminals; } set { _sessionCore.textSubliminals = value; } }
    
    public bool IsLooping { get { return _sessionCore.IsLooping; } set { _sessionCore.IsLooping = value; } }
    
    public Session.MindSyncSettings mindSyncSettings { get { return _sessionCore.mindSyncSettings; } set { _sessionCore.mindSyncSettings = value; } }
    
    public Session.SubliminalSettings TextSubliminalsSettings { get { return _sessionCore.TextSubliminalsSettings; } set { _sessionCore.TextSubliminalsSettings = value; } }
    
    public Session.SubliminalSettings ImageSubliminalsSettings { get { return _sessionCore.ImageSubliminalsSettings; } set { _sessionCore.ImageSubliminalsSettings = value; } }
    
    public string textScript { get { return _sessionCore.textScript; } set { _sessionCore.textScript = value; } }
    
    public bool ContainsIconPng { get { return _sessionCore.ContainsIconPng; } set { _sessionCore.ContainsIconPng = value; } }
    
    public byte[] IconData { get { return _sessionCore.IconData; } set { _sessionCore.IconData = value; } }


    /// <summary>
    /// Lengths come from the addendum, so they stay 0 for sessions that never had one.
    /// </summary>
    public float textscriptLength {get { return _sessionAddendumV1.textscriptLength; } set { _sessionAddendumV1.textscriptLength = value; } }
    
    public float Audiolength { get { return _sessionAddendumV1.Audiolength; } set { _sessionAddendumV1.Audiolength = value; } }

    #endregion

    /// <summary>
    /// Starts with an empty core and an empty addendum, so no property access hits null.
    /// </summary>
    public Session_1_1 () {
        _sessionCore = new Session();
        _sessionAddendumV1 = new SessionAddendumV1();
    }

    /// <summary>
    /// The session is not checked; a null one makes every core property throw.
    /// </summary>
    public Session_1_1 (Session session, SessionAddendumV1 sessionAddendumV1) {
        _sessionCore = session;
        _sessionAddendumV1 = sessionAddendumV1;

        // can happen before migration
        if (_sessionAddendumV1 == null) {
            _sessionAddendumV1 = new SessionAddendumV1();
        }
    }

    public Session getSessionCore () {
        return _sessionCore;
    }

    public SessionAddendumV1 getAddendumV1 () {
        return _sessionAddendumV1;
    }
}
