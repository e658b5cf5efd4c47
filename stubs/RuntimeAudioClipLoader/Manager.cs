// Stand-in for the RuntimeAudioClipLoader plug-in: loads an audio file at run time as an AudioClip
// whose length comes from the file (.wav by NAudio, .mp3 by NLayer, .ogg by NVorbis), with a cache.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RuntimeAudioClipLoader
{
    public static class Manager
    {
        private static readonly Dictionary<string, AudioClip> cache = new Dictionary<string, AudioClip>();

        // The clip stand-in carries no samples, so doStream and preloadAudioData change nothing
        // here: the length is always read from the file at once. Returns null (and logs) when the
        // file can't be read or is of another type.
        public static AudioClip Load(string filePath, bool doStream = false, bool preloadAudioData = true, bool forceCache = false)
        {
            string key;
            try { key = Path.GetFullPath(filePath); }
            catch (Exception e) { Debug.LogError("RuntimeAudioClipLoader: bad path " + filePath + ": " + e.Message); return null; }
            lock (cache)
            {
                if (forceCache && cache.TryGetValue(key, out var cached)) return cached;
            }

            double seconds;
            try { seconds = ReadLength(key); }
            catch (Exception e) { Debug.LogError("RuntimeAudioClipLoader: could not read " + filePath + ": " + e.Message); return null; }
            if (!(seconds > 0))
            {
                Debug.LogError("RuntimeAudioClipLoader: no audio found in " + filePath);
                return null;
            }

            var clip = new AudioClip(Path.GetFileNameWithoutExtension(key), (float)seconds);
            if (forceCache) lock (cache) cache[key] = clip;
            return clip;
        }

        public static void ClearCache()
        {
            lock (cache) cache.Clear();
        }

        private static double ReadLength(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".wav":
                    using (var wav = new NAudio.Wave.WaveFileReader(path)) return wav.TotalTime.TotalSeconds;
                case ".mp3":
                    using (var mp3 = new NLayer.MpegFile(path))
                    {
                        // Length is in bytes of decoded 32-bit float samples, all channels.
                        long samplesPerChannel = mp3.Length / (sizeof(float) * mp3.Channels);
                        return (double)samplesPerChannel / mp3.SampleRate;
                    }
                case ".ogg":
                    using (var ogg = new NVorbis.VorbisReader(path)) return ogg.TotalTime.TotalSeconds;
                default:
                    throw new NotSupportedException("unsupported file type '" + Path.GetExtension(path) + "'");
            }
        }
    }
}
