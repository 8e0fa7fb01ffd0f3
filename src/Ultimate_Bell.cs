/*
 * Runs the bell ultimate as a placement step. CastSkillBegan slows time and drops a placeholder
 * ring, then SkillCoroutine shows the hint and polls touch input every frame. CheckPlayerInput
 * moves the placeholder to a ground point that GetValidSpawnPosition has pulled inside the stage
 * and clear of obstacles. Releasing the touch after any valid point calls FinishQTE, which closes
 * the hint and removes the placeholder. SpawnBell builds a bell at a given position with
 * level-scaled health, owner and stage id, and ActivateBell switches it on with a level-scaled
 * stimulation radius. CastSkillOver ends slow motion and clears the placement state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 所有固定布局序列出现的铃铛，都被称为建筑（buildings）。
/// </summary>
public class Ultimate_Bell : UltimateSkill
{
    [Header("Prefabs")]
    public GameObject bell_prefab;
    public GameObject bell_placeHolder_prefab;
    public GameObject ui_hint_prefab;
    
    
    protected UISkillHintPointView ui_hint_point_instance;

    protected GameObject bell_instance;

    /// <summary>
    /// Holds where the placeholder sits and where a bell would go, and keeps the last valid point
    /// while the finger is over an invalid spot.
    /// </summary>
    protected Vector3 spawnBellPosition;
    /// <summary>
    /// Set once any touch yields a valid point; a release only finishes placement, and SpawnBell
    /// only builds a bell, when this is true.
    /// </summary>
    protected bool hasValidPosition = false;
    protected Vector3 lastValidPos;

    protected GameObject bell_placeholder_instance;

    [Header("Parameters")]
    public float bell_selfDamageMultplier = 0.03f;
    public float bell_baseRadius = 6.0f;
    public float bell_radiusIncrement = 2.0f;
    public int bell_baseHp = 700;
    public int bell_hpIncrement = 100;

    public float bell_stimulation_interval = 1f;

    public float bell_spawnPosition_Radius = 1f;
    
    public bool onlyOneBellExist = true;

    protected float spawnPosMargin = 0.5f;

    private float Bell_Radius
    {
        get
        {
            // Grows linearly with skill level; for example, level 3 gives 6 + 2 × 2 = 10.
            return bell_baseRadius + (level - 1) * bell_radiusIncrement;
        }
    }
    protected virtual float Bell_PlaceHolder_Radius
    {
        get
        {
            // Subclasses can override this to show a placeholder whose size differs from the real
            // stimulation radius.
            return Bell_Radius;
        }
    }
    public int Bell_Hp
    {
        get
        {
            // For example, level 3 gives 700 + 2 × 100 = 900 max HP.
            return bell_baseHp + (level - 1) * bell_hpIncrement;
        }
    }

    public GameObject BellInstance
    {
        get
        {
            return bell_instance;
        }
    }

    public Vector3 SpawnBellPosition
    {
        get
        {
            return spawnBellPosition;
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        // A second cast while the skill is already running is ignored.
        if (isActive)
            return;

        base.CastSkillBegan(target, position);

        // The slow motion started here is undone by StopSlowMotion in CastSkillOver.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e13f);
        hasValidPosition = false;
        if (bell_placeholder_instance == null)
        {
            // Until the player touches the ground, the placeholder waits 20 units from the stage's
            // position along Vector3.back.
            spawnBellPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + 20 * Vector3.back;
            bell_placeholder_instance = Instantiate(bell_placeHolder_prefab, spawnBellPosition, bell_placeHolder_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            // The first child is scaled to the diameter, so a radius of 10 gives a scale of 20 on
            // each axis.
            bell_placeholder_instance.transform.GetChild(0).localScale = Vector3.one * Bell_PlaceHolder_Radius * 2f;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        inQte = true;
        // The hint coroutine is started on the BattleController rather than on this component.
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        yield return null;
        // Polls the current touch once per frame and ends the wait as soon as inQte has been
        // cleared.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
                return true;

            CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition,
                SingleInstance<InputController>.Instance.CurrentTouchID,
                SingleInstance<InputController>.Instance.CurTouchPhase);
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
                    ui_hint_point_instance.ShowUIHint();
            }
        }
        yield return 0;
    }

    public override void CastSkillOver()
    {
        if (!isActive)
            return;

        base.CastSkillOver();

        // Resetting here stops a point from a finished cast from letting the next release, or
        // SpawnBell, go through before a new point is picked.
        hasValidPosition = false;
        ClearMark();
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
    }

    public void ClearMark()
    {
        if (bell_placeholder_instance != null)
            Destroy(bell_placeholder_instance);
    }

    private void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (!inQte)
            return;

        // Only the first touch steers placement, and both Began and Moved update the target.
        if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
        {
            RaycastHit hit;
            Ray ray = Camera.main.ScreenPointToRay(position);
            // Casts up to 100 units against the ground layer only, so a touch that misses the
            // ground leaves the target unchanged.
            if (Physics.Raycast(ray, out hit, 100f, GlobalSettings.groundLayer))
            {
                lastValidPos = hit.point;
                // The point is flattened to height zero before the distance and sphere checks.
                lastValidPos.y = 0;
                var offset = lastValidPos - SingleInstance<BattleController>.Instance.ShipStim.transform.position;
                offset.Normalize();
                if (GetValidSpawnPosition(ref lastValidPos, offset))
                {
                    hasValidPosition = true;
                    spawnBellPosition = lastValidPos;
                }
                // The placeholder follows spawnBellPosition, so it stays on the last valid point
                // when the current one fails.
                if (bell_placeholder_instance != null)
                    bell_placeholder_instance.transform.position = spawnBellPosition;
            }
        }

        else if (touchID == 0 && phase == TouchPhase.Ended)
        {
            // Releasing without ever finding a valid point leaves placement running.
            if (hasValidPosition)
                FinishQTE();
        }
    }

    /// <summary>
    /// Walks from the clamped point back toward the ship one unit per step, since dir points from
    /// ship to touch. It writes the first clear spot into position, or returns false and leaves
    /// position untouched once the walk comes within about 2.24 units of the ship (squared distance
    /// 5). Example: if a point 6 units out fails twice, it ends 4 units out when that spot is
    /// clear.
    /// </summary>
    private bool GetValidSpawnPosition(ref Vector3 position, Vector3 dir)
    {
        var Border = SingleInstance<BattleController>.Instance.CurrentStage.MainZone;
        var offset = dir;
        bool findPos = false;
        float step = 1f;

        Vector3 ret = position;
        // Set in valid main area
        Rect2D.ClampVector3(ref ret, Border, spawnPosMargin);
        while (!findPos)
        {
            if ((ret - SingleInstance<BattleController>.Instance.ShipStim.transform.position).sqrMagnitude < 5f)
                break;
            // A spot counts as clear only when a sphere of bell_spawnPosition_Radius overlaps
            // nothing on the unwalkable or destructable layers.
            if (!Physics.CheckSphere(ret, bell_spawnPosition_Radius, GlobalSettings.unwalkableLayer | GlobalSettings.destructable))
            {
                findPos = true;
                position = ret;
                break;
            }

            ret -= offset * step;
        }

        return findPos;
    }

    protected override void FinishQTE()
    {
        base.FinishQTE();
        if (ui_hint_point_instance != null)
            ui_hint_point_instance.Close();

        ClearMark();
    }


    public void SpawnBell(Vector3 position)
    {
        if (!hasValidPosition)
            return;

        // With onlyOneBellExist set, the previous bell is sent OnDeath before its reference is
        // replaced.
        if (bell_instance != null && onlyOneBellExist)
            ExecuteEvents.Execute<IDeath>(bell_instance, null, ((x, y) => x.OnDeath(0,true)));

        bell_instance = Instantiate(bell_prefab, position, bell_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);

        bell_instance.tag = GlobalSettings.tag_player;

        // DecorateBell runs before health, stage id and owner are set.
        DecorateBell(bell_instance);

        bell_instance.GetComponent<RingLogic>().selfDamageRatioOfMaxHp = bell_selfDamageMultplier;

        // ExecuteEvents calls the handler on every component of the bell that implements the
        // interface.
        ExecuteEvents.Execute<IHealth>(bell_instance, null, ((x, y) => x.MaxHP = Bell_Hp));

        ExecuteEvents.Execute<ILevelID>(bell_instance, null, ((x, y) => x.LevelID = SingleInstance<BattleController>.Instance.CurrentStageId));

        ExecuteEvents.Execute<IHasOwner<Character>>(bell_instance, null, ((x, y) => x.SetOwner(owner)));
    }

    /// <summary>
    /// Change the ring tag, add renderer effect, ect.
    /// </summary>
    /// <param name="bell"></param>
    protected virtual void DecorateBell(GameObject bell)
    {

    }
    
    public virtual void ActivateBell()
    {
        if (bell_instance == null) return;

        ExecuteEvents.Execute<IActive>(bell_instance, null, ((x, y) => x.SetActive(true)));

        StimulatorLogic stimAffect;
        stimAffect = bell_instance.GetComponent<StimulatorLogic>();
        if (stimAffect)
        {
            // The stimulation uses the real Bell_Radius, not the placeholder radius.
            stimAffect.broadcastStimulateRadius = Bell_Radius;
            stimAffect.broadcastStimulateInterval = bell_stimulation_interval;
            stimAffect.Activate();
        }

        BellAnimLogic bellAnim;
        bellAnim = bell_instance.GetComponent<BellAnimLogic>();
        if (bellAnim)
        {
            // Plays the bell animation as a hit with no ball, at the bell's own position.
            bellAnim.OnBallHit(null, bell_instance.transform.position);
        }
    }
}
