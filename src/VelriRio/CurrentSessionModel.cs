/*
 * Holds the one open session in static fields, together with its file path, icon sprite,
 * subliminal picture sprites and unsaved flag. Detail setters write into the session and call
 * OnSessionUpdated. It posts SessionUpdatedEvent and sets HasUnsavedChanges, which posts
 * SessionUpdatedSaveStatusEvent. Reinitialize and LoadSessionFile replace the session and post
 * SessionLoadedEvent. SaveSessionFile and SaveSessionFileAs copy the icon into the session as PNG,
 * write it through SessionFileHandler and clear the flag. Audio is loaded in queued Dispatcher
 * steps: LoadAudioAtPath resets the audio entry, and a later step checks the file type and
 * measures its length before the copy is queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static Session;
using RuntimeAudioClipLoader;
using UnityToolbag;

namespace VelriRio {
    // This is a singleton model for the currently loaded session. If you need information about the current session, use this model.
    public class CurrentSessionModel {

        /// <summary>
        /// Null until Reinitialize or LoadSessionFile runs; most getters and several setters
        /// dereference it without a check.
        /// </summary>
        private static Session_1_1 _currentSession;
        /// <summary>
        /// Changed through HasUnsavedChanges, so each change also posts
        /// SessionUpdatedSaveStatusEvent.
        /// </summary>
        private static bool _hasUnsavedChanges;
        /// <summary>
        /// Null for a new session; set by LoadSessionFile and SaveSessionFileAs, and used by
        /// SaveSessionFile.
        /// </summary>
        private static string _currentSessionPath;
        private static Sprite _sessionIcon;
        private static List<Sprite> _sessionSubliminalPictures;
        /// <summary>
        /// One texture shared by all icon loads; each load replaces its pixels, including those
        /// behind an earlier icon sprite.
        /// </summary>
        private static Texture2D _texture;

        #region getters/ setters

        #region Session-Details

        /// <summary>
        /// IsLooping, Description, Title and TextScript have no null check in either accessor; each
        /// set marks the session unsaved.
        /// </summary>
        public static bool IsLooping {
            get { return _currentSession.IsLooping; }
            set { _currentSession.IsLooping = value; OnSessionUpdated(); }
        }
        public static string Description {
            get { return _currentSession.Description; }
            set { _currentSession.Description = value; OnSessionUpdated(); }
        }
        public static string Title {
            get { return _currentSession.Name; }
            set { _currentSession.Name = value; OnSessionUpdated(); }
        }
        public static string HypnoticEffect {
            // Only this getter tolerates a missing session and returns null; the setter does not.
            get {
                if (_currentSession == null)
                {
                    return null;
                }

                return _currentSession.HypnoticEffect;
            }
            set { _currentSession.HypnoticEffect = value; OnSessionUpdated(); }
        }
        public static string TextScript  {
            get { return _currentSession.textScript;  }
            set { _currentSession.textScript = value; OnSessionUpdated(); }
        }
        public static MindSyncSettings MindSyncSettings {
            get { return _currentSession.mindSyncSettings; }
            set {
                // When no session exists, the assignment is dropped and no event is posted; the
                // getter still dereferences the session.
                if (_currentSession == null) {
                    return;
                }
                _currentSession.mindSyncSettings = value;
                OnSessionUpdated();
            }
        }

        public static TextSubliminals TextSubliminals {
            get { return _currentSession.textSubliminals;  }
            set { 
                if(_currentSession == null) {
                    return;
                }
                _currentSession.textSubliminals = value;
                OnSessionUpdated(); 
            }
        }
        public static SubliminalSettings TextSubliminalSettings {
            get { return _currentSession.TextSubliminalsSettings;  }
            set { 
                if(_currentSession == null) {
                    return;
                }
                _currentSession.TextSubliminalsSettings = value;
                OnSessionUpdated(); 
            }
        }
        public static SubliminalSettings ImageSubliminalsSettings {
            get { return _currentSession.ImageSubliminalsSettings; }
            set
            {
                if (_currentSession == null)
                {
                    return;
                }
                _currentSession.ImageSubliminalsSettings = value;
                OnSessionUpdated();
            }
        }

        #endregion

        #region App-Details

        /// <summary>
        /// Posts SessionLoadedEvent rather than an update, so views reload every field for the
        /// empty session. The new session has no file path and no icon yet.
        /// </summary>
        public static void Reinitialize() {
            // Runs before ReloadAllPicturesForSession, which rebuilds the picture list from
            // SessionFileHandler.GetSublimPictures().
            SessionFileHandler.ResetTempFolder();
            _currentSession = new Session_1_1();
            _currentSession.Name = "NewSession1";
            _currentSessionPath = null;
            _sessionIcon = null;
            ReloadAllPicturesForSession();
            EventBus.Instance.PostEvent(new SessionLoadedEvent());
        }
        public static bool HasUnsavedChanges {
            get { return _hasUnsavedChanges; }
            // Posts on every assignment, even when the value does not change.
            set { _hasUnsavedChanges = value; EventBus.Instance.PostEvent(new SessionUpdatedSaveStatusEvent()); }
        }

        /// <summary>
        /// Returns the audio entry's Path, or "" when there is no session or no audio entry.
        /// </summary>
        public static string AudioFileName {
            get {
                if(_currentSession != null && _currentSession.audiofile != null) {
                    return _currentSession.audiofile.Path;
                }
                return "";

            }
        }

        /// <summary>
        /// A stored length above 0 is returned as is; otherwise the file is loaded to measure it,
        /// and if that fails the length stays 0, so the next read tries again.
        /// </summary>
        public static float AudioFileLength {
            get {
                if(_currentSession != null && _currentSession.audiofile != null) {
                    if(_currentSession.Audiolength > 0) {
                        return _currentSession.Audiolength;
                    }
                    ReloadAudioLengthFromAudioFile();
                    return _currentSession.Audiolength;
                }
                return 0;
            }
        }

        public static Sprite SessionIcon {
            get { return _sessionIcon; }
            // Any new icon, including null, marks the session unsaved.
            set {
                _sessionIcon = value;
                OnSessionUpdated();
            }
        }

        #endregion
        #endregion

        public static bool hasSession() {
            return _currentSession != null;
        }

        /// <summary>
        /// The path is kept for later plain saves; the icon is decoded only when the file says it
        /// contains one.
        /// </summary>
        public static void LoadSessionFile(string filePath) {
            SessionFileHandler.ResetTempFolder();
            _currentSession = SessionFileHandler.LoadSessionFile(filePath);
            _currentSessionPath = filePath;
            if(_currentSession.ContainsIconPng) {
                LoadIconFromSession();
            } else {
                _sessionIcon = null;
            }

            ReloadAllPicturesForSession();
            EventBus.Instance.PostEvent(new SessionLoadedEvent());
        }

        private static void LoadIconFromSession() {
            if (_texture == null) {
                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image.
                _texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            }          
            _texture.LoadImage(_currentSession.IconData);
            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            _sessionIcon = Sprite.Create(_texture, new Rect(0.0f, 0.0f, _texture.width, _texture.height), new Vector2(0f, 0f));
        }

        private static void OnSessionUpdated()
        {
            // Each model change produces two events: this one, then SessionUpdatedSaveStatusEvent
            // from the HasUnsavedChanges setter.
            EventBus.Instance.PostEvent(new SessionUpdatedEvent());
            HasUnsavedChanges = true;
        }

        public static void SaveSessionFile()
        {
            // The icon must be copied into the session before writing, or the file would keep the
            // old icon data.
            WriteIconDataToSession();
            SessionFileHandler.SaveSessionFile(_currentSession, _currentSessionPath);
            HasUnsavedChanges = false;
        }
        public static void SaveSessionFileAs(string filePath)
        {
            WriteIconDataToSession();
            SessionFileHandler.SaveSessionFile(_currentSession, filePath);
            // Later plain saves go to this new path.
            _currentSessionPath = filePath;
            HasUnsavedChanges = false;
        }

        private static void WriteIconDataToSession()
        {
            // Without an icon, both the flag and the data are cleared so no old icon is saved.
            if (SessionIcon == null) {
                _currentSession.ContainsIconPng = false;
                _currentSession.IconData = null;            
            }
            else
            {
                _currentSession.ContainsIconPng = true;
                _currentSession.IconData = SessionIcon.texture.EncodeToPNG();
            }
        }

        /// <summary>
        /// Needs a current session; the previous audio file is removed first, and the new AudioFile
        /// has no path until the queued steps run.
        /// </summary>
        public static void LoadAudioAtPath(string filePath) {
            if(_currentSession != null && _currentSession.audiofile != null) {
                SessionFileHandler.RemoveAudioFile(_currentSession.audiofile.Path);
            }

            _currentSession.audiofile = new AudioFile();
            Dispatcher.InvokeAsync(() => { LoadAudioForVerificationAndInfo(filePath); });
        }

        private static void LoadAudioForVerificationAndInfo(string filePath) {
            // Find out which type the file is by the ending 
            string fileExtension = Path.GetExtension(filePath);
            if (fileExtension != null) {
                // The extension is matched case-insensitively; other extensions are only logged,
                // which leaves the empty AudioFile in place.
                switch (fileExtension.ToLowerInvariant()) {
                    case ".ogg":
                        LoadAudioClipViaRuntimeAudioClipLoaderAndProceed(filePath); break;
                    case ".mp3":
                        LoadAudioClipViaRuntimeAudioClipLoaderAndProceed(filePath); break;
                    case ".wav":
                        LoadAudioClipViaRuntimeAudioClipLoaderAndProceed(filePath); break;
                    default:
                        // handle unsupported file format
                        UnityEngine.Debug.Log("unsupported file type: " + fileExtension);
                        break;
                }
            }
        }

        private static void LoadAudioClipViaRuntimeAudioClipLoaderAndProceed(string audioFilePath) {
            AudioClip audioClip = Manager.Load(audioFilePath, true, forceCache: true, preloadAudioData: true);
            // On failure the method stops here, so the copy step is never queued.
            if(audioClip == null) {
                Debug.LogError("could not load " + audioFilePath);
                return;
            }
            var length = audioClip.length;
            _currentSession.Audiolength = length;
            // The cache is cleared once the length is read.
            Manager.ClearCache();
            Debug.Log("loaded file " + audioFilePath + " successfully, length is: " + length);

            // The copy runs as a separate queued step after the length is stored.
            Dispatcher.InvokeAsync(() => { SessionFileHandler.CopyAudioFileAndUpdateSessionModel(audioFilePath); });
        }

        /// <summary>
        /// Expects the AudioFile created by LoadAudioAtPath to exist.
        /// </summary>
        public static void SetAudioFileLoaded(string fileName) {
            _currentSession.audiofile.Path = fileName;
            OnSessionUpdated();
        }

        /// <summary>
        /// Expects an audio entry; afterwards AudioFileName returns "" and AudioFileLength returns
        /// 0.
        /// </summary>
        public static void ClearAudio() {
            SessionFileHandler.RemoveAudioFile(_currentSession.audiofile.Path);
            _currentSession.audiofile = null;
            _currentSession.Audiolength = 0;
            OnSessionUpdated();
        }

        private static void ReloadAudioLengthFromAudioFile() {
            if(_currentSession == null || _currentSession.audiofile == null) {
                return;
            }
            // Reset first, so every early return leaves the length at 0.
            _currentSession.Audiolength = 0;
            string path = SessionFileHandler.getPathForAudioFile(_currentSession.audiofile.Path);
            // An empty path from SessionFileHandler means no file can be measured.
            if(path.Length <= 0) { return;}
            AudioClip audioClip = Manager.Load(path, false, forceCache: true, preloadAudioData: true);
            if(audioClip == null) {
                Debug.LogError("could not load " + path);
                return;
            }
            var length = audioClip.length;
            _currentSession.Audiolength = length;
            // The clip's sample data is freed after measuring; the result is only logged.
            var unloadWasSuccessful = audioClip.UnloadAudioData();
            if(unloadWasSuccessful) {
                Debug.Log("Unload successful!");
            } else {
                Debug.Log("Unload failed!");
            }


        }

        #region icon

        public static void LoadIconFile(string filePath) {
            byte[] fileData = File.ReadAllBytes(filePath);
            if (_texture == null) {
                _texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            }
            _texture.LoadImage(fileData);
            // Assigning through SessionIcon marks the session unsaved.
            SessionIcon = Sprite.Create(_texture, new Rect(0.0f, 0.0f, _texture.width, _texture.height), new Vector2(0f, 0f));
        }
        #endregion

        #region subs

        public static void ReloadAllPicturesForSession() {
            // Each call builds a new list from the files; the sprites and textures of the previous
            // list are destroyed first, so reloads do not pile them up. Each picture gets its own
            // texture, unlike the icon.
            if (_sessionSubliminalPictures != null) {
                foreach (var picture in _sessionSubliminalPictures) {
                    UnityEngine.Object.Destroy(picture.texture);
                    UnityEngine.Object.Destroy(picture);
                }
            }
            _sessionSubliminalPictures = new List<Sprite>();
            var files = SessionFileHandler.GetSublimPictures();
            // When this throws, the field already holds the new empty list and the old sprites are
            // destroyed.
            if (files == null) { throw new ArgumentNullException("SessionFileHandler.GetSublimPictures()"); }
            foreach (var picFilePath in files) {
                var iconData = File.ReadAllBytes(picFilePath);
                // The sprite's name is the bare file name, without its folder.
                var subliminalPicture = LoadSprite(iconData, Path.GetFileName(picFilePath));
                _sessionSubliminalPictures.Add(subliminalPicture);
            }
        }
        
        private static Sprite LoadSprite(byte[] iconData, string fileName) {            
            // Each picture gets its own texture; LoadImage replaces the 2x2 placeholder size.
            Texture2D texture = new Texture2D(2, 2); 
            texture.LoadImage(iconData);
            Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
            sprite.name = fileName;
            return sprite;
        }

        /// <summary>
        /// Returns the live list; after a reload, a list held by a caller is stale and its sprites
        /// are destroyed.
        /// </summary>
        public static List<Sprite> GetSublimPictures() {
            return _sessionSubliminalPictures;
        }


        public static void AddSublimPictures(string[] filePaths)
        {
            // Every add or remove rebuilds the whole list from the files.
            SessionFileHandler.AddSublimPictures(filePaths);
            ReloadAllPicturesForSession();
        }
        public static void RemoveSubliminalPicture(string selectedItemName)
        {
            SessionFileHandler.RemoveSubliminalPicture(selectedItemName);
            ReloadAllPicturesForSession();
        }
        #endregion

        /// <summary>
        /// The events carry no data; handlers read the static model again.
        /// </summary>
        public class SessionLoadedEvent { }
        public class SessionUpdatedEvent { }
        public class SessionUpdatedSaveStatusEvent { }
    }
}
