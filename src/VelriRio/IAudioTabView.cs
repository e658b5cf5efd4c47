/*
 * Provides setters that show an audio file's name and length as text.
 */
namespace VelriRio {
    public interface IAudioTabView {
        void SetFilename(string value);
        void SetAudioLength(string value);
    }
}
