/*
 * Runs a repeating quake once the battle has begun. After an initial wait, each cycle waits, plays
 * two looping sounds, shakes the camera for fallDuration and knocks every living zombie down. The
 * loop re-checks enabled after each cycle, so disabling the component ends it at the next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_EarthShock : PassiveSkill {
    public List<GameObject> earthFxList;

    public AudioSource audioSource_looping1;
    public AudioSource audioSource_looping2;
    public AudioClip audio_looping1;
    public AudioClip audio_looping2;

    private int minCombo {
        get {
            return 30 - 2 * level;
        }
    }

    private float probability {
        get {
            return 0.3f + 0.05f * level;
        }
    }

    private float fallDuration {
        get {
            return 1.5f + 0.2f * level;
        }
    }

    private float interval {
        get {
            return 30 - 2 * level;
        }
    }

    private int unitCombo = 0;

    private void OnEnable() {
        StartCoroutine(DelayStart());
    }

    private void OnDisable() {
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        yield return new WaitForSeconds(fallDuration);
        while (enabled) {
            // Each full cycle lasts interval seconds. Level 1 waits 28 - 1.7 = 26.3 s and then
            // quakes for 1.7 s; level 5 waits 17.5 s and then quakes for 2.5 s.
            yield return new WaitForSeconds(interval - fallDuration);
            AudioManager.PlayAudio(audioSource_looping1, audio_looping1, true);
            AudioManager.PlayAudio(audioSource_looping2, audio_looping2, true);
            SingleInstance<PinballUtility>.Instance.CameraShakeStopPrevious(fallDuration, 1, 30);
            StartCoroutine(FallDown());
            yield return new WaitForSeconds(fallDuration);
            AudioManager.Stop(audioSource_looping1);
            AudioManager.Stop(audioSource_looping2);
        }
    }

    private void ComboManager_OnComboAdded (int currentCombo) {
        ++unitCombo;
        if (unitCombo >= minCombo) {
            unitCombo = 0;
        }
    }

    IEnumerator FallDown() {
        yield return new WaitForSeconds(0.3f);
        foreach (var zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            ExecuteEvents.Execute<IFaintable>(zombie, null, (receiver, eventData) => {
                // Every living zombie falls for fallDuration, the same length as the camera shake.
                receiver.FallDown(fallDuration, false, true);
            });
        }
        yield return new WaitForSeconds(0.3f);
        foreach (var zombie in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies) {
            // About half of the zombies get a randomly chosen earth effect at their position.
            if (Random.Range(0f, 1f) > 0.5f) {
                GameObject instance = Instantiate<GameObject>(earthFxList[Random.Range(0, earthFxList.Count)],
                    zombie.transform.position,
                    Quaternion.identity);
                instance.SetActive(true);
            }
        }
    }
}
