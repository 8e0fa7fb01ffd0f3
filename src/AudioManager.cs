using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound channels kept across scenes (effects, UI, environment, dialog) and the way every
/// script plays a clip on a source.
/// </summary>
public class AudioManager : Singleton<AudioManager>
{
    public AudioSource audioSource_FX;
    public AudioSource audioSource_UI;
    public AudioSource audioSource_Env;
    public AudioSource audioSource_Dialog;

    /// <summary>
    /// Mixer snapshots by name: the volume of each channel (FX, UI, Env, Dialog) in it.
    /// </summary>
    private static readonly Dictionary<string, float[]> snapshots = new Dictionary<string, float[]>
    {
        { "Normal", new[] { 1f, 1f, 1f, 1f } },
        { "Muffle", new[] { 0.3f, 1f, 0.3f, 1f } },
    };

    public string currentSnapshot = "Normal";

    protected AudioManager() { }

    /// <summary>
    /// A looped clip replaces what the source plays; a single one plays over it, after the delay.
    /// </summary>
    public static void PlayAudio(AudioSource source, AudioClip clip, bool loop = false, float delay = 0f)
    {
        if (source == null || clip == null)
        {
            return;
        }
        if (loop || delay > 0f)
        {
            source.clip = clip;
            source.loop = loop;
            source.PlayDelayed(delay);
        }
        else
        {
            source.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Plays one of the clips, picked at random.
    /// </summary>
    public static void PlayAudio(AudioSource source, AudioClip[] clips, bool loop = false, float delay = 0f)
    {
        PlayAudio(source, CustomMethods.GetRandomItemFromArray(clips), loop, delay);
    }

    public static void Stop(AudioSource source)
    {
        if (source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Moves the channels to the volumes of the named snapshot (weights[0] of the way).
    /// </summary>
    public void TransiteToSnapShots(string snapshotName, float[] weights, float transitionTime)
    {
        float[] volumes;
        if (!snapshots.TryGetValue(snapshotName, out volumes))
        {
            Debug.LogError("No audio snapshot named " + snapshotName);
            return;
        }
        float weight = weights != null && weights.Length > 0 ? weights[0] : 1f;
        AudioSource[] sources = { audioSource_FX, audioSource_UI, audioSource_Env, audioSource_Dialog };
        for (int i = 0; i < sources.Length; i++)
        {
            if (sources[i] != null)
            {
                sources[i].volume = Mathf.Lerp(sources[i].volume, volumes[i], weight);
            }
        }
        currentSnapshot = snapshotName;
    }
}
