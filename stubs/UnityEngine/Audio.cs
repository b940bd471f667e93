// Stand-in for Unity's audio and its web request loader: a request reads a local OGG file into a
// clip named after it, whose length comes from the file's own Vorbis header and last page; a
// source plays for the clip's length unless it loops. Nothing is heard.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, WAV, OGGVORBIS, MPEG }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        /// <summary>An empty clip of the given length in samples (Unity's AudioClip.Create).</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
    }

    public class AudioSource : Behaviour
    {
        private float _started;
        private bool _playing;

        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float panStereo;
        public float spatialBlend;
        public bool loop;

        public bool isPlaying => _playing && clip != null && (loop || Time.time - _started < clip.length / Math.Abs(pitch));

        public void Play() { _started = Time.time; _playing = true; }
        public void Stop() => _playing = false;
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        internal string uri;
        internal AudioClip clip;

        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        /// <summary>Reads the file at once: a file:// path or a plain path.</summary>
        public object SendWebRequest()
        {
            var path = uri.StartsWith("file://") ? uri.Substring("file://".Length) : uri;
            try
            {
                clip = new AudioClip { length = OggLength(File.ReadAllBytes(path)) };
                result = Result.Success;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                result = Result.ConnectionError;
            }
            isDone = true;
            return null;
        }

        /// <summary>Releases the download; a clip already taken with GetContent stays.</summary>
        public void Dispose() => clip = null;

        /// <summary>Seconds of an Ogg Vorbis file: the last page's granule position over the rate.</summary>
        private static float OggLength(byte[] data)
        {
            if (data.Length < 44 || data[0] != 'O' || data[1] != 'g' || data[2] != 'g' || data[3] != 'S')
                throw new InvalidDataException("not an Ogg file");
            int headerEnd = 27 + data[26];
            int rate = BitConverter.ToInt32(data, headerEnd + 12);
            for (int i = data.Length - 27; i >= 0; i--)
                if (data[i] == 'O' && data[i + 1] == 'g' && data[i + 2] == 'g' && data[i + 3] == 'S')
                    return rate > 0 ? BitConverter.ToInt64(data, i + 6) / (float)rate : 0f;
            return 0f;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest { uri = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest request) => request.clip;
    }
}
