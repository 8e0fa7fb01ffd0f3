/*
 * Calls down lightning on the stage's living enemies when cast, and again after every
 * calculatedHitsRequired enemy hits by the main ball while the skill lasts. CastSkillBegan
 * attaches a VFX to the hero's ball, subscribes OnBallHitObject to the main ball and fires the
 * first strike. SkillCoroutine keeps the VFX on the ball until Duration runs out and then calls
 * CastSkillOver, which removes the VFX and unsubscribes. Each strike rolls once per enemy, one
 * enemy per frame, and a hit enemy is stunned, damaged and, from level 3, made to dance. The
 * chance and damage scale with Level, and at level 5 with the activation count.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class UltimateSkill_TerribleTerribleLuck : UltimateSkill
{
    [Header("Level 1-5")]
    public GameObject fx_ballAttachment;
    public GameObject fx_lightning_prefab;
    private BattleEffect.BasicParam shockEffect_param;
    public float durationPerLevel;
    public int baseHitsRequired;
    public int hitsPerLevel;
    public float baseChanceForLightningStrike;
    public float chanceForLightningStrikePerLevel;
    public float baseDamageScaling;
    public float damageScalingPerLevel;

    [Header("Level 3-5")]
    public float baseStunDuration;
    public float stunDurationPerLevel;


    [Header("Level 5")]
    public float chanceIncreasePerActivation;
    public float damageIncreasePerActivation;

    protected GameObject fxAttachment_Instance;
    private PinballGameLogic mainBall;
    protected CalculatedDamageData calculatedDamageData;

    /// <summary>
    /// Damage is (base + perLevel * (Level - 1)) * element attack. At level 5 it also scales per
    /// activation. For example, base 1, per level 0.5, element attack 10, increase 0.1 and 2 activations
    /// give 3 * 10 * 1.2 = 36.
    /// </summary>
    protected float calculatedDamagePerStrike
    {
        get
        {
            if (Level >= 5)
            {
                return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue
                    * (1f + damageIncreasePerActivation * currentActivations);
            }

            return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) * owner.GetAttribute(CharacterAttributeName.ElementAttack).CurrentValue;
        }
    }

    /// <summary>
    /// Compared against Random.Range(0f, 1f), so it is a fraction. For example, base 0.3 and 0.05
    /// per level give 0.4 at level 3; at level 5, with 0.02 per activation and 3 activations, it is
    /// 0.3 + 0.2 + 0.06 = 0.56.
    /// </summary>
    protected float calculatedChancePerStrike
    {
        get
        {
            if (Level >= 5)
            {
                return (baseChanceForLightningStrike + chanceForLightningStrikePerLevel * (Level - 1) + chanceIncreasePerActivation * currentActivations);
            }
            
            return baseChanceForLightningStrike + chanceForLightningStrikePerLevel * (Level - 1);
        }
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }

        // The derived values are computed when Level is assigned. For example, a base of 10 hits
        // and 2 per level give 14 at level 3; stun is 0 below level 3 and base + perLevel * (Level
        // - 3) from level 3 on.
        set
        {
            base.Level = value;

            calculatedHitsRequired = baseHitsRequired + hitsPerLevel * (value - 1);

            calculatedSkillDuration = Duration + durationPerLevel * (value - 1);

            if (value >= 3)
            {
                calculatedStunDuration = baseStunDuration + stunDurationPerLevel * (value - 3);
            }

            else
            {
                calculatedStunDuration = 0f;
            }
        }
    }

    /// <summary>
    /// Adds durationPerLevel for each level above 1 to the base duration; SkillCoroutine counts
    /// down from this value.
    /// </summary>
    public override float Duration
    {
        get
        {
            return base.Duration + (durationPerLevel * (Level - 1));
        }
    }

    protected int currentActivations;
    protected int calculatedHitsRequired;
    protected float calculatedSkillDuration;
    protected int currentHits;
    protected float calculatedStunDuration;
    public float hitstunTime = 0.25f;

    public void setDamage()
    {
        // Truncated to an int and captured once per strike wave, so the wave uses the activation
        // count at that moment.
        calculatedDamageData.damage = (int)calculatedDamagePerStrike;
        calculatedDamageData.source = owner.MyGameObject;

    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        fxAttachment_Instance = GameObject.Instantiate(fx_ballAttachment, Vector3.zero, fx_ballAttachment.transform.rotation);


        mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;

        base.CastSkillBegan(target, position);

        currentHits = 0;
        SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject += OnBallHitObject;
        callDownLightningStrike();
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        timer = Duration;

        yield return new WaitUntil(() =>
        {
            // Counts down in scaled time, moving the VFX onto mainBall each frame until the timer
            // passes below zero.
            if (timer < 0)
            {
                return true;
            }
            if (fxAttachment_Instance != null && mainBall != null)
            {
                fxAttachment_Instance.transform.position = mainBall.transform.position;
            }

            timer -= Time.deltaTime;

            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        // Returns early when the skill is already inactive, so the VFX is destroyed and the
        // handler removed only once.
        if (!isActive)
        {
            return;
        }

        base.CastSkillOver();

        if (fxAttachment_Instance != null)
        {
            GameObject.Destroy(fxAttachment_Instance);
            fxAttachment_Instance = null;
        }

        SingleInstance<BattleController>.Instance.MainBall.delegateOnBallHitObject -= OnBallHitObject;
    }

    public void callDownLightningStrike()
    {
        // The count rises before strikeAllZombies reads the chance and damage, so the cast's own
        // first strike already counts as one activation.
        currentActivations++;

        StartCoroutine(strikeAllZombies());

    }

    private IEnumerator strikeAllZombies()
    {
        setDamage();

        float currentChance = calculatedChancePerStrike;

        // One enemy is rolled per frame; Count is read again on each pass, and null or inactive
        // entries are skipped.
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; i++)
        {
            if (UnityEngine.Random.Range(0f, 1f) <= currentChance && 
                SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i] != null && 
                SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].activeSelf)
            {
                StartCoroutine(SpawnLightning(SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i]));
            }

            yield return null;
        }
    }

    private IEnumerator SpawnLightning(GameObject zombie)
    {

        //Spawn lightning flash with random color.
        Vector3 startPos = zombie.transform.position;
        startPos.y = 0.1f;
        GameObject fx_lightning = Instantiate(fx_lightning_prefab, startPos, fx_lightning_prefab.transform.rotation);
        if (fx_lightning != null)
        {
            IHealth health = zombie.GetComponent<IHealth>();

            var psm = fx_lightning.GetComponent<ParticleSystem>().main;
            ParticleSystem.MinMaxGradient psmmg = new ParticleSystem.MinMaxGradient();
            psmmg.color = Random.ColorHSV();
            psm.startColor = psmmg;

            if (!health.IsDead)
            {
                //Remove the dance effect if possible.
                BattleEffect temp = zombie.GetComponent<IEffectable>().GetEffect(BattleEffectName.dance);
                if (temp != null)
                {
                    temp.Die();
                }

                //Hitstun effect here after removing the dance effect.
                ExecuteEvents.Execute<IFaintable>(zombie, null, (x, y) =>
                {
                    x.EnterHitRecovery(hitstunTime, HitDegree.mid, HitAnimWay.normal);
                });

                ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) =>
                {
                    x.OnApplyDamage(calculatedDamageData, true);
                });

                // A scaled wait of hitstunTime lets the hit reaction play, and the enemy is
                // checked for death again afterwards.
                yield return new WaitForSeconds(hitstunTime);

                if (!health.IsDead && Level >= 3) //Dance for a while
                {
                    //Start shock dance effect here.
                    BattleEffect shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.dance, shockEffect_param, owner);
                    // The pooled effect's duration is overwritten with the level-based stun time.
                    shockEffect.param.duration = calculatedStunDuration;
                    ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) =>
                    {
                        x.Add(shockEffect);
                    });                    
                }

            }
        }
    }

    private void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position,  bool isDirectShoot)
    {
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer))
        {
            currentHits++;

            // Fires on every multiple of calculatedHitsRequired; with 14 it strikes on hits 14, 28
            // and so on. currentHits is reset when a cast begins.
            if (currentHits % calculatedHitsRequired == 0)
            {
                callDownLightningStrike();
            }
        }
    }
}
