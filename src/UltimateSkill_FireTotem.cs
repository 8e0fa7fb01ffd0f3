/*
 * Runs an ultimate skill in which the player taps ground points and a totem is then spawned at
 * each point. CastSkillBegan resets the per-cast lists. SkillCoroutine then polls CheckPlayerInput
 * every frame while inQte is true. Each accepted tap raycasts to the ground, stores the hit point
 * and drops a ground mark. When the tap count reaches maxTotemAmount, FinishQTE ends placement and
 * starts SpawnTotem, which configures one TotemLogic per stored point from the level-derived
 * values, returns the marks to the pool and ends the cast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Fire Totem
//Build remote explosion. 
//Gather any monsters into the explosion radius for extra damage
//An attached Zombie has a probability of consume a charge.
public class UltimateSkill_FireTotem : UltimateSkill {
    /// <summary>
    /// Default cap on placed totems; every assignment to Level overwrites it.
    /// </summary>
    private int maxTotemAmount = 4;
    private int totemIndex;

    /// <summary>
    /// Added to each stored ground point only at spawn time, so it shifts the totems but not the
    /// ground marks.
    /// </summary>
    public Vector3 spawnPositionOffset = new Vector3(0, 0, 0);
    [Header("Level 1-5")]
    public GameObject totemPrefab;

    public int baseTotems;
    public int baseCharges;
    public float chargesPerLevel;
    public float baseDamageScaling;
    public float damageScalingPerLevel;
    public float baseExplosionRadius;
    public float explosionRadiusPerLevel;
    public LayerMask explosionLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    /// <summary>
    /// Copied into each totem's minTriggerInterval.
    /// </summary>
    public float triggerInterval;

    //Level 3-5
    [Header("Level 3-5")]
    //호출되는 토템의 최대 갯수
    public int baseTotemsAdded;

    public float totemsAddedPerLevel;

    [Header("Level 5")]
    public float lastTwoChargeBonusDamage;
    public bool chanceConsumation;
    public float chanceNotConsumeCharge;
    public bool totemWillNotDetonateIfNoEnemies;

    public LayerMask triggerLayer;

    public GameObject ui_num_counter_prefab;

    public GameObject fx_groundMark_prefab;

    /// <summary>
    /// Ground hit points in tap order; its Count drives the counter UI and the end of placement.
    /// </summary>
    private List<Vector3> spawnPositionHeap;
    /// <summary>
    /// Ground marks spawned for each tap, handed back to the pool by ClearMark.
    /// </summary>
    private List<GameObject> markList;
    /// <summary>
    /// Joystick-only mark that follows the pointer before a tap; separate from markList.
    /// </summary>
    private GameObject mark_placeholder_instance;

    UISkillHintNumCounterView ui_num_counter_instance;
    /// <summary>
    /// Seconds of scaled time between consecutive totem spawns.
    /// </summary>
    float delay = 0.05f;

    int calculatedTotemChargeAmount;
    /// <summary>
    /// Evaluated on each read, so the hero's current element damage at spawn time is used; e.g.
    /// base 1.5, 0.25 per level, level 3 gives 2.0 times that value.
    /// </summary>
    float calculatedDamage {
        get { return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue; }
    }

    float calculatedExplosionRadius;

    /// <summary>
    /// Setting the level recalculates charges, radius and totem cap together, so these values are
    /// stale until Level is assigned.
    /// </summary>
    public override int Level {
        get { return base.Level; }
        set {
            base.Level = value;
            // CeilToInt rounds fractional growth up: baseCharges 3, chargesPerLevel 0.5, level 4
            // gives ceil(4.5) = 5 charges, and level 5 gives ceil(5.0) + 2 = 7.
            calculatedTotemChargeAmount = Mathf.CeilToInt(baseCharges + chargesPerLevel * (value - 1));
            calculatedExplosionRadius = baseExplosionRadius + explosionRadiusPerLevel * (value - 1);

            if(value >= 3) {
                // From level 3 the cap gains baseTotemsAdded plus per-level growth; e.g. 2 + 1 +
                // 0.5 * 1 at level 4 rounds up to 4 totems.
                maxTotemAmount = Mathf.CeilToInt(baseTotems + baseTotemsAdded + totemsAddedPerLevel * (value - 3));
            } else {
                maxTotemAmount = baseTotems;
            }

            if(value >= 5) {
                calculatedTotemChargeAmount += 2;
            }
        }
    }

    /// <summary>
    /// Creates the lists lazily and empties leftovers from the previous cast; CheckPlayerInput
    /// reads spawnPositionHeap.Count, so this has to run before SkillCoroutine starts polling.
    /// </summary>
    public override void CastSkillBegan(GameObject target, Vector3 position) {
        base.CastSkillBegan(target, position);

        if(spawnPositionHeap == null)
            spawnPositionHeap = new List<Vector3>();
        if(markList == null)
            markList = new List<GameObject>();

        totemIndex = 0;
        spawnPositionHeap.Clear();
        markList.Clear();

        createMarkInstance();
    }

    /// <summary>
    /// Only spawns a placeholder when the last input came from a joystick and none exists; it
    /// starts 20 units along -Z from the stage position and 0.1 up, parented to the stage.
    /// </summary>
    public void createMarkInstance() {
        if(SingleInstance<InputController>.Instance.LastKnownInput == Rewired.ControllerType.Joystick) {
            if(mark_placeholder_instance == null) {
                mark_placeholder_instance = Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20 + Vector3.up * 0.1f, fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                var sc = mark_placeholder_instance.GetComponent<ScaleParticles>();
                if(sc != null) {
                    sc.particleSize = 3;
                    sc.UpdateScale();
                }
            }
        }
    }

    /// <summary>
    /// The field is not cleared, but Unity's null check on a destroyed object lets
    /// createMarkInstance build a new one later.
    /// </summary>
    public void destroyMarkInstance() {
        if(mark_placeholder_instance != null) {
            Destroy(mark_placeholder_instance);
        }
    }

    /// <summary>
    /// The first yield delays everything by one frame; the hint coroutine runs on BattleController,
    /// and the WaitUntil keeps feeding current input to CheckPlayerInput until FinishQTE clears
    /// inQte.
    /// </summary>
    protected override IEnumerator SkillCoroutine() {
        yield return null;
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        inQte = true;
        yield return new WaitUntil(() => {
            if(!inQte)
                return true;

            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }

    /// <summary>
    /// Shows the counter sized to maxTotemAmount right away; unless hints are disabled, it waits
    /// out any cinematic and, for a learned skill, 2.5 s of real time before showing the hint text.
    /// </summary>
    protected override IEnumerator SkillHintCoroutine() {
        if(ui_num_counter_prefab != null) {
            ui_num_counter_instance = Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if(ui_num_counter_instance != null) {
                ui_num_counter_instance.MySkill = this;
                ui_num_counter_instance.ShowUI(maxTotemAmount);

                if(!SingleInstance<BattleController>.Instance.isDisableSkillHint) {
                    yield return new WaitUntil(() => (!SingleInstance<BattleController>.Instance.InCinematic));

                    if(learnedSkill) {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    ui_num_counter_instance.ShowUIHint();
                }
            }
        }
    }

    /// <summary>
    /// Ignores everything once placement has ended or while canInput is false.
    /// </summary>
    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase) {
        if(inQte) {
            if(!canInput)
                return;

            // In joystick mode the placeholder tracks the pointer's ground hit on Began or Moved;
            // in any other input mode it is removed.
            if(SingleInstance<InputController>.Instance.LastKnownInput == Rewired.ControllerType.Joystick) {
                if(touchID == 0) {
                    if(phase == TouchPhase.Moved || phase == TouchPhase.Began) {
                        if(mark_placeholder_instance != null) {
                            RaycastHit hit;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            if(Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                                mark_placeholder_instance.transform.position = hit.point + Vector3.up * 0.1f;
                            }
                        } else {
                            createMarkInstance();
                        }
                    }
                }
            } else {
                destroyMarkInstance();
            }

            // Only a Began phase on touch 0 whose ray hits the ground layer within 100 units
            // records a point.
            if(spawnPositionHeap.Count <= maxTotemAmount && touchID == 0 && phase == TouchPhase.Began) {
                RaycastHit hit;
                Ray ray = Camera.main.ScreenPointToRay(position);

                if(Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                    spawnPositionHeap.Add(hit.point);

                    var v = hit.point;
                    // The mark's height is forced to 0.1 whatever the hit height, while the stored
                    // point keeps the real hit.
                    v.y = 0.1f;
                    var go = GameObject.Instantiate(fx_groundMark_prefab, v, fx_groundMark_prefab.transform.rotation);
                    if(go != null) {
                        go.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                        markList.Add(go);
                        var sc = go.GetComponent<ScaleParticles>();
                        if(sc != null) {
                            sc.particleSize = 3;
                            sc.UpdateScale();
                        }
                    }

                    if(ui_num_counter_instance != null)
                        ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                }
            }

            // Ends placement as soon as the stored count reaches the cap, so the last tap triggers
            // spawning in the same frame.
            if(spawnPositionHeap.Count >= maxTotemAmount) {
                if(ui_num_counter_instance != null)
                    Destroy(ui_num_counter_instance);
                FinishQTE();
            }
        }
    }

    /// <summary>
    /// The inQte guard makes repeat calls do nothing; it stops spellMainCoroutine, starts
    /// SpawnTotem on BattleController, removes the placeholder and then notifies
    /// delegateOnSkillQteFinished listeners.
    /// </summary>
    protected override void FinishQTE() {
        if(inQte) {
            inQte = false;
            if(ui_num_counter_instance != null)
                ui_num_counter_instance.Close();

            if(spellMainCoroutine != null)
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);

            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnTotem());

            destroyMarkInstance();

            if(delegateOnSkillQteFinished != null) {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    /// <summary>
    /// Spawns one totem per stored point, at spawnPositionOffset from it, copying in the
    /// level-derived damage, radius, charges and explosion settings.
    /// </summary>
    private IEnumerator SpawnTotem() {
        for(int i = 0; i < spawnPositionHeap.Count; i++) {
            var pos = spawnPositionHeap[i] + spawnPositionOffset;
            var totemGO = GameObject.Instantiate(totemPrefab, pos, Quaternion.identity);

            if(totemGO != null) {
                var totemLogic = totemGO.GetComponent<TotemLogic>();
                totemLogic.owner = owner;
                // The ring visual is scaled by the same radius that is written into explosionData
                // below.
                totemLogic.collisionRingVFX.localScale = Vector3.one * calculatedExplosionRadius;
                totemLogic.damageParam.baseDamage = calculatedDamage;
                totemLogic.damageParam.damageMode = DamageMode.fixedValue;
                totemLogic.effectableLayer = explosionLayer;

                //Criteria for individual elemental effect, Fool-proof for misconfigured data.
                totemLogic.elementalEffect = elementalEffect;
                totemLogic.elementalEffectParam = elementalEffectParam;
                //Criteria for explosion, Fool-proof for misconfigured data. 
                totemLogic.explosionData = explosionData;
                // The radius is written after explosionData is assigned, so the level-based radius
                // replaces whatever the configured data held.
                totemLogic.explosionData.radius = calculatedExplosionRadius;
                totemLogic.explosionPhysicData = explosionPhysicData;
                totemLogic.minTriggerInterval = triggerInterval;


                // totemCount is set before createTotems, which receives the same charge count.
                totemLogic.totemCount = calculatedTotemChargeAmount;
                totemLogic.createTotems(calculatedTotemChargeAmount);

                //lv5 bonus damage
                //Criteria for lv 5 bonus damage. 
                if(Level >= 5) {
                    // At level 5 and above the totem gets the bonus flag, lastTwoChargeBonusDamage
                    // as its multiplier and a charge index of 2.
                    totemLogic.dealBonusDamage = true;
                    totemLogic.bonusDamageMultiplier = lastTwoChargeBonusDamage;
                    totemLogic.chargeIndexWithMoreDamage = 2;
                }

                totemLogic.triggerExplodeLayer = triggerLayer;
            }

            // Scaled-time wait, so totems appear 0.05 s apart and slow down with the time scale.
            yield return new WaitForSeconds(delay);
        }

        ClearMark();

        // Real-time wait of 1 s after the marks are cleared, before CastSkillOver ends the cast.
        yield return new WaitForSecondsRealtime(1);

        CastSkillOver();
    }

    /// <summary>
    /// Hands each ground mark back to the battle pool instead of destroying it, then empties the
    /// list for the next cast.
    /// </summary>
    private void ClearMark() {
        for(int i = markList.Count - 1; i >= 0; i--) {
            var go = markList[i];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(go);
        }
        markList.Clear();
    }
}
