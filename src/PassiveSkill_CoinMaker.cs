/*
 * Gives a chance, on each ball hit against an object with a ZombieLogic, to spawn a pooled coin at
 * the hit point carrying a level-based amount. At level 5 it also gives a one-time gem whose
 * chance climbs with every miss. The hit handler is subscribed only once the battle has begun and
 * is unsubscribed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_CoinMaker : PassiveSkill {
    public GameObject coinPrefab;

    public GameObject gemPrefab;

    /// <summary>
    /// Levels 1 to 5 give 3, 4, 4, 5 and 5; any other level gives 0.
    /// </summary>
    private int dropAmount {
        get {
            if (this.level == 1)
                return 3;
            if (this.level == 2)
                return 4;
            if (this.level == 3)
                return 4;
            if (this.level == 4)
                return 5;
            if (this.level == 5)
                return 5;
            return 0;
        }
    }

    private float probability {
        get {
            // Level 1 gives 0.15 and level 5 gives 0.35, each compared against a roll in [0, 1].
            return 0.1f + 0.05f * level;
        }
    }

    private bool hasDropGem = false;
    /// <summary>
    /// Starts below zero, so no roll can beat it until about twenty misses have raised it past 0;
    /// near the thirtieth miss it is about 0.1.
    /// </summary>
    private float gemp = -0.2f;

    private void OnEnable() {
        StartCoroutine(DelayStart());
    }

    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
        // Zombie
        if (target.GetComponent<ZombieLogic>()) {
            float value = Random.Range(0f, 1f);
            if (value < probability) {
                GameObject coinInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(coinPrefab, hitPosition);
                coinInstance.GetComponent<CollectiveItem>().OnDrop(dropAmount);
            }

            // hasDropGem limits the gem to a single drop for this component.
            if (!hasDropGem && level == 5) {
                if (Random.Range(0f, 1f) < gemp) {
                    GameObject gemInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(gemPrefab, hitPosition);
                    gemInstance.GetComponent<CollectiveItem>().OnDrop();
                    hasDropGem = true;
                }
                else {
                    gemp += 0.01f;
                }
            }
        }
    }

    private void OnDisable() {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    IEnumerator DelayStart() {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }
}
