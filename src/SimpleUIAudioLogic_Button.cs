/*
 * Hooks a UI sound to a sibling Button's click and can block replays for the length of that sound.
 * Start caches the length from the dictionary entry. When the lockout is enabled, the overridden
 * play method starts a coroutine that holds a flag for that long, so clicks in the meantime are
 * ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimpleUIAudioLogic_Button : SimpleUIAudioLogic
{
    public static bool suppressButtonSoundIfPlaysAnotherSound = true;
    public bool doesPlayAnotherSound;
    public bool restrictAudioIfAlreadyPlaying;		//防止反复点击造成的播放重复
	public bool muteAudio;

	private bool restrictAudio;
	private float audioLength;

    void Start()
    {
        // The listener is skipped only when the static switch is on and this button plays another
        // sound.
        if (!suppressButtonSoundIfPlaysAnotherSound || !doesPlayAnotherSound)
        {
            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.AddListener(PlayAudioClips);
            }
        }

        if (isArray)
        {
            // For arrays, the first clip sets the lockout length; a missing entry falls back to
            // 10000 seconds.
            if (SingleInstance<AudioDictionary>.Instance.getAudioArray(key) != null)
                audioLength = SingleInstance<AudioDictionary>.Instance.getAudioArray(key)[0].length;
            else
                audioLength = 10000;
        }
        else
        {
            if (SingleInstance<AudioDictionary>.Instance.getAudioClip(key) != null)
                audioLength = SingleInstance<AudioDictionary>.Instance.getAudioClip(key).length;
            else
                audioLength = 10000;
        }
    }

    public override void PlayAudioClips()
    {
		// Muted or locked-out presses return before the coroutine starts, so they do not extend
		// the lockout.
		if (restrictAudio || muteAudio) {
			return;
		}

        if (restrictAudioIfAlreadyPlaying)	//启用防止反复点击
            StartCoroutine(restrictCoroutine());	//开启防止反复点击协程

        if (!isArray)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(key));
        }
        else
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioArray(key));
        }

    }

	void OnDisable()
	{
		// Deactivation stops the lockout coroutine, so the lockout ends here.
		restrictAudio = false;
	}

	public IEnumerator restrictCoroutine(){
		restrictAudio = true;
		float timer = audioLength;
		while (timer > 0f) {	//控制防止反复点击的时间
			// Unscaled time keeps the lockout counting down while the game is paused.
			timer -= Time.unscaledDeltaTime;
			yield return null;
		}
		restrictAudio = false;
	}

}
