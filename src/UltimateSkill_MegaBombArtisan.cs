/*
 * Runs a targeting phase for a bomb ultimate. CastSkillBegan resets the pending positions and
 * marks. SkillCoroutine then polls CheckPlayerInput every frame until inQte drops, and each tap on
 * the ground records a bomb position plus a ground mark. Once the count reaches MaxBombAmount,
 * FinishQTE ends the phase and starts SpawnBomb on the BattleController. SpawnBomb places pooled
 * bombs with level-scaled damage, chill from level 3 and, at level 5, a shared link list.
 * spawnPositionHeap and markList carry the state from the input phase into SpawnBomb.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Kingdom;

public class UltimateSkill_MegaBombArtisan : UltimateSkill
{
    [Header("Level 1-5")]
    public GameObject prefab;
    public Vector3 spawnPositionOffset = new Vector3(0, 0, 0);
    public int maxBombAmount = 1;
    public float baseDamageScale = 1;
    public float damageScalePerLevel = 0.25f;
    public float baseDamagePerHitScale = 0.25f;
    public float damagePerHitScalePerLevel = 0.1f;
    public int minDistanceToShip = 5;

    [Header("Level 3-5")]
    public float baseChillFreezeDur = 0;
    public float chillFreezeDurPerLevel = 2;
    public float chillParam = 0.7f;

    /// <summary>
    /// Bomb impact damage grows linearly with level and is a multiple of the owner's current
    /// physical attack; with the defaults, level 3 gives (1 + 2 × 0.25) = 1.5 × phyAtk.
    /// </summary>
    protected float CalculatedBaseDamage {
        get {
            return (baseDamageScale + (Level - 1) * damageScalePerLevel) * owner.GetAttribute(Attribute.AttributeType.phyAtk).CurrentValue;
        }
    }

    /// <summary>
    /// Per-hit damage follows the same linear rule; with the defaults, level 5 gives (0.25 + 4 ×
    /// 0.1) = 0.65 × phyAtk.
    /// </summary>
    protected float CalculatedDamagePerHit {
        get {
            return (baseDamagePerHitScale + (Level - 1) * damagePerHitScalePerLevel) * owner.GetAttribute(Attribute.AttributeType.phyAtk).CurrentValue;
        }
    }

    /// <summary>
    /// Chill lasts 0 below level 3 and grows per level from level 3 on; with the defaults, level 3
    /// gives 0 seconds and level 5 gives 0 + 2 × 2 = 4 seconds.
    /// </summary>
    protected float CalculatedChillFreezeDur {
        get {
            if (Level >= 3) {
                return baseChillFreezeDur + chillFreezeDurPerLevel * (Level - 3);
            } else {
                return 0;
            }
        }
    }

    /// <summary>
    /// Level 5 adds one bomb to the inspector value, so the default of 1 becomes 2. This value both
    /// ends the input phase and sizes the counter UI.
    /// </summary>
    protected int MaxBombAmount {
        get {
            if (Level >= 5) {
                return maxBombAmount + 1;
            } else {
                return maxBombAmount;
            }
        }
    }

    [Header("Level 5 (+1 Bomb)")]
    public bool linkBombs = true;
    /// <summary>
    /// Pause between consecutive bomb spawns in SpawnBomb, in scaled game time.
    /// </summary>
    private float delay = 0.05f;

    [Header("UI Stuff")]
    public GameObject ui_num_counter_prefab;
    public GameObject fx_groundMark_prefab;

    /// <summary>
    /// Ground positions picked during the input phase, in tap order; SpawnBomb spawns one bomb per
    /// entry after input ends.
    /// </summary>
    List<Vector3> spawnPositionHeap;
    /// <summary>
    /// Ground-mark effects placed per tap, returned to the pool by ClearMark once the bombs are
    /// out.
    /// </summary>
    List<GameObject> markList;
    /// <summary>
    /// Joystick-only cursor mark that follows the pointer; it compares equal to null when joystick
    /// input is not active or after destroyMarkInstance.
    /// </summary>
    GameObject mark_placeholder_instance = null;

    UISkillHintNumCounterView ui_num_counter_instance;

    /// <summary>
    /// The lists are created on first use and cleared on each cast, so positions and marks from an
    /// earlier cast never carry over.
    /// </summary>
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);

        if (spawnPositionHeap == null) {
            spawnPositionHeap = new List<Vector3>();
        }
        if (markList == null) {
            markList = new List<GameObject>();
        }
        spawnPositionHeap.Clear();
        markList.Clear();

        createMarkInstance();
    }

    public void createMarkInstance()
    {
        // The cursor mark exists only for joystick input. It starts 20 units behind the stage
        // origin, slightly above the ground and parented to the stage, and CheckPlayerInput moves
        // it.
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick) {
            if (mark_placeholder_instance == null) {
                mark_placeholder_instance = Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20f + Vector3.up * 0.1f, fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);

                // fix scale
                ScaleParticles ps = mark_placeholder_instance.GetComponent<ScaleParticles>();
                // The mark is enlarged through ScaleParticles to size 3; a prefab without that
                // component keeps its own scale.
                if (ps != null) {
                    ps.particleSize = 3;
                    ps.UpdateScale();
                }
            }
        }
    }

    public void destroyMarkInstance()
    {
        if (mark_placeholder_instance != null) {
            Destroy(mark_placeholder_instance);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Waits one frame before starting the hint and opening the input phase.
        yield return null;

        // The hint runs on the BattleController, so it is not bound to this component's own
        // coroutines.
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        inQte = true;

        // The predicate runs once per frame, so CheckPlayerInput is polled with the current
        // pointer state until FinishQTE clears inQte.
        yield return new WaitUntil(() => {
            if (!inQte) {
                return true;
            } else {
                CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
                return false;
            }
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_num_counter_prefab != null) {
            ui_num_counter_instance = Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if (ui_num_counter_instance != null) {
                ui_num_counter_instance.MySkill = this;
                ui_num_counter_instance.ShowUI(MaxBombAmount);

                // When hints are enabled, the hint waits for any cinematic to end, plus 2.5
                // real-time seconds if learnedSkill is set, before it shows.
                bool disableHint = SingleInstance<BattleController>.Instance.isDisableSkillHint;
                if (!disableHint) {
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);

                    if (learnedSkill) {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    ui_num_counter_instance.ShowUIHint();
                }
            }
        }
    }

    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte) {
            // While canInput is false, input is ignored but the phase stays open.
            if (!canInput) {
                return;
            }

            // mark spot
            if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick) {
                // With joystick input, the cursor mark follows touch 0 and gets the same
                // ship-distance clamp as the bomb positions. With other input, any cursor mark is
                // removed.
                if (touchID == 0) {
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Began) {
                        if (mark_placeholder_instance != null) {
                            RaycastHit hit;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                                Vector3 p = hit.point;
                                p.y = 0.1f;

                                Vector3 shipPosition = SingleInstance<BattleController>.Instance.Ship.transform.position;
                                // Keeps the point at least minDistanceToShip below the ship on the
                                // z axis. With ship z at 10 and the default of 5, a hit at z 7
                                // becomes z 5, while a hit at z 3 stays.
                                p.z = Mathf.Min(shipPosition.z - minDistanceToShip, p.z);
                                mark_placeholder_instance.transform.position = p;
                            }
                        } else {
                            createMarkInstance();
                        }
                    }
                }
            } else {
                destroyMarkInstance();
            }

            // A position is recorded only for a new touch with ID 0 that hits the ground layer
            // within 100 units; moves and other fingers add nothing.
            if (spawnPositionHeap.Count <= MaxBombAmount && touchID == 0) {
                if (phase == TouchPhase.Began) {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(position);
                    if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                        Vector3 p = hit.point;

                        Vector3 shipPosition = SingleInstance<BattleController>.Instance.Ship.transform.position;
                        p.z = Mathf.Min(shipPosition.z - minDistanceToShip, p.z);
                        spawnPositionHeap.Add(p);

                        // The visible mark uses the raw hit point at height 0.1, without the z
                        // clamp applied to the bomb position.
                        Vector3 pp = hit.point;
                        pp.y = 0.1f;
                        GameObject go = Instantiate(fx_groundMark_prefab, pp, fx_groundMark_prefab.transform.rotation);
                        if (go != null) {
                            go.transform.localRotation = Quaternion.Euler(-90, 0, 0);
                            markList.Add(go);

                            // fix scale
                            ScaleParticles ps = go.GetComponent<ScaleParticles>();
                            if (ps != null) {
                                ps.particleSize = 3;
                                ps.UpdateScale();
                            }
                        }

                        if (ui_num_counter_instance != null) {
                            // The counter shows how many of the MaxBombAmount positions are taken.
                            ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                        }
                    }
                }
            }
            // The phase ends right after the last needed tap; with 2 bombs, the second valid tap
            // calls FinishQTE.
            if (spawnPositionHeap.Count >= MaxBombAmount) {
                if (ui_num_counter_instance != null) {
                    Destroy(ui_num_counter_instance);
                }
                FinishQTE();
            }
        }
    }

    /// <summary>
    /// The inQte guard makes repeated calls do nothing, so one phase starts SpawnBomb once.
    /// </summary>
    protected override void FinishQTE()
    {
        if (inQte) {
            inQte = false;

            if (ui_num_counter_instance != null) {
                ui_num_counter_instance.Close();
            }

            // Stops the main spell coroutine and runs SpawnBomb on the BattleController, then
            // removes the cursor and reports the end of the phase to any listener.
            if (spellMainCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnBomb());
            destroyMarkInstance();

            if (delegateOnSkillQteFinished != null) {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    /// <summary>
    /// Spawns one pooled bomb per recorded position, shifted by spawnPositionOffset, with the delay
    /// between bombs. An empty list spawns nothing but still clears marks and ends the cast.
    /// </summary>
    IEnumerator SpawnBomb()
    {
        List<MegaBombArtisan> mbaList = new List<MegaBombArtisan>();
        for (int i = 0; i < spawnPositionHeap.Count; i++) {
            Vector3 pos = spawnPositionHeap[i] + spawnPositionOffset;

            GameObject bombGO = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, pos, Quaternion.identity);
            MegaBombArtisan mba = bombGO.GetComponent<MegaBombArtisan>();
            mba.baseDamage = CalculatedBaseDamage;
            mba.damagePerHit = CalculatedDamagePerHit;
            mba.SetOwner(owner);
            mba.enableBomb();

            mbaList.Add(mba);

            // Chill settings are written after enableBomb and only from level 3 on.
            if (Level >= 3) {
                mba.chillOnHit = true;
                mba.elementalEffectParam.duration = CalculatedChillFreezeDur;
                mba.elementalEffectParam.initDegree = chillParam;
            }

            yield return new WaitForSeconds(delay);
        }
        // Every bomb gets the same list instance, so each linked bomb sees all bombs of this cast.
        if (Level >= 5 && linkBombs) {
            for (int z = 0; z < mbaList.Count; z++) {
                mbaList[z].linkHits = true;
                mbaList[z].linkList = mbaList;
            }
        }
        ClearMark();
        // Waits one real-time second after the last spawn before CastSkillOver, regardless of time
        // scale.
        yield return new WaitForSecondsRealtime(1f);

        CastSkillOver();
    }

    void ClearMark()
    {
        // Walks the list backwards and returns each mark to the pool, then empties the list for
        // the next cast.
        for (int i = markList.Count; i > 0; i--) {
            GameObject go = markList[i - 1];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(go);
        }
        markList.Clear();
    }
}
