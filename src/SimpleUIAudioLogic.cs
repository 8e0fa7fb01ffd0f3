/*
 * Plays the sound stored under key on the shared UI audio source, looking up either a single clip
 * or a clip array depending on isArray.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleUIAudioLogic : MonoBehaviour
{
    public AudioDictionary.audioKey key;
    public bool isArray;


    public virtual void PlayAudioClips()
    {
        if (!isArray)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(key));
        }
        else
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioArray(key));
        }
    }
}
