/*
 * Runs a targeting phase for a meteor ultimate in the same pattern as the bomb skill. After
 * CastSkillBegan resets state, SkillCoroutine polls CheckPlayerInput each frame, and each ground
 * tap records a target point and a mark. Reaching maxMeteorAmount calls FinishQTE. SpawnMeteor
 * then drops one meteor per point from an offset start, animates it down to the point and explodes
 * it on arrival. The meteor count and the bounce flag come from the Level setter, so they keep
 * their defaults until Level is assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_Meteor : UltimateSkill
{
    /// <summary>
    /// Counts meteors that reached their target and exploded; reset to 0 on each cast.
    /// </summary>
    private int explodedMeteorIndex = 0;
    /// <summary>
    /// Set by the Level setter; holds 4 until Level is first assigned.
    /// </summary>
    private int maxMeteorAmount = 4;
    public GameObject fx_meteor_prefab;
    public GameObject ui_num_counter_prefab;
    public GameObject fx_groundMark_prefab;

    [Header("Meteor")]
    public int baseMaxMeteorAmount = 4;
    public int maxMeteorIncrementPerLevel = 1;
    public float moveDuration = 0.5f;
    /// <summary>
    /// Meteors start this far from their target point, by default 4 units left and 10 up, and
    /// travel to it over moveDuration.
    /// </summary>
    public Vector3 spawnPositionOffset = new Vector3(-4, 10, 0);
    private float delay = 0.05f;

    /// <summary>
    /// Setting Level recomputes the meteor count, with the level bonus capped at 3 steps. With the
    /// defaults, level 1 gives 4, level 2 gives 5, and level 4 or higher gives 7. Reaching maxLevel
    /// turns bounce on, and lowering Level later does not turn it off.
    /// </summary>
    public override int Level
    {
        get { return base.Level; }
        set
        {
            base.Level = value;
            maxMeteorAmount = (Mathf.Min(3, (level - 1)) * maxMeteorIncrementPerLevel) + baseMaxMeteorAmount;
            if (level >= maxLevel) {
                doMeteorBounce = true;
            }
        }
    }

    List<Vector3> spawnPositionHeap;
    List<GameObject> markList;
    GameObject mark_placeholder_instance = null;

    UISkillHintNumCounterView ui_num_counter_instance;

    /// <summary>
    /// Once set to true by the Level setter, it stays true for this instance.
    /// </summary>
    private bool doMeteorBounce = false;

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);

        if (spawnPositionHeap == null) {
            spawnPositionHeap = new List<Vector3>();
        }
        if (markList == null) {
            markList = new List<GameObject>();
        }
        // Resets the explosion count and the per-cast lists so nothing from an earlier cast
        // remains.
        explodedMeteorIndex = 0;
        spawnPositionHeap.Clear();
        markList.Clear();

        createMarkInstance();
    }

    public void createMarkInstance()
    {
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick) {
            if (mark_placeholder_instance == null) {
                mark_placeholder_instance = Instantiate(fx_groundMark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20f + Vector3.up * 0.1f, fx_groundMark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);

                ScaleParticles ps = mark_placeholder_instance.GetComponent<ScaleParticles>();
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

    /// <summary>
    /// Waits a frame, starts the hint on the BattleController, then polls input every frame until
    /// FinishQTE clears inQte.
    /// </summary>
    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        inQte = true;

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
                // The counter is sized from maxMeteorAmount as it stands when the hint starts.
                ui_num_counter_instance.ShowUI(maxMeteorAmount);

                bool disableHint = SingleInstance<BattleController>.Instance.isDisableSkillHint;
                if (!disableHint) {
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);

                    if (learnedSkill) {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }

                    // The counter is checked again because FinishQTE may close and clear it during
                    // the waits above.
                    if (ui_num_counter_instance != null) {
                        ui_num_counter_instance.ShowUIHint();
                    }
                }
            }
        }
    }

    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte) {
            if (!canInput) {
                return;
            }

            // mark spot
            if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick) {
                if (touchID == 0) {
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Began) {
                        if (mark_placeholder_instance != null) {
                            RaycastHit hit;
                            Ray ray = Camera.main.ScreenPointToRay(position);
                            if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                                // The cursor mark follows the pointer at 0.1 above the hit point;
                                // no ship-distance limit is applied here.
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

            // A position is recorded only for a new touch with ID 0 that hits the ground layer
            // within 100 units, and the raw hit point becomes the meteor's target.
            if (spawnPositionHeap.Count <= maxMeteorAmount && touchID == 0) {
                if (phase == TouchPhase.Began) {
                    RaycastHit hit;
                    Ray ray = Camera.main.ScreenPointToRay(position);
                    if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer)) {
                        spawnPositionHeap.Add(hit.point);

                        Vector3 p = hit.point;
                        // The mark sits at height 0.1, lies flat after the rotation below, and is
                        // scaled to size 3 when it has ScaleParticles.
                        p.y = 0.1f;
                        GameObject go = Instantiate(fx_groundMark_prefab, p, fx_groundMark_prefab.transform.rotation);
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
                            ui_num_counter_instance.UpdateProgress(spawnPositionHeap.Count);
                        }
                    }
                }
            }
            // The tap that brings the count to maxMeteorAmount ends the phase; with 7 meteors, the
            // seventh valid tap calls FinishQTE.
            if (spawnPositionHeap.Count >= maxMeteorAmount) {
                FinishQTE();
            }
        }
    }

    protected override void FinishQTE()
    {
        if (inQte) {
            inQte = false;

            if (ui_num_counter_instance != null) {
                ui_num_counter_instance.Close();
                // Clearing the field after Close makes the null check in SkillHintCoroutine skip
                // showing the hint on a closed counter.
                ui_num_counter_instance = null;
            }

            // Stops the main coroutine, launches SpawnMeteor on the BattleController, removes the
            // cursor and then notifies any listener.
            if (spellMainCoroutine != null) {
                SingleInstance<BattleController>.Instance.StopCoroutine(spellMainCoroutine);
            }
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnMeteor());
            destroyMarkInstance();

            if (delegateOnSkillQteFinished != null) {
                delegateOnSkillQteFinished(this);
            }
        }
    }

    /// <summary>
    /// Instantiates one meteor per recorded point, with the delay between them. Each meteor starts
    /// at its point plus spawnPositionOffset and moves down to the point.
    /// </summary>
    IEnumerator SpawnMeteor()
    {
        for (int i = 0; i < spawnPositionHeap.Count; i++) {
            Vector3 pos = spawnPositionHeap[i] + spawnPositionOffset;
            GameObject meteorGO = Instantiate(fx_meteor_prefab, pos, fx_meteor_prefab.transform.rotation);
            if (meteorGO != null) {
                Meteor meteor = meteorGO.GetComponent<Meteor>();
                // At max level, each meteor may bounce once.
                if (doMeteorBounce) {
                    meteor.maxBounceAmount = 1;
                }
                meteor.SetActive(true);
                // Passes the skill's owner to every IHasOwner<Character> handler on the meteor
                // object.
                ExecuteEvents.Execute<IHasOwner<Character>>(meteorGO, null, (x, y) => x.SetOwner(owner));

                // Adds a MoveToAnimation when the prefab lacks one, so the drop always animates.
                MoveToAnimation p = meteor.GetComponent<MoveToAnimation>();
                if (p == null) {
                    p = meteor.gameObject.AddComponent<MoveToAnimation>();
                }
                // When the move finishes, the callback counts the meteor and explodes it through
                // IBomb with argument 0.
                p.MoveTo(spawnPositionHeap[i], moveDuration, EaseType.none, null, delegate (GameObject go) {
                    explodedMeteorIndex++;
                    ExecuteEvents.Execute<IBomb>(go, null, (x, y) => x.Explode(0));
                });
            }

            yield return new WaitForSeconds(delay);
        }
        // Marks return to the pool once all meteors are launched, before the meteors land.
        ClearMark();
        // Waits in real time for the last meteor's move plus one second before ending the cast.
        yield return new WaitForSecondsRealtime(moveDuration + 1f);

        CastSkillOver();
    }

    void ClearMark()
    {
        // Walks backwards over the marks, returning each to the pool, then empties the list.
        for (int i = markList.Count; i > 0; i--) {
            GameObject go = markList[i - 1];
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(go);
        }
        markList.Clear();
    }
}
