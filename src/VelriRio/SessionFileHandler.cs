using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace VelriRio {
    /// <summary>
    /// The open session lives unpacked in a temp folder under persistentDataPath. A .torrador file is
    /// a zip of that folder: session.json, addendumV1.json, the audio file and pictures/.
    /// </summary>
    public static class SessionFileHandler {
        private const string SESSION_JSON = "session.json";
        private const string ADDENDUM_V1_JSON = "addendumV1.json";
        private const string PICTURES_FOLDER = "pictures";

        private static string TempFolder => Path.Combine(Application.persistentDataPath, "temp");
        private static string PicturesFolder => Path.Combine(TempFolder, PICTURES_FOLDER);

        public static void ResetTempFolder() {
            if (Directory.Exists(TempFolder)) {
                Directory.Delete(TempFolder, true);
            }
            Directory.CreateDirectory(TempFolder);
        }

        public static Session_1_1 LoadSessionFile(string filePath) {
            ZipFile.ExtractToDirectory(filePath, TempFolder, true);
            var session = JsonUtility.FromJson<Session>(File.ReadAllText(Path.Combine(TempFolder, SESSION_JSON)));
            // Files saved before the addendum existed have none; Session_1_1 then makes an empty one.
            string addendumPath = Path.Combine(TempFolder, ADDENDUM_V1_JSON);
            SessionAddendumV1 addendum = null;
            if (File.Exists(addendumPath)) {
                addendum = JsonUtility.FromJson<SessionAddendumV1>(File.ReadAllText(addendumPath));
            }
            return new Session_1_1(session, addendum);
        }

        public static void SaveSessionFile(Session_1_1 session, string filePath) {
            Directory.CreateDirectory(TempFolder);
            File.WriteAllText(Path.Combine(TempFolder, SESSION_JSON), JsonUtility.ToJson(session.getSessionCore()));
            File.WriteAllText(Path.Combine(TempFolder, ADDENDUM_V1_JSON), JsonUtility.ToJson(session.getAddendumV1()));
            if (File.Exists(filePath)) {
                File.Delete(filePath);
            }
            ZipFile.CreateFromDirectory(TempFolder, filePath);
        }

        public static void RemoveAudioFile(string fileName) {
            string path = getPathForAudioFile(fileName);
            if (path.Length > 0) {
                File.Delete(path);
            }
        }

        public static void CopyAudioFileAndUpdateSessionModel(string sourcePath) {
            string fileName = Path.GetFileName(sourcePath);
            Directory.CreateDirectory(TempFolder);
            File.Copy(sourcePath, Path.Combine(TempFolder, fileName), true);
            CurrentSessionModel.SetAudioFileLoaded(fileName);
        }

        /// <summary>
        /// Full path of the audio file in the temp folder, or "" when there is no name or no such file.
        /// </summary>
        public static string getPathForAudioFile(string fileName) {
            if (string.IsNullOrEmpty(fileName)) { return ""; }
            // Only the file name counts, so a name from a session file cannot point outside the folder.
            string path = Path.Combine(TempFolder, Path.GetFileName(fileName));
            return File.Exists(path) ? path : "";
        }

        public static string[] GetSublimPictures() {
            if (!Directory.Exists(PicturesFolder)) {
                return new string[0];
            }
            var files = Directory.GetFiles(PicturesFolder);
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        public static void AddSublimPictures(string[] filePaths) {
            if (filePaths == null) { return; }
            Directory.CreateDirectory(PicturesFolder);
            foreach (var filePath in filePaths) {
                File.Copy(filePath, Path.Combine(PicturesFolder, Path.GetFileName(filePath)), true);
            }
        }

        public static void RemoveSubliminalPicture(string fileName) {
            if (string.IsNullOrEmpty(fileName)) { return; }
            string path = Path.Combine(PicturesFolder, Path.GetFileName(fileName));
            if (File.Exists(path)) {
                File.Delete(path);
            }
        }
    }
}
