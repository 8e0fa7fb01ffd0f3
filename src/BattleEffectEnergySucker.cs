/*
 * Drains energy from the current player's inventory for as long as the effect lasts. At each
 * interval, if there is enough energy, it removes it and starts a coroutine on the target's
 * EffectableObject that flies an energy item from the hero's top to a point above the target. A
 * looping particle stays at that same point above the target the whole time. Start sets up the
 * height, inventory, prefabs and timers that Update and Die depend on, and Die sends the particle
 * and any item still in flight back to the pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleEffectEnergySucker : BattleEffect {

    const string fx_prefab_path = "Prefabs/Particles/Particle_EnergySucker";
    const string energy_prefab_path = "Prefabs/Items/item_energy_nouse";

    /// <summary>
    /// Each flight gets at most 2 seconds (the interval minus 1), so one item is usually back in
    /// the pool before the next drain begins.
    /// </summary>
    const float suckEnergy_interval = 3f;
    const int suckEnergy_amount = 2;
    const float suckEnergy_flySpeed = 15f;

    GameObject fxInstance;
    GameObject energyInstance;
    /// <summary>
    /// The target's physical height minus 0.1, used by FxPosition.
    /// </summary>
    float taretHeight;

    /// <summary>
    /// Shared by all instances and set to null by ClearReference, so the next Start loads them
    /// again.
    /// </summary>
    static GameObject fxPrefab;
    static GameObject energyPrefab;

    float suckEnergyTimer;

    EffectableObject targetEffectableObject;

    EnergyInventory energyInventory;

    public BattleEffectEnergySucker(Character _sender) {
        attribute.name = BattleEffectName.energySucker;
        attribute.element = ElementType.None;
        this.sender = _sender;
        durationFade = false;
        isStackable = false;
        dieOnTargetDeath = true;
    }

    public GameObject Target {
        get { return target; }
    }

    public override void ClearReference() {
        base.ClearReference();
        fxPrefab = null;
        energyPrefab = null;
    }

    public override void Start(GameObject _target) {
        base.Start(_target);
        if (!isActive)
            return;
        // A duration that is not positive logs an error and returns before any setup, so no
        // particle or timer is set.
        if (param.duration <= 0) {
            Debug.LogError("fTime <= 0");
            return;
        }

        taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y - 0.1f;

        energyInventory = GlobalGameController.Instance.CurrentPlayer.energyInventory;

        //get effectable object
        targetEffectableObject = target.GetComponent<EffectableObject>();

        if (energyPrefab == null) {
            energyPrefab = Resources.Load(energy_prefab_path) as GameObject;
        }

        if (fxPrefab == null) {
            fxPrefab = Resources.Load(fx_prefab_path) as GameObject;
        }
        if(fxPrefab != null) {
            // Spawned from the shared pool under the current stage, with its local rotation reset
            // to identity.
            fxInstance = BattleController.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(target.transform.position), fxPrefab.transform.rotation, BattleController.Instance.CurrentStage.transform);
            fxInstance.transform.localRotation = Quaternion.identity;
        }

        timer = Duration;
        suckEnergyTimer = suckEnergy_interval;
    }

    /// <summary>
    /// For example, a target at y 0 with taretHeight 1.9 gives a y of 2.9.
    /// </summary>
    Vector3 FxPosition(Vector3 targetPos) {
        Vector3 pos = new Vector3(targetPos.x, targetPos.y + taretHeight + 1f, targetPos.z);
        return pos;
    }

    public override void Update() {
        if (!isActive) {
            return;
        }

        // If a drain is skipped because there is too little energy or no EffectableObject, the
        // timer stays at or below 0, so the drain is tried again every frame until it succeeds.
        if (suckEnergyTimer > 0) {
            suckEnergyTimer -= Time.deltaTime;
        } else {
            if(energyInventory != null && energyInventory.currentEnergy >= suckEnergy_amount && targetEffectableObject != null) {
                // The coroutine runs on the target's component, so Unity stops it if that
                // GameObject is disabled or destroyed.
                targetEffectableObject.StartCoroutine(SuckEnergy(suckEnergy_amount, target));
                suckEnergyTimer = suckEnergy_interval;
            }
        }

        if (fxInstance != null) {
            fxInstance.transform.position = FxPosition(target.transform.position);
        }

        // The effect ends on the first frame that finds the timer below zero.
        if (timer > 0) {
            timer -= Time.deltaTime;
        } else {
            if(timer < 0) {
                timer = 0;
                Die();
                return;
            }
        }
    }

    public override void Die() {
        // Objects go back to the pool only when BattleController and its pool exist, but the
        // fields are set to null in every case.
        if(BattleController.Instance != null && BattleController.Instance.gameObjectPool != null) {
            if(fxInstance != null) {
                BattleController.Instance.gameObjectPool.AddObjectToPool(fxInstance);
            }
            if(energyInstance != null) {
                BattleController.Instance.gameObjectPool.AddObjectToPool(energyInstance);
            }
        }

        fxInstance = null;
        energyInstance = null;
        this.ClearStack();
        maxStackLevel = 1;
        base.Die();
    }

    /// <summary>
    /// Takes the energy first, then moves the item toward the point above suckToObject at the fly
    /// speed, reading the target's position again each frame. The loop stops when the item or
    /// target is gone, after 2 seconds, or once the squared distance is 0.3 or less (about 0.55
    /// units), and then the item goes back to the pool.
    /// </summary>
    IEnumerator SuckEnergy(int amount, GameObject suckToObject) {

        energyInventory.Lose(amount);

        float flyTimer = suckEnergy_interval - 1f;

        Vector3 startPosition = GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetGameObjectPhysicTop();

        energyInstance = BattleController.Instance.gameObjectPool.Spawn(energyPrefab, startPosition);

        Vector3 targetPos = FxPosition(suckToObject.transform.position);

        while (energyInstance != null && suckToObject != null && flyTimer > 0f && Vector3.SqrMagnitude(energyInstance.transform.position - targetPos) > 0.3f) {
            flyTimer -= Time.deltaTime;
            Vector3 dir = targetPos - energyInstance.transform.position;
            dir.Normalize();
            energyInstance.transform.Translate(dir * suckEnergy_flySpeed * Time.deltaTime);
            yield return null;
            targetPos = FxPosition(suckToObject.transform.position);
        }

        if(energyInstance != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool(energyInstance);
            energyInstance = null;
        }
    }
}
