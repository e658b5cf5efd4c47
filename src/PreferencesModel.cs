using UnityEngine;

namespace _Project.SessionMaker {
    public static class PreferencesModel {
        public const string prefSessionPath = "lastSessionPath";

        /// <summary>
        /// The folder of the last loaded or saved session, or the desktop the first time.
        /// </summary>
        public static string SessionPath {
            get => PlayerPrefs.GetString(prefSessionPath, System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
            set => PlayerPrefs.SetString(prefSessionPath, value);
        }
    }
}
