/*
 * Once the battle has begun, this counts zombie deaths. Each time the count reaches 20 minus the
 * level, it spawns hearts at the last killed zombie from a fractional accumulator. From level 4,
 * each killed zombie above tier 2 adds a small fraction to that accumulator. After a spawn the
 * whole part is spent and one heart is added back, so every threshold yields at least one heart.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_GummyHeart : PassiveSkill
{
    private int minKilledZombie
    {
        get
        {
            // Level 1 needs 19 kills and level 5 needs 15.
            return 20 - level;
        }
    }

    private float moreHeartEachMaster
    {
        get
        {
            return 0.02f * level;
        }
    }

    int currentCount = 0;
    /// <summary>
    /// Starting at 1 makes the first threshold yield exactly one heart.
    /// </summary>
    float heartCount = 1f;

    public GameObject heartPrefab;
    public AudioClip audio_getHeart;
    public AudioClip audio_getHeart2;
    void OnEnable()
    {
        StartCoroutine(delayStart());
    }

    void OnDisable()
    {
        DamagableLogic.OnDamagableObjectDie -= OnDamagableObjectDie;
    }

    IEnumerator delayStart()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        DamagableLogic.OnDamagableObjectDie += OnDamagableObjectDie; //listener

    }

    private void OnDamagableObjectDie(DamagableLogic sender)
    {
        if (sender is DamagableZombieLogic)
        {
            currentCount++;

            if(level > 3 && sender.GetComponent<ZombieLogic>().Tier > 2)
            {
                heartCount += moreHeartEachMaster;
            }

            if (currentCount >= minKilledZombie)
            {
                currentCount = 0;
                // Example at level 5 (0.1 per high-tier kill) with three such kills: 1.3 spawns
                // one heart and leaves 0.3, which becomes 1.3 again below. Once the fraction
                // reaches 2, two hearts spawn.
                int spawnAmount = Mathf.FloorToInt(heartCount);
                heartCount -= spawnAmount;
                for(int i = 0; i < spawnAmount; i++)
                {
                    GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(heartPrefab,
                        sender.transform.position + Vector3.up * 2);
                    go.GetComponent<CollectiveHP>().OnDrop();
                }

                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_getHeart);
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_getHeart2);

                heartCount++;
            }
        }
    }
}
