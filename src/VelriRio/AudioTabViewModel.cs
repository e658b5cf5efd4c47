/*
 * Mirrors the current session's audio file name and length into an IAudioTabView. Init stores the
 * view, registers with the EventBus and copies both values once. Both the session-updated and the
 * session-loaded handlers copy them again. Loading and clearing only call CurrentSessionModel, so
 * the tab changes only when one of those events is posted.
 */
using JetBrains.Annotations;
using NAudio.Wave;
using RuntimeAudioClipLoader;
using System.Diagnostics;
using UnityEngine;
using static Session;
using UnityEngine.Networking;
using UnityToolbag;
using Debug = UnityEngine.Debug;

namespace VelriRio {
    public class AudioTabViewModel {
        public const string NO_AUDIOFILE_STRING = "- None -";
        private IAudioTabView audioTabView;
        /// <summary>
        /// Setting pushes to the view; a null or empty name is shown as NO_AUDIOFILE_STRING.
        /// </summary>
        public string Filename {
            get => _filename;
            set {
                _filename = value;
                if (audioTabView != null) {
                    audioTabView.SetFilename(string.IsNullOrEmpty(value) ? NO_AUDIOFILE_STRING : value);
                }
            }
        }
        public float AudioLength {
            get => _audioLength;
            set {
                _audioLength = value;
                if (audioTabView != null) {
                    // Reading CurrentSessionModel.AudioFileLength can load the audio file to
                    // measure it when the stored length is 0.
                    audioTabView.SetAudioLength(FormatAudioLength(_audioLength));
                }
            }
        }

        private string FormatAudioLength(float audioLength)
        {
            // Values of -1 or lower show " - "; the model returns 0 for no audio, which is
            // formatted normally.
            if (audioLength <= -1) { return " - "; }

            return SessionUtils.getLengthFormatted(audioLength);
        }

        private string _filename;
        private float _audioLength;

        public void Init(IAudioTabView audioTabView) {
            // The view is set before ReloadFromSession, so the first values reach it.
            this.audioTabView = audioTabView;

            EventBus.Instance.Register(this);
            ReloadFromSession();
        }

        public void OnEvent (CurrentSessionModel.SessionUpdatedEvent unused) {
            ReloadFromSession();
        }
        private void ReloadFromSession() {
            Filename = CurrentSessionModel.AudioFileName;
            AudioLength = CurrentSessionModel.AudioFileLength;
        }

        public void OnEvent(CurrentSessionModel.SessionLoadedEvent unused)
        {
            ReloadFromSession();
        }

        public void LoadAudiofileAtPath(string filePath) {
            CurrentSessionModel.LoadAudioAtPath(filePath);
        }

        public void clearAudioFile() {
            CurrentSessionModel.ClearAudio();
        }
    }
}
