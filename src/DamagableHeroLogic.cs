/*
 * Runs the hero's health during battle. A hit passes through these gates in order: death and
 * battle-state checks, the health floor, shield stacks, fatal-damage callbacks, then the hit-point
 * change. Each outcome is announced through static events and a floating number. SetClassInstance
 * must run before any hit, death or revive, because all of them read the hero it stores. Start
 * builds the glow mod that the invulnerability coroutine and ExitInvulnerable share, so
 * invulnerability can only be entered after Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(InfoQueue))]
public class DamagableHeroLogic : DamagableLogic, IAttributeContainerReference<Character>, IInvulnerable
{
    /// <summary>
    /// One entry in the shared static fatal-damage list. Its callback returns true to stop
    /// lower-priority entries from running.
    /// </summary>
    public class BeforeSufferFatalDamageCallback
    {
        public int priority;
        public BeforeSufferFatalDamageDelegate callback;
    }
    public delegate bool BeforeSufferFatalDamageDelegate(Hero hero,GameObject damageSource);

    public Shield shield;
    protected Hero hero;

    public static event System.Action<Hero, CalculatedDamageData> OnHeroDamaged;
    public static event System.Action<Hero, int> OnHeroHealed;
    public static event System.Action<Hero> OnHeroDead;
    public static event System.Action<Hero> OnHeroRevive;
    public static float minHitAnimationThresholdMultiplier = 0.01f;

    /// <summary>
    /// The list is static, so every hero instance uses the same entries. OnApplyDamage re-sorts it
    /// by priority on each fatal hit.
    /// </summary>
    public static List<BeforeSufferFatalDamageCallback> BeforeHeroSufferFatalDamageCallbackList = new List<BeforeSufferFatalDamageCallback>();

    public string[] dialog_Dead = {
        "Ugggghhhhhhllhlhlhlhl",
        "Oh nooooooo!!!!",
        "Ahhhhhhhh!!!"
    };

    protected InfoQueue infoQueue;
    protected EffectableObjectColorMod invulnerable_colorMod;

    public const int FatalDamagePriority_SuperHigh = 15;
    public const int FatalDamagePriority_High = 10;
    public const int FatalDamagePriority_Mid = 5;
    public const int FatalDamagePriority_Low = 1;

    private bool isInvulnerable;

    /// <summary>
    /// Leftover invulnerability is cleared here, together with its glow, so the hero is damagable
    /// again when it is re-enabled.
    /// </summary>
    protected override void OnEnable()
    {
        Hero.OnHeroLevelup += Hero_OnHeroLevelup;
        isDamagable = true;

        if(isInvulnerable)
        {
            ExitInvulnerable();
        }
    }

    protected override void OnDisable()
    {
        Hero.OnHeroLevelup -= Hero_OnHeroLevelup;
    }

    protected override void Start()
    {
        base.Start();

        infoQueue = GetComponentInChildren<InfoQueue>();

        invulnerable_colorMod = new EffectableObjectColorMod();
        invulnerable_colorMod.name = "hero_invulnerable_colorMod";
        invulnerable_colorMod.changeMain = false;
        invulnerable_colorMod.changeAdditive = true;
        invulnerable_colorMod.rim = new RimProperty(true, new Color(1f, 0.8f, 0.1f), 3f);
    }

    /// <summary>
    /// Takes the maximum from the Hp attribute and starts the hero at full health.
    /// </summary>
    public void SetClassInstance(Character data)
    {
        hero = (Hero)data;
        hero.MyGameObject = gameObject;

        maxHitPoint = hero.GetAttribute(AttributeType.Hp).CurrentIntValue;

        hitPoint = maxHitPoint;
    }

    public virtual Character GetClassInstance()
    {
        return hero;
    }

    public override void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
    {
        // A hit does nothing while the hero is dead, shielded by the invulnerable flag, in
        // immortal mode, or outside the inStage battle state.
        if (isDead || !isDamagable || isInvulnerable || SingleInstance<BattleController>.Instance.isImmortal ||
            SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage)
            return;

        // The health floor cuts the damage so hit points stop exactly at the floor. With max 1000,
        // floor 0.2, hp 500 and damage 400, the hit is cut to 300 and hp ends at 200. If hp is
        // already at or below 200, the hit is dropped entirely.
        if(lockHealthThreshold > 0f && hitPoint - damageData.damage <= maxHitPoint * lockHealthThreshold)
        {
            if(hitPoint > (maxHitPoint * lockHealthThreshold))
            {
                damageData.damage = (int)(hitPoint - lockHealthThreshold * maxHitPoint);
            }
            else
            {
                return;
            }
        }

        // Shield damage absprtion
        if (shield != null && shield.StackLevel > 0)
        {
            // Each hit removes one stack. The hit is absorbed completely while any stacks remain.
            // The hit that removes the last stack clears the field and still deals damage.
            shield.RemoveStack();
            if (shield.StackLevel > 0) return;
            shield = null;
        }

        // Fatal damage process
        if(damageData.damage >= hitPoint)
        {
            // Callbacks are sorted in descending priority, so a SuperHigh (15) entry runs before a
            // Low (1) entry. The first callback that returns true ends the loop.
            BeforeHeroSufferFatalDamageCallbackList.Sort((c1, c2)=> c2.priority.CompareTo(c1.priority));
            for(int i=0;i<BeforeHeroSufferFatalDamageCallbackList.Count;i++)
            {
                bool result = BeforeHeroSufferFatalDamageCallbackList[i].callback(hero,damageData.source);
                if (result) break;
            }
        }
        
        // Only the callbacks above can have set this flag since the first check. A callback that
        // grants invulnerability therefore cancels the fatal hit.
        if(isInvulnerable)
        {
            return;
        }

        hitPoint -= damageData.damage;

        if (hitPoint <= 0)
        {
            hitPoint = 0;
            
            ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDeath());
        }

        Color damageColor = ElementRelation.damgeColorNormal;
        damageColor = ElementRelation.GetElementRelationColor(damageData.elementEffect);
        infoQueue.Enqueue(new BattleInfo(damageData.damage.ToString(), damageColor));

        // Small hits skip the shake and hit animation. With max 1000 and the 0.01 multiplier, only
        // damage of 10 or more triggers them.
        if (damageData.damage >= maxHitPoint * minHitAnimationThresholdMultiplier)
        {
            SingleInstance<PinballUtility>.Instance.CameraShake(.3f, .4f, 30);
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimHit());
        }

        if (OnHeroDamaged != null) OnHeroDamaged(hero,damageData);
    }

    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        base.OnDeath(_deadWay, random);

        // The hit points are zeroed here as well, because OnDeath can be called directly and not
        // only from OnApplyDamage.
        hitPoint = 0;
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.001f, 1e13f);
        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x, y) => x.KillAll());
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimDeath());
        hero.deaths += 1;
        Singleton<QuestPool>.Instance.advanceHeroDeathQuests(1);

        if(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.HasAvailableHero())
        {
            // The upper bound of the integer Range is exclusive, so r is always a valid index into
            // the death lines.
            int r = UnityEngine.Random.Range(0, Singleton<TextDatabase>.Instance.dialogData.hero_general_death.Length);

            Singleton<DialogManager>.Instance.HeroIconFastDialog(
                Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentOrder,
                Singleton<TextDatabase>.Instance.dialogData.hero_general_death[r],2,3);
        }

        if (OnHeroDead != null) OnHeroDead(hero);
    }


    public override void OnDisappear()
    {
        // Do nothing
    }

    public override void OnHealed(int amount)
    {
        base.OnHealed(amount);

        if (OnHeroHealed != null) OnHeroHealed(hero, amount);
    }

    public override void Revive(float revivehitPointMultiplier)
    {
        base.Revive(revivehitPointMultiplier);

        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle());
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        // The maximum is read again from the attribute, so stat changes made since the last read
        // apply to the revive.
        maxHitPoint = (int)hero.GetAttribute(AttributeType.Hp).CurrentValue;

        var tempHp = Mathf.CeilToInt(maxHitPoint * revivehitPointMultiplier);
        // Revive never lowers health. With max 1000 and a multiplier of 0.35, the hero gets at
        // least 350, or keeps more if it already had more.
        hitPoint = Mathf.Max(hitPoint,tempHp);

        if(!isActivated)
        {
            ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(true));
        }
        if (OnHeroRevive != null) OnHeroRevive(hero);
    }

    /// <summary>
    /// The new maximum comes from the hero passed by the event. Healing by the full maximum then
    /// refills health.
    /// </summary>
    private void Hero_OnHeroLevelup(Hero hero, int level)
    {
        maxHitPoint = (int)hero.GetAttribute(AttributeType.Hp).CurrentValue;
        OnHealed(maxHitPoint);
    }


    public bool Invulnerable
    {
        get { return isInvulnerable; }
    }

    /// <summary>
    /// The default time is large enough to act as indefinite until ExitInvulnerable is called. A
    /// call made while already invulnerable neither restarts nor extends the timer.
    /// </summary>
    public void EnterInvulnerable(float time = 10e7f)
    {
        if (!isInvulnerable)
        {
            isInvulnerable = true;
            currentInvulnerableTimer = time;
            StartCoroutine(InvulnerableCoroutine());
        }
    }

    private float currentInvulnerableTimer;
    /// <summary>
    /// Pulses the additive glow until the timer passes zero or the flag is cleared elsewhere, then
    /// removes the glow. GetComponent must find an IChangeColorMod.
    /// </summary>
    private System.Collections.IEnumerator InvulnerableCoroutine()
    {
        float initTime = currentInvulnerableTimer;
        
        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        changeColorMod.PushColorChange(invulnerable_colorMod);

        Color colorModAdditiveMax = new Color(0.75f, 0.7f, 0f, 1f);
        Color colorModAdditiveMin = new Color(0, 0, 0f, 1f);
        invulnerable_colorMod.additive = colorModAdditiveMax;

        float colorChangeTimeMax = 0.4f;
        float colorChangeTimeMin = 0.05f;

        float colorChangeTime = colorChangeTimeMax;
        float colorChangeTimer = colorChangeTime;
        bool isFading = true;

        yield return new WaitUntil(() =>
        {
            if (currentInvulnerableTimer < 0f || isInvulnerable == false)
            {
                return true;
            }
            else
            {
                // Fading counts the timer down from colorChangeTime to 0, taking the glow from max
                // to min. Brightening counts it back up.
                if (isFading)
                {
                    if (colorChangeTimer > 0f)
                    {
                        colorChangeTimer -= Time.deltaTime;
                    }
                    else
                    {
                        isFading = false;

                        // Each half-pulse shrinks linearly with the remaining time, from 0.4
                        // toward 0.05, so the pulse speeds up near expiry. With 10 s total and 2.5
                        // s left, a half-pulse lasts 0.1375 s.
                        colorChangeTime = Mathf.Lerp(colorChangeTimeMin, colorChangeTimeMax, currentInvulnerableTimer / initTime);
                        colorChangeTimer = 0;
                    }
                }
                else
                {
                    if (colorChangeTimer < colorChangeTime)
                    {
                        colorChangeTimer += Time.deltaTime;
                    }
                    else
                    {
                        isFading = true;
                        colorChangeTime = Mathf.Lerp(colorChangeTimeMin, colorChangeTimeMax, currentInvulnerableTimer / initTime);
                        colorChangeTimer = colorChangeTime;
                    }
                }

                invulnerable_colorMod.additive = Color.Lerp(colorModAdditiveMin, colorModAdditiveMax, colorChangeTimer / colorChangeTime);
                // The mod is pushed again every frame so the new additive colour takes effect.
                changeColorMod.PushColorChange(invulnerable_colorMod);

                currentInvulnerableTimer -= Time.deltaTime;
                return false;
            }
        }
        );

        ExitInvulnerable();
    }

    public void ExitInvulnerable()
    {
        isInvulnerable = false;
        // Removal goes by name, so the name set in Start must stay unchanged.
        ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => x.RemoveColorChange(invulnerable_colorMod.name));
    }
}
