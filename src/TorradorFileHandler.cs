using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

/// <summary>
/// Player-side session files: the .torrador received over Wifi and the sessions unpacked from it
/// under persistentDataPath/sessions/&lt;session name&gt;/.
/// </summary>
public static class TorradorFileHandler {
    const string TRANSMITTABLE_SESSION_FILE = "/TransmittableSession.torrador";
    const string SESSIONS_FOLDER = "/sessions/";
    const string SESSION_JSON = "session.json";

    public static FileStream createTransmittableSessionFileStream () {
        return new FileStream(Application.persistentDataPath + TRANSMITTABLE_SESSION_FILE, FileMode.Create, FileAccess.Write);
    }

    /// <summary>
    /// A .torrador is a zip holding session.json; an existing session folder of the same name is
    /// replaced. False when the file is no zip, has no session.json or the session has no usable name.
    /// </summary>
    public static bool UnzipTemporaryFile (string path) {
        try {
            using (ZipArchive archive = ZipFile.OpenRead(path)) {
                ZipArchiveEntry sessionEntry = archive.GetEntry(SESSION_JSON);
                if (sessionEntry == null) {
                    Debug.LogWarning(path + " holds no " + SESSION_JSON);
                    return false;
                }

                Session session;
                using (StreamReader reader = new StreamReader(sessionEntry.Open())) {
                    session = JsonUtility.FromJson<Session>(reader.ReadToEnd());
                }
                // The name becomes a folder name, so it must not reach outside the sessions folder.
                if (session == null || string.IsNullOrEmpty(session.Name) || session.Name == "." || session.Name == ".." ||
                    session.Name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
                    Debug.LogWarning(path + " holds no session with a usable name");
                    return false;
                }

                string sessionFolder = Application.persistentDataPath + SESSIONS_FOLDER + session.Name;
                if (Directory.Exists(sessionFolder)) {
                    Directory.Delete(sessionFolder, true);
                }
                archive.ExtractToDirectory(sessionFolder);
            }
            return true;
        } catch (Exception e) {
            Debug.LogWarning("could not read session file " + path + ": " + e.Message);
            return false;
        }
    }
}
