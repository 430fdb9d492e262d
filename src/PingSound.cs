using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace PingHeim;

/// <summary>
/// Loads a WAV file off disk and gives Play() a clip to play.
/// UnityWebRequestMultimedia is what reads the file.
/// </summary>
internal static class PingSound
{
    static AudioClip _clip;
    static AudioSource _source;

    public static IEnumerator Load(string path)
    {
        // With no file, _clip stays null and Play does nothing.
        if (!File.Exists(path))
            { PingHeimPlugin.Log.LogWarning("The ping sound isn't there: " + path); yield break; }

        // AbsoluteUri encodes the characters a file name can have that a URL can't.
        string uri = new System.Uri(path).AbsoluteUri;
        using var request = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV);
        // Run as a coroutine; this waits until the read has finished.
        yield return request.SendWebRequest();
        if (request.result != UnityWebRequest.Result.Success)
            { PingHeimPlugin.Log.LogWarning("Couldn't load the ping sound: " + request.error); yield break; }

        _clip = DownloadHandlerAudioClip.GetContent(request);
        _clip.name = "PingHeimPing";
    }

    public static void Play()
    {
        // Silent until a load has succeeded.
        if (_clip == null) return;

        if (_source == null)
        {
            // A plain 2D source on its own object: the ping is meant to be heard
            // the same wherever the player is facing.
            var go = new GameObject("PingHeimAudio");
            Object.DontDestroyOnLoad(go);
            _source = go.AddComponent<AudioSource>();
            _source.spatialBlend = 0f;
            _source.playOnAwake = false;
            // Lets the ping play even while the AudioListener is paused.
            _source.ignoreListenerPause = true;
        }

        // Route it through the same mixer group Valheim's GUI sounds use, so the
        // game's own volume setting applies.
        if (AudioMan.instance != null) _source.outputAudioMixerGroup = AudioMan.instance.m_guiMixer;

        // The configured volume is held to the 0 to 1 range.
        _source.PlayOneShot(_clip, Mathf.Clamp01(PingHeimPlugin.Volume.Value));
    }
}
