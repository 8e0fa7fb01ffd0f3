/*
 * Lets the player place a balloon on the ground while the game is in slow motion. Casting starts
 * slow motion and puts a ground marker and a floating placeholder at a default spot behind the
 * stage centre. The skill coroutine then polls touch input every frame. Dragging the first touch
 * over the ground moves the marker and placeholder to the clamped hit point. Lifting it after at
 * least one valid hit spawns the balloon and ends the QTE, which removes the helpers, closes the
 * hint and ends the skill, stopping slow motion.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_Balloon : UltimateSkill
{
    [Header("Balloon")]
    public GameObject balloon_prefab;

    public GameObject balloon_groundMark_prefab;

    public GameObject balloon_placeholder_prefab;

    public GameObject ui_hint_prefab;

    Vector3 spawnPosition;
    /// <summary>
    /// Stays false until a touch ray hits the ground, so lifting the finger without such a hit
    /// keeps the QTE running.
    /// </summary>
    bool hasValidPosition;
    GameObject balloon_groundMark_instance;
    UISkillHintPointView ui_hint_point_instance;

    GameObject balloon_placeholder;
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.05f, 1e+13f);
            hasValidPosition = false;
            // Default spot 10 units behind the stage centre at ground height. It only places the
            // first marker and placeholder, because spawning needs a point the player chose.
            spawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10;
            spawnPosition.y = 0.1f;
            if (balloon_groundMark_instance == null)
            {
                // FinishQTE destroys the mark but does not clear this field. Unity's null
                // comparison treats a destroyed object as null, so the next cast creates a new
                // mark.
                balloon_groundMark_instance = Object.Instantiate(balloon_groundMark_prefab, spawnPosition, balloon_groundMark_prefab.transform.rotation);
            }
            // The placeholder hovers 4.5 units above the marker. CheckPlayerInput later moves it
            // sideways and keeps this height.
            balloon_placeholder = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(balloon_placeholder_prefab, spawnPosition + Vector3.up * 4.5f, balloon_placeholder_prefab.transform.rotation);
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        inQte = true;
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        
        yield return null;
        // Polls input once per frame until FinishQTE clears inQte.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true;
            }
            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_hint_prefab != null)
        {
            ui_hint_point_instance = Instantiate(ui_hint_prefab).GetComponent<UISkillHintPointView>();
            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.MySkill = this;
                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);
                    // Players who have passed the skill tutorial see the hint 2.5 real seconds
                    // later, after any cinematic.
                    if (ui_hint_point_instance.HasPlayerPassedSkillTutorial)
                    {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                    ui_hint_point_instance.ShowUIHint();
                }
            }
        }
        yield return null;
    }

    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        }
    }

    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            // Only touch 0 steers placement. Began and Moved both update it, so a tap with no
            // movement still picks a point.
            if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
            {
                Ray ray = Camera.main.ScreenPointToRay(position);

                if (Physics.Raycast(ray, out RaycastHit hitInfo, 100f, GlobalSettings.groundLayer))
                {
                    hasValidPosition = true;
                    spawnPosition = hitInfo.point;
                    spawnPosition.y = 0.1f;
                    // Keeps the point inside the stage's MainZone, so the balloon cannot be placed
                    // outside the play area.
                    Rect2D.ClampVector3(ref spawnPosition, SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 0.5f);
                    if (balloon_groundMark_instance != null)
                    {
                        balloon_groundMark_instance.transform.position = spawnPosition;
                    }
                    if (balloon_placeholder != null)
                    {
                        Vector3 v = spawnPosition;
                        // Only x and z follow the finger; the placeholder keeps its hover height.
                        v.y = balloon_placeholder.transform.position.y;
                        balloon_placeholder.transform.position = v;
                    }
                }
            }
            if (touchID == 0 && phase == TouchPhase.Ended)
            {
                if (hasValidPosition)
                {
                    // The balloon spawns before FinishQTE runs, because FinishQTE ends the skill
                    // through CastSkillOver.
                    SpawnBalloon(spawnPosition);
                    FinishQTE();
                }
            }
        }
    }

    protected override void FinishQTE()
    {
        // The guard stops a second Ended touch or call from tearing everything down twice.
        if (inQte)
        {
            base.FinishQTE();
            if (balloon_groundMark_instance != null)
            {
                Object.Destroy(balloon_groundMark_instance);
            }
            if (balloon_placeholder != null)
            {
                // Returned to the pool rather than destroyed, because it was spawned from the
                // pool.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(balloon_placeholder);
            }
            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.Close();
            }
            CastSkillOver();
        }
    }

    void SpawnBalloon(Vector3 pos)
    {
        if (balloon_prefab != null)
        {
            Vector3 tmp = balloon_prefab.transform.position;
            // The balloon takes its height from the prefab and ignores the ground height of the
            // chosen point.
            pos.y = tmp.y;
            GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(balloon_prefab, pos, balloon_prefab.transform.rotation);
            Balloon ball = go.GetComponent<Balloon>();
            // The level is copied before activation, so the balloon starts with the skill's
            // current level.
            ball.level = level;
            ExecuteEvents.Execute(go, null, (IHasOwner<Character> x, BaseEventData y) => x.SetOwner(owner));
            ExecuteEvents.Execute(go, null, (IActive x, BaseEventData y) => x.SetActive(true));
        }
    }
}
