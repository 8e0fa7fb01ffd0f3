using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI sounds of the scene by key; a key may hold several clips to choose from.
/// </summary>
public class AudioDictionary : SingleInstance<AudioDictionary>
{
    public enum audioKey
    {
        ui_windowOpen,
        ui_dialog,
        ui_dialogFast,
        generic_positive
    }

    [Serializable]
    public class AudioEntry
    {
        public audioKey key;
        public AudioClip[] clips;
    }

    public List<AudioEntry> entries = new List<AudioEntry>();

    /// <summary>
    /// One of the key's clips at random, or null.
    /// </summary>
    public AudioClip getAudioClip(audioKey key)
    {
        return CustomMethods.GetRandomItemFromArray(getAudioArray(key));
    }

    /// <summary>
    /// The key's clips, or null when it has none.
    /// </summary>
    public AudioClip[] getAudioArray(audioKey key)
    {
        AudioEntry entry = entries.Find(e => e.key == key);
        return entry == null || entry.clips == null || entry.clips.Length == 0 ? null : entry.clips;
    }
}
