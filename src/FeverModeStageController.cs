/*
 * While fever mode is on, spawns batches of one named zombie type around the stage's main zone
 * every few seconds. Each zombie rises from below ground into place, stays frozen with physics off
 * and carries a long dance effect. HeroFeverManager's OnEnterFever event drives it: true starts
 * the repeating spawn coroutine, and false stops it and kills every tracked zombie that is still
 * active. The handler is subscribed only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class FeverModeStageController : MonoBehaviour {

    public string zombieName = "Farmer";
    public int spawnZombieQuantity = 5;
    public float spawnZombieInterval = 3;

    /// <summary>
    /// Every zombie this component has spawned. Entries that become null or inactive are dropped each
    /// frame, and the list is emptied after the kill pass.
    /// </summary>
    List<GameObject> zombies;
    bool inFever;
    BattleEffect.BasicParam effectDanceParam;

    void OnEnable() {
        HeroFeverManager.OnEnterFever += HeroPowerUpManager_OnEnterFever;
    }
    
    void OnDisable() {
        HeroFeverManager.OnEnterFever -= HeroPowerUpManager_OnEnterFever;
    }

    void Update()
    {
        if (zombies.Count > 0)
            zombies.RemoveAll(z => z == null || !z.activeSelf);
    }

    void Awake()
    {
        zombies = new List<GameObject>();
        // One parameter object is shared by every dance effect this component creates.
        this.effectDanceParam = new BattleEffect.BasicParam { duration = 9999 };
    }

    IEnumerator SpawnZombieCoroutine()
    {
        for(int i = 0; i < spawnZombieQuantity; i++)
        {
            // Each iteration checks the stage's alive count afresh. At 10 or more that iteration
            // is skipped without a retry, so a batch can spawn fewer than spawnZombieQuantity.
            if (SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count < 10)
            {
                SpawnZombie();
                // Spawns are spread out at one per frame.
                yield return null;
            }
        }

        yield return new WaitForSeconds(spawnZombieInterval);
        // A new coroutine instance carries the cycle on, so spawning repeats until
        // StopAllCoroutines runs when fever ends.
        this.StartCoroutine(SpawnZombieCoroutine());
    }

    void SpawnZombie()
    {
        Rect2D zone = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;
        Vector3 localPos = Rect2D.GetRandomLocation(zone, 3f);
        localPos.y =  0;

        // The direction is flattened, so the zombie turns toward the ship only around the vertical
        // axis.
        Vector3 direction = SingleInstance<BattleController>.Instance.ShipStim.transform.position - localPos;
        direction.y = 0;
        // Spawned 3 units below the target point; the tween at the end raises it to localPos.
        var zombie = Singleton<ZombiePool>.Instance.Spawn(zombieName, localPos + Vector3.down * 3, Quaternion.LookRotation(direction, Vector3.up), SingleInstance<BattleController>.Instance.CurrentStage.transform);

        if (zombie != null)
        {
            // Movement, collider and rigidbody physics are switched off so physics does not fight
            // the rising tween. ResetPhysics is then called on the zombie when the tween
            // completes.
            ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));
            ExecuteEvents.Execute<IMovable>(zombie, null, (x, y) => x.IsMovable = false);
            ExecuteEvents.Execute<CharacterPhysics>(zombie, null, (x, y) => x.ToggleCollider(false));
            ExecuteEvents.Execute<CharacterPhysics>(zombie, null, (x, y) => x.CurrentRigidbody.isKinematic = true);

            this.zombies.Add(zombie);

            BattleEffect battleEffectDance = Singleton<BattleEffectPool>.Instance.Spawn(BattleEffectName.dance);

            if (battleEffectDance != null) {
                battleEffectDance.param = effectDanceParam;
                ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(battleEffectDance, false));
            }

            // The rise takes one second with sine easing.
            iTween.MoveTo(zombie, iTween.Hash("position", localPos, "time", 1, "easetype", iTween.EaseType.easeInOutSine, "oncomplete", "ResetPhysics", "oncompletetarget", zombie));
        }
    }

    void HeroPowerUpManager_OnEnterFever(bool enterFever)
    {
        inFever = enterFever;

        if (inFever)
        {
            // In survival mode, fever spawns nothing before phase 10.
            if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival && SingleInstance<BattleController>.Instance.CurrentStage.CurrentPhase < 10)
                return;
            this.StartCoroutine(SpawnZombieCoroutine());
        }
        else
        {
            // The spawn loop stops before the kill pass, so no new zombie appears after it.
            this.StopAllCoroutines();
            // kill all zombie
            for (int i = 0; i < zombies.Count; i++)
            {
                if (zombies[i] != null && zombies[i].activeSelf) {
                    ExecuteEvents.Execute<IDeath>(zombies[i], null, (x, y) => x.OnDeath(0, true));
                }
            }
            zombies.Clear();
        }
    }
}
