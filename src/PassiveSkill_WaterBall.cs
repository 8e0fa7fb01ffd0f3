/*
 * Counts ball hits on enemies and, once enough hits have added up, fires one or two projectiles
 * from the ship at a random enemy near the last hit. The threshold shrinks with level, and a
 * coroutine launches the shots 0.3 seconds apart.
 */
using System.Collections;
using UnityEngine;

public class PassiveSkill_WaterBall : PassiveSkill {
    public GameObject ammo_prefab;
    private Collider[] zombies;

    private int hitCount;

    public float bulletFlySpeed = 30f;
    public float bulletFlyHeight = 8f;

    private void Awake() {
        // A buffer of 50 slots, reused for every overlap query, so at most 50 nearby enemies can
        // be candidates.
        zombies = new Collider[50];
    }

    private void OnEnable() {
        PinballGameLogic.OnBallHitObject += PinballGameLogic_OnBallHitObject;
    }

    private void OnDisable() {
        PinballGameLogic.OnBallHitObject -= PinballGameLogic_OnBallHitObject;
    }

    private int ammoCount {
        get {
            return level <= 3 ? 1 : 2;
        }
    }

    private int minHit {
        get {
            // Level 3 needs 40 enemy hits and level 5 needs 30.
            return 55 - 5 * level;
        }
    }

    private float radius {
        get {
            return 10f;
        }
    }


    private void PinballGameLogic_OnBallHitObject(PinballGameLogic pinball, GameObject target, Vector3 hitPosition, bool isDirectShoot) {
        if (!CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
            return;
        
        hitCount += 1;

        if (hitCount >= minHit) {
            var zombieCount = Physics.OverlapSphereNonAlloc(hitPosition, radius, zombies, GlobalSettings.enemyLayer);
            if (zombieCount > 0) {
                // The counter resets only when an enemy is found. If none is in range, it stays at
                // or above the threshold and every later enemy hit tries again.
                hitCount = 0;
                StartCoroutine(GenerateAmmo(zombies[Random.Range(0, zombieCount)].transform.position));
            }
        }
    }

    private IEnumerator GenerateAmmo(Vector3 targetPos) {
        for (int i = 0; i < ammoCount; i++) {
            var ammo_instance = Object.Instantiate(this.ammo_prefab, SingleInstance<BattleController>.Instance.Ship.transform.position + Vector3.up * 2f, ammo_prefab.transform.rotation);
            // The target position is taken once, so later shots fly to the same point even if the
            // enemy moves.
            ammo_instance.GetComponent<IAmmo>().MoveTo(targetPos, this.bulletFlySpeed, this.bulletFlyHeight);
            yield return new WaitForSeconds(0.3f);
        }
    }
}
