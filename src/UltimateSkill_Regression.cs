/*
 * Runs a timed sweep over the stage's living enemies. CastSkillBegan marks the skill as in QTE and
 * sets up the petrify effect. SkillCoroutine then slows time, drops a ground VFX and visits each
 * enemy in turn, with a real-time gap that shrinks as it goes. Enemies already exorcised, or
 * picked by a level-based chance, get RegressTarget started on them, which regresses or time-stops
 * them and marks them exorcised. After the sweep, slow motion stops, the QTE ends, the skill waits
 * Duration, expands the VFX and closes with CastSkillOver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class UltimateSkill_Regression : UltimateSkill
{
    [Header("Regression")]
    public GameObject fx_regressionPrefab;
    private BattleEffect.BasicParam exorciseEffectParam;
    private BattleEffect.BasicParam petrifyEffectParam;
    public GameObject soulDrain_prefab;

    [Header("VFX")]
    public RectTransform vfx;
    private Vector3 vfx_initScale;

    [Header("SFX")]
    public AudioClip sfx_smash;
    public AudioClip sfx_regression;
    private AudioSource m_audio;

    public float regression_interval = 0.2f;

    [Header("Petrify")]

    public int petrifyEffect_duration_base = 3;
    public int petrifyEffect_duration_growth = 1;

    [Header("Apply to Non-Seal Enemy")]
    public int nonsealed_level = 3;
    public int nonsealed_chance_base = 40;
    public int nonsealed_chance_growth = 20;

    [Header("Soul Drain")]
    public int soulDrain_level = 5;
    public int soulDrain_hp = 3;


    public float vfx_drop_duration = 0.2f;
    public float vfx_expand_duration = 0.2f;
    public int vfx_expand_maxScale = 10;

    public float regression_delay = 0.5f;

    /// <summary>
    /// Zero below nonsealed_level, then grows linearly from there; with the defaults at level 5 it
    /// is 40 + (5 - 3) * 20 = 80.
    /// </summary>
    private int nonsealed_chance
    {
        get
        {
            if (level < nonsealed_level)
            {
                return 0;
            }

            return nonsealed_chance_base + (level - nonsealed_level) * nonsealed_chance_growth;
        }
    }

    /// <summary>
    /// Caches the VFX scale so each cast restarts from it, and hides the VFX until the drop
    /// animation shows it.
    /// </summary>
    private void Awake()
    {
        vfx_initScale = vfx.transform.localScale;
        vfx.gameObject.SetActive(false);

        m_audio = GetComponent<AudioSource>();
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);

        inQte = true;

        petrifyEffectParam.initDegree = 1f;
        // Grows by the growth value for each level above 1; the defaults at level 4 give 3 + 3 * 1
        // = 6.
        petrifyEffectParam.duration = petrifyEffect_duration_base + (level - 1) * petrifyEffect_duration_growth;
    }

    protected override IEnumerator SkillCoroutine()
    {
        // The waits below use real time, so slow motion does not stretch them; StopSlowMotion
        // after the loop ends the slow motion.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 1e+13f);

        yield return StartCoroutine(VFX_Drop_Animation());

        yield return new WaitForSecondsRealtime(0.5f);

        LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;

        float interval = regression_interval;

        // The gap shrinks by 10% each step while it is above 0.05 (0.2, 0.18, 0.162 and so on) and
        // ends at or just under 0.05.
        float interval_decay = 0.9f;
        float interval_min = 0.05f;

        // Count is read again on each pass, so the list can change during the real-time waits.
        for (int i = 0; i < stage.alivedZombies.Count; i++)
        {
            GameObject enemy = stage.alivedZombies[i];

            if (enemy == null || !enemy.activeSelf)
            {
                continue;
            }

            int chanceToApplyToNonsealZombie = nonsealed_chance;

            IEffectable effectable = enemy.GetComponent<IEffectable>();

            if (effectable != null)
            {
                // Already exorcised enemies always qualify. The int Range excludes its upper
                // bound, so the roll runs from 0 to 100; a chance of 80 passes on 81 of the 101
                // values, and a chance of 0 never rolls.
                if (effectable.ContainsEffect(BattleEffectName.exorcised)
                    || 
                    chanceToApplyToNonsealZombie > 0 && Random.Range(0, 101) <= chanceToApplyToNonsealZombie)
                {
                    StartCoroutine(RegressTarget(enemy, effectable));
                }
                // The wait and the decay happen for every enemy that has IEffectable, whether or
                // not it was picked.
                yield return new WaitForSecondsRealtime(interval);

                if (interval > interval_min)
                {
                    interval *= interval_decay;
                }                
            }
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        FinishQTE();

        yield return new WaitForSeconds(Duration);

        yield return StartCoroutine(VFX_Expand_Animation());

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();

        // Hides the VFX however the skill ends.
        vfx.gameObject.SetActive(false);
    }

    private IEnumerator RegressTarget(GameObject enemy, IEffectable effectable)
    {
        Vector3 vfxPos = enemy.transform.position;
        vfxPos.y += 0.1f;

        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_regressionPrefab,
            vfxPos,
            fx_regressionPrefab.transform.rotation,
            SingleInstance<BattleController>.Instance.CurrentStage.transform);

        IRegression regression = enemy.GetComponent<IRegression>();

        // A regressable enemy is stunned for 3 seconds while the paralysis animation plays, then
        // regressed by one after regression_delay; any other enemy instead gets a timestop effect
        // built from the petrify parameters.
        if (regression != null && regression.CanRegress())
        {
            ExecuteEvents.Execute<IFaintable>(enemy, null, (x, y) =>
            {
                x.EnterFaint(3f);
            });

            ExecuteEvents.Execute<CharacterAnimLogic>(enemy, null, (x, y) =>
            {
                x.OnAnimFaint(FaintAnimWay.paralysis);
            });

            yield return new WaitForSecondsRealtime(regression_delay);

            // If the enemy is gone or inactive after the wait, the coroutine ends here, so the
            // exorcise effect, soul drain and sound below are skipped.
            if (regression == null || enemy == null || !enemy.activeSelf)
            {
                yield break;
            }

            regression.Regress(1);
        }

        else
        {
            BattleEffect timestopEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.timestop, petrifyEffectParam, owner);

            effectable.Add(timestopEffect, false);
        }

        // While this effect is present, later sweeps pick the enemy without a roll.
        BattleEffect exorciseEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.exorcised, exorciseEffectParam, owner);
        effectable.Add(exorciseEffect, false);

        if (level >= soulDrain_level)
        {
            DrainHpFromTarget(enemy);
        }

        AudioManager.PlayAudio(m_audio, sfx_regression, false);
    }

    /// <summary>
    /// Only targets whose IEvolvable tier is 1 or lower drop soul; the pooled prefab spawns at the
    /// target's physics top and is told to drop soulDrain_hp.
    /// </summary>
    private void DrainHpFromTarget(GameObject target)
    {
        IEvolvable evolvable = target.GetComponent<IEvolvable>();

        if (evolvable != null && evolvable.Tier <= 1)
        {
            Vector3 originPos = ObjectPhysicScale.GetGameObjectPhysicTop(target);
            GameObject hp = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(soulDrain_prefab,
                originPos,
                soulDrain_prefab.transform.rotation,
                SingleInstance<BattleController>.Instance.CurrentStage.transform);

            if (hp != null)
            {
                IDroppable droppable = hp.GetComponent<IDroppable>();
                droppable.OnDrop(soulDrain_hp);
            }
        }
    }

    private IEnumerator VFX_Drop_Animation()
    {
        yield return new WaitForSecondsRealtime(0.5f);

        vfx.SetParent(null);

        // The VFX lands 16 units toward -z from the stage position, just above the ground, after
        // falling straight down from 30 units higher.
        Vector3 destination = new Vector3(0f, 0.01f, -16f + SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z);
        Vector3 startPosition = destination;
        startPosition.y += 30f;

        vfx.localScale = vfx_initScale;

        vfx.position = startPosition;

        vfx.localRotation = Quaternion.Euler(90f, 180f, 0f);

        vfx.gameObject.SetActive(true);

        float timer = vfx_drop_duration;
        // Unscaled time keeps the fall at its set length under slow motion; with a 0.2 duration,
        // after 0.1 seconds the factor is 0.5 and the VFX is 15 units above its destination. If
        // the skill deactivates, the loop stops and the position snaps to the destination.
        while (IsActivated && timer > 0f)
        {
            timer -= Time.unscaledDeltaTime;
            vfx.position = Vector3.Lerp(startPosition, destination, 1f - timer / vfx_drop_duration);
            yield return null;
        }

        vfx.position = destination;

        // Sound and camera shake play only if the skill is still active after the fall.
        if (IsActivated)
        {
            AudioManager.PlayAudio(m_audio, sfx_smash, false);

            SingleInstance<PinballUtility>.Instance.CameraShake(1f, 1f, 60f, 1, true);
        }

        yield return new WaitForSecondsRealtime(0.5f);
    }

    private IEnumerator VFX_Expand_Animation()
    {
        Vector3 targetScale = vfx_initScale * vfx_expand_maxScale;

        // Uses scaled time, since slow motion has ended by now. The factor is taken before the
        // timer drops, so the first frame shows the initial scale; the defaults grow it to ten
        // times that.
        float timer = vfx_expand_duration;
        while (IsActivated && timer > 0f)
        {
            vfx.localScale = Vector3.Lerp(vfx_initScale, targetScale, 1f - timer / vfx_expand_duration);
            timer -= Time.deltaTime;
            yield return null;
        }

        vfx.gameObject.SetActive(false);
    }
}
