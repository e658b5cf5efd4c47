/*
 * Serializable session data. Session holds its name, text, audio path, script, icon and looping
 * flag, plus nested settings objects for text and image subliminals and for mind sync, whose
 * defaults come from field initializers. FinalSessionDescription is a smaller record built from a
 * Session that carries only its name, description and icon fields.
 */
using System;

[Serializable]
public class FinalSessionDescription {
    public string Name;
    public string Description;
    public int version;
    public bool ContainsIconPng;
    public byte[] IconData;

    /// <summary>
    /// Copies field by field; IconData is assigned, not cloned, so both objects share one byte
    /// array and changes to it show in both.
    /// </summary>
    public FinalSessionDescription (Session session) {
        Name = session.Name;
        Description = session.Description;

        ContainsIconPng = session.ContainsIconPng;
        IconData = session.IconData;
    }
}

[Serializable]
public class Session {
    public string Name;
    public string Description;
    public string HypnoticEffect;
    public int formatVersion;
    public AudioFile audiofile;
    public TextSubliminals textSubliminals;
    public bool IsLooping;
    public MindSyncSettings mindSyncSettings;
    public SubliminalSettings TextSubliminalsSettings;
    public SubliminalSettings ImageSubliminalsSettings;
    public string textScript;

    public bool ContainsIconPng;
    public byte[] IconData;

    [Serializable]
    public class AudioFile {
        public string Path;
    }

    [Serializable]
    public class TextSubliminals {
        public string Subliminals;
        public float StayMin;
        public float StayMax;
        public float MaxOpacity;
    }

    /// <summary>
    /// Session uses this type twice, once for text and once for image subliminals; only the fade
    /// times are marked as seconds.
    /// </summary>
    [Serializable]
    public class SubliminalSettings {
        public float StayMin = 0.1f;
        public float StayMax = 0.1f;
        public float ScaleMin = 0.75f;
        public float ScaleMax = 1.25f;
        public float FadeInTime = 0.01f; // in Seconds
        public float FadeOutTime = 0.01f; // in Seconds
        public float MaxOpacity = 0.75f;
        public float Interval = 1;
    }

    [Serializable]
    public class MindSyncSettings {
        // if Binaural is off the backingtrack itself is used as carrier signal
        public bool UseBinauralBeats;
        public float WakeFrequency = 24;
        public float TranceFrequency = 4;
        public float OscillationTime = 10;
        public bool UseSlowStrobe;
        public bool UseIsochronicTones;
        public float BinauralBaseFrequency = 200;
        // either the binaural base frequency or the backingtrack is basefrequency for slowstrobe or isochronate

        public bool ShouldOscillateInTrance;
        public float OscillationFrequencyRange;
        public int BringDownTime = 60;
        public int WakeUpTime = 60;
        public float CustomLength = 600;
    }
}
