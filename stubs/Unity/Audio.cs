// Stand-in for the Unity engine's audio and its web request for audio clips: the request reads the
// file behind a file:// URI (an error when it is missing or not RIFF/WAVE), and AudioSource.PlayOneShot
// prints the clip and the volume.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public enum AudioType { WAV }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float spatialBlend;
        public bool playOnAwake, ignoreListenerPause;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Console.WriteLine($"[Sound] {clip.name} at volume {volumeScale:0.##}");
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public Result result { get; private set; }
        public string error { get; private set; }
        internal string uri;
        internal AudioClip clip;

        /// <summary>
        /// The request finishes before this returns, so a coroutine that yields it finds the result
        /// already set. In Unity it starts in progress and completes frames later.
        /// </summary>
        public AsyncOperation SendWebRequest()
        {
            string path = new Uri(uri).LocalPath;
            byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
            if (data == null)
                (result, error) = (Result.ConnectionError, "Cannot open " + path);
            else if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE")
                (result, error) = (Result.DataProcessingError, "Not a WAV file: " + path);
            else
                (result, clip) = (Result.Success, new AudioClip { name = Path.GetFileName(path) });
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new() { uri = uri };
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
