/*
 * Lets the user pick an audio file and shows its name and length. Start creates an
 * AudioTabViewModel and passes this view to its Init. The button handlers forward the chosen path,
 * or a clear request, to that model. SetFilename and SetAudioLength are the IAudioTabView methods,
 * and they write the two text fields.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace VelriRio {
    public class AudioTabViewFlat : MonoBehaviour, IAudioTabView {
        /// <summary>
        /// PlayerPrefs key for the folder of the last chosen audio file.
        /// </summary>
        public const string prefAudioPath = "lastAudioPath";

        [SerializeField] private Text textFilename = default;
        [SerializeField] private Text textLength = default;

        private AudioTabViewModel audioTabViewModel;

        void Start() {
            audioTabViewModel = new AudioTabViewModel();
            audioTabViewModel.Init(this);
        }

        /// <summary>
        /// Stays harmless if Start never ran: removing null or an unknown object from EventBus's
        /// list changes nothing.
        /// </summary>
        void OnDestroy() {
            EventBus.Instance.Unregister(audioTabViewModel);
        }

        public void OnButtonSelectAudio() {
            // Opens in the folder last used for audio, or on the desktop the first time.
            string path = PlayerPrefs.GetString(prefAudioPath, System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
            // The callback receives (canceled, filePath), and only ogg, mp3 and wav files are
            // offered.
            NativeFileDialog.OpenFilePanel("Select Audio", path, new[] { "ogg", "mp3", "wav" }, (canceled, filePath) =>
            {
                // On cancel, no folder is saved and the model is not called.
                if (canceled) {
                    Debug.Log("[Open File] Canceled");
                    return;
                }
                // Saves the folder rather than the file, so the next dialog opens beside it.
                PlayerPrefs.SetString(prefAudioPath, Path.GetDirectoryName(filePath));
                audioTabViewModel.LoadAudiofileAtPath(filePath);
            });
        }

        public void OnButtonClearAudio() {
            audioTabViewModel.clearAudioFile();
        }

        public void SetFilename(string value) {
            textFilename.text = value;
        }

        public void SetAudioLength(string value) {
            textLength.text = value;
        }
    }
}
