/*
 * Plays its assigned clips on the sibling AudioSource through AudioManager each time the object is
 * enabled, optionally after a delay.
 */
using UnityEngine;

public class SimpleAudioSourceLogic : MonoBehaviour {

    private AudioSource m_Audio;
    public float delay = 0;
    public AudioClip[] clips;

    void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
    }

    void OnEnable()
    {
        PlayAudioClips();
    }

    public void PlayAudioClips()
    {
        // A zero or negative delay uses the overload without a delay.
        if (delay <= 0)
        {
            AudioManager.PlayAudio(m_Audio, clips);
        }
        else
        {
            AudioManager.PlayAudio(m_Audio, clips, false, delay);
        }
    }

    public void StopAudioClips()
    {
        AudioManager.Stop(m_Audio);
    }
}
