/*
 * Turns the ball into a projectile effect after a cannon activation. An effect object follows the
 * main ball every frame until the ball hits an enemy from a ballista shot or lands, and that
 * impact then hits every enemy in a radius. Cannon activation arms a one-shot impact flag and
 * starts the follow coroutine. The impact handler consumes the flag, hides the follower, spawns
 * ground FX and queries an overlap sphere. Each enemy found gets a battle effect with a
 * level-scaled duration, bonus damage at level 3+ if it is chilled or frozen, and at level 5 bonus
 * damage plus removal of burning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_SolidProjectile : PassiveSkill
{
    [Header("Level 1-5")]
    public float baseChillFreezeDuration;
    public float chillFreezePerLevel;
    public float baseRadius;
    public float radiusPerLevel;
    public BattleEffectName effectName;
    public BattleEffect.BasicParam effectParam;
    public bool freezeIfChilled;
    public LayerMask hitLayer;

    [Header("Level 3-5")]
    public float baseDamageToChillFrozen;
    public float damageToChillFrozenPerLevel;
    /// <summary>
    /// Zero below level 3. From level 3 it scales with the owner's current Attack: a base of 1, 0.5
    /// per level, level 5 and Attack 100 give (1 + 0.5 × 2) × 100 = 200.
    /// </summary>
    protected float calculatedDamageToChillFrozen
    {
        get
        {
            if (Level >= 3)
                return (baseDamageToChillFrozen + damageToChillFrozenPerLevel * (Level - 3)) * owner.GetAttribute(AttributeType.Attack).CurrentValue;
            else
                return 0;
        }
    }

    [Header("Level 5")]
    public float bonusDamageToBurning;
    public bool removesBurningBattleEffect;

    [Header("FX and Damage")]
    public GameObject solidProjectileFXPrefab;
    public GameObject onImpactFxPrefab;

    /// <summary>
    /// we'll re-use this colliders, instead of creating garbage all the time
    /// </summary>
    private Collider[] colliderInRange;

    protected GameObject solidProjectileInstance;

    protected float calculatedChillFreezeDuration;
    protected float calculatedRadius;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            // Both values count from level 1 and are recomputed only here, so the level must be
            // assigned before impacts use them. A base of 2 with 0.5 per level gives a duration of
            // 3 at level 3.
            calculatedChillFreezeDuration = baseChillFreezeDuration + chillFreezePerLevel * (value - 1);
            calculatedRadius = baseRadius + radiusPerLevel * (value - 1);

        }
    }

    /// <summary>
    /// ballistaImpact ends the follow loop, and coroutineRunning stops a second loop from starting.
    /// canCreateImpact limits each cannon activation to one impact.
    /// </summary>
    private bool ballistaImpact;
    private bool coroutineRunning;
    private bool canCreateImpact;
    private void OnEnable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
        PinballPhysicalLogic.OnLandOnground += onLandOnGround;
        CannonLogic.OnCannonActivated += onCannonActivated;
        // The capacity limits one impact to 50 colliders on hitLayer. Any extra colliders are not
        // reported.
        colliderInRange = new Collider[50];
        if (solidProjectileInstance == null)
            createSolidProjectileInstance();
        // OnDisable leaves canCreateImpact set, so an impact still pending at disable time resumes
        // following the ball on re-enable.
        if (canCreateImpact)
            StartCoroutine(attachFXToBall());
    }

    private void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
        CannonLogic.OnCannonActivated -= onCannonActivated;
        PinballPhysicalLogic.OnLandOnground -= onLandOnGround;
        StopAllCoroutines();
        // These flags are reset here because StopAllCoroutines ends the loop before the loop can
        // clear them itself.
        coroutineRunning = false;
        ballistaImpact = false;
    }

    private void onCannonActivated(CannonLogic cl)
    {
        canCreateImpact = true;
        //pinball will get recreated when using cannon so let's update the instance
        if(!coroutineRunning)
            StartCoroutine(attachFXToBall());
        else
            Debug.Log("The coroutine for PassiveSkill_SolidProjectile is already running");

    }

    void createSolidProjectileInstance()
    {
        solidProjectileInstance = Instantiate(solidProjectileFXPrefab);
        solidProjectileInstance.SetActive(false);
    }

    void createImpactFX(Vector3 position)
    {
        // The impact effect is placed flat on the ground at y = 0.01 and rotated −90° about X.
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(onImpactFxPrefab, new Vector3(position.x,0.01f,position.z), Quaternion.Euler(new Vector3(-90, 0, 0)));
    }

    IEnumerator attachFXToBall()
    {
        coroutineRunning = true;
        // Runs once per frame. The follower is shown only while BattleController has a main ball,
        // and it is rebuilt if it was destroyed.
        while (!ballistaImpact)
        {
            if (solidProjectileInstance != null)
            {
                //position
                if (SingleInstance<BattleController>.Instance.MainBall != null)
                {
                    solidProjectileInstance.transform.position = SingleInstance<BattleController>.Instance.MainBall.transform.position;
                    solidProjectileInstance.SetActive(true);
                }
                else
                {
                    solidProjectileInstance.SetActive(false);
                }
            }
            else
                createSolidProjectileInstance();

            yield return null;
        }
        // Clears the flags so the next cannon activation can start a fresh loop.
        ballistaImpact = false;
        coroutineRunning = false;
    }

    private void onLandOnGround(PinballPhysicalLogic pinball)
    {
        bool notImportantBool = false;
        // Landing is treated as an impact with no struck object. The ref flag is a throwaway
        // because this handler never changes it.
        onBallistaImpact(pinball, null, ref notImportantBool);
    }

    private void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic)
    {
        // Only the first impact after a cannon activation counts. Later ballista hits or landings
        // are ignored until the next activation.
        if (!canCreateImpact)
            return;
        canCreateImpact = false;
        ballistaImpact = true;

        solidProjectileInstance.SetActive(false);
        createImpactFX(ppl.transform.position);

        int numberAffected = Physics.OverlapSphereNonAlloc(ppl.transform.position, calculatedRadius, colliderInRange, hitLayer);

        for (int i = 0; i < numberAffected; i++)
        {
            var target = colliderInRange[i];

            // hitLayer may include more than enemies, so only enemy-layer objects are processed.
            if (target.gameObject.HasLayer(GlobalSettings.enemyLayer))
            {
                CalculatedDamageData damageData;
                damageData = new CalculatedDamageData();

                damageData.damage = 0;

                var effObj = target.GetComponent<EffectableObject>();

                if (Level >= 3 && effObj != null)
                {

                    if (effObj.ContainsEffect(BattleEffectName.chill) || effObj.ContainsEffect(BattleEffectName.frozen))
                    {
                        damageData.source = owner.MyGameObject;
                        // The damage source is set only in this branch.
                        damageData.damage += (int)calculatedDamageToChillFrozen;
                    }

                    if (Level >= 5)
                    {
                        if (removesBurningBattleEffect)
                        {
                            if (effObj.ContainsEffect(BattleEffectName.burn))
                            {
                                damageData.damage += (int)(bonusDamageToBurning * owner.GetAttribute(AttributeType.Attack).CurrentValue);
                                effObj.Remove(BattleEffectName.burn);
                            }
                        }
                    }
                }

                if (ExecuteEvents.CanHandleEvent<IEffectable>(target.gameObject))
                {
                    if (effectName != BattleEffectName.None)
                    {
                        var effect = Singleton<BattleEffectPool>.Instance.Get(effectName, owner);
                        // With freezeIfChilled, a chill aimed at a target that is already chilled
                        // is replaced by frozen.
                        if (freezeIfChilled && effectName == BattleEffectName.chill)
                        {
                            if (effObj.ContainsEffect(BattleEffectName.chill))
                            {
                                effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, owner);
                            }
                        }

                        effect.param = this.effectParam;
                        //overwrite duration
                        effect.param.duration = calculatedChillFreezeDuration;
                        effect.Sender = owner;
                        if (effect != null)
                            ExecuteEvents.Execute<IEffectable>(target.gameObject, null, (x, y) => x.Add(effect));
                    }
                }

                // Targets with no bonus damage receive only the effect.
                if (damageData.damage > 0)
                    ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
            }
        }
    }
   
}
