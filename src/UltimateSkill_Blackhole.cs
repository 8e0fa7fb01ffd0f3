/*
 * Drives a black hole skill whose position the player picks. Casting starts slow motion, shows a
 * ground marker at a default spot when player input is enabled, and loads and caches the black
 * hole prefab. The skill coroutine then runs a QTE that polls the first touch each frame and moves
 * the marker within the stage. Lifting the touch after a valid ground hit ends the QTE and clears
 * the marker and hint. The public SpawnBlackhole takes a position and creates the black hole,
 * configured with the multipliers that the Level setter stores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_Blackhole : UltimateSkill
{
    [Header("Blackhole")]
    public string blackhole_prefab_path = GlobalGameAssetManager.GetResourcePath("item_blackhole", PrefabsGenre.Items);

    public string blackhole_groundMark_path = GlobalGameAssetManager.GetResourcePath("Particle_Blackhole_Mark", PrefabsGenre.Particles);

    public string ui_hint_point = GlobalGameAssetManager.GetResourcePath("ui_skill_hint_bell", PrefabsGenre.UI);

    [Header("Level 1-5")]
    public float baseAttackMultiplier;

    public float attackMultiplierIncreasePerLevel;

    public float baseMagicMultiplier;

    public float magicMultiplierIncreasePerLevel;

    [Header("Level 3-5")]
    public float baseZombieSwapRatio;

    public float zombieSwapRatioPerLevel;

    [Header("Level 5")]
    public float minimizeDuration;

    /// <summary>
    /// When this is false, no marker or hint appears, and the QTE loop only waits for inQte to be
    /// cleared.
    /// </summary>
    [HideInInspector]
    public bool enablePlayerInput = true;

    protected float calculatedAttackMultiplier;
    protected float calculatedMagicMultiplier;
    protected float calculatedZombieSwapRatio;

    Vector3 spawnPosition;
    bool hasValidPosition;
    GameObject blackhole_groundMark_instance;
    UISkillHintPointView ui_hint_point_instance;
    GameObject blackhole_prefab;
    GameObject blackholeGO;

    public Vector3 SpawnPosition
    {
        get
        {
            return spawnPosition;
        }
        set
        {
            spawnPosition = value;
        }
    }

    public GameObject BlackHoleInstance
    {
        get
        {
            return blackholeGO;
        }
    }

    public override bool InCooldown
    {
        get
        {
            // While any black hole exists the skill counts as cooling down, however long ago it
            // was last used.
            if (BlackholeLogic.blackholeExists)
            {
                return true;
            }
            return Time.time - lastUseSpellTime < Cooldown;
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // Grows linearly from level 1. For example, a base of 1 with a step of 0.5 gives 1 +
            // 0.5 × 2 = 2 at level 3.
            calculatedAttackMultiplier = baseAttackMultiplier + attackMultiplierIncreasePerLevel * (value - 1);
            calculatedMagicMultiplier = baseMagicMultiplier + magicMultiplierIncreasePerLevel * (value - 1);
            if (value >= 3)
            {
                // The swap ratio counts from level 3: level 3 gets the base ratio, level 5 gets
                // the base plus two steps, and lower levels get 0.
                calculatedZombieSwapRatio = baseZombieSwapRatio + zombieSwapRatioPerLevel * (value - 3);
            }
            else
            {
                calculatedZombieSwapRatio = 0;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);
            SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0f, 1e+13f);
            hasValidPosition = false;
            spawnPosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10;
            spawnPosition.y = 0.1f;
            if (enablePlayerInput && blackhole_groundMark_instance == null)
            {
                // Created only for player-driven placement. FinishQTE destroys it, and the null
                // check then creates a fresh one on the next cast.
                blackhole_groundMark_instance = GlobalGameAssetManager.LoadAndInstantiate(blackhole_groundMark_path, spawnPosition);
            }
            if (blackhole_prefab == null)
            {
                // Loaded on the first cast and kept for later casts.
                blackhole_prefab = Resources.Load<GameObject>(blackhole_prefab_path);
            }
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        inQte = true;
        if (enablePlayerInput)
        {
            spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        }
        yield return null;
        // Polls every frame until inQte is false. With input disabled it reads no input and just
        // waits.
        yield return new WaitUntil(() =>
        {
            if (!inQte)
            {
                return true;
            }
            if (enablePlayerInput)
            {
                CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);
            }
            return false;
        });
    }

    protected override IEnumerator SkillHintCoroutine()
    { 
        // This hint does not wait for cinematics before it appears.
        if (!string.IsNullOrEmpty(ui_hint_point))
        {
            ui_hint_point_instance = GlobalGameAssetManager.LoadAndInstantiate(ui_hint_point).GetComponent<UISkillHintPointView>();
            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.MySkill = this;
                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    if (ui_hint_point_instance.HasPlayerPassedSkillTutorial)
                    {
                        // This lasts 2.5 real seconds whatever the time scale.
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                    ui_hint_point_instance.ShowUIHint();
                }
            }
        }
        yield return null;
    }

    public void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (inQte)
        {
            if (touchID == 0 && (phase == TouchPhase.Moved || phase == TouchPhase.Began))
            {
                Ray ray = Camera.main.ScreenPointToRay(position);

                // A ground hit within 100 units moves the point, which is flattened to y 0.1 and
                // clamped to the stage's MainZone.
                if (Physics.Raycast(ray, out RaycastHit hitInfo, 100f, GlobalSettings.groundLayer))
                {
                    hasValidPosition = true;
                    spawnPosition = hitInfo.point;
                    spawnPosition.y = 0.1f;
                    Rect2D.ClampVector3(ref spawnPosition, SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 0.5f);
                    if (blackhole_groundMark_instance != null)
                    {
                        blackhole_groundMark_instance.transform.position = spawnPosition;
                    }
                }
            }
            if (touchID == 0 && phase == TouchPhase.Ended)
            {
                // Ending the touch without any valid ground hit leaves the QTE running.
                if (hasValidPosition)
                {
                    FinishQTE();
                }
            }
        }
    }

    protected override void FinishQTE()
    {
        // Only clears the marker and hint here. The black hole itself is created through
        // SpawnBlackhole.
        if (inQte)
        {
            base.FinishQTE();
            if (blackhole_groundMark_instance != null)
            {
                Object.Destroy(blackhole_groundMark_instance);
            }
            if (ui_hint_point_instance != null)
            {
                ui_hint_point_instance.Close();
            }
        }
    }

    /// <summary>
    /// Does nothing while the prefab is not loaded, as before the first cast.
    /// </summary>
    public void SpawnBlackhole(Vector3 pos)
    {
        if (blackhole_prefab != null)
        {
            blackholeGO = Object.Instantiate(blackhole_prefab, pos, blackhole_prefab.transform.rotation);
            ExecuteEvents.Execute(blackholeGO, null, (IHasOwner<Character> x, BaseEventData y) => x.SetOwner(owner));
            ExecuteEvents.Execute(blackholeGO, null, (IActive x, BaseEventData y) => x.SetActive(true));
            BlackholeLogic blackholeLogic = blackholeGO.GetComponent<BlackholeLogic>();
            // All settings are written before setTimer and beginEffect, so the effect starts with
            // this level's values.
            blackholeLogic.duration = Duration;
            blackholeLogic.damageMultiplierForPlayerAttack = calculatedAttackMultiplier;
            blackholeLogic.damageMultiplierForPlayerMagic = calculatedMagicMultiplier;
            // Below level 3 the swap ratio keeps the prefab's own value.
            if (Level >= 3)
            {
                blackholeLogic.swapZombieRatio = calculatedZombieSwapRatio;
            }
            if (Level >= 5)
            {
                blackholeLogic.minimizeZombiesOnComplete = true;
                blackholeLogic.minimizeDuration = minimizeDuration;
            }
            blackholeGO.GetComponent<BlackholeLogic>().setTimer();
            blackholeGO.GetComponent<BlackholeLogic>().beginEffect();
        }
    }
}
