/*
 * Builds up stacks of an attack and ball-speed bonus for every hero in the player's sequence, one
 * stack for each timeThreshold seconds in which no hero takes damage, up to five stacks. Each hero
 * hit drops one stack. Start launches a coroutine on the BattleController that advances a shared
 * timer and calls AddStack, and subscribes to DamagableHeroLogic.OnHeroDamaged, whose handler
 * calls RemoveStack and restarts the timer. AddStack and RemoveStack keep one pair of
 * AttributeModifier objects, rescale their values to the stack level, and drive an aura particle
 * effect under the ship's hero stand point. End stops the coroutine and unhooks the event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TalentPassive_Alien_BoostWhenNoHeroDamaged : TalentPassive, IStackable
{
    public bool IsStackable { get; set; }
    public int StackLevel { get; set; }
    public int MaxStackLevel { get; set; }

    private float timer;
    private bool isActive;
    private Coroutine checkHeroDamagedCoroutine;
    private int timeThreshold = 20;
    private float attackModValuePerStack = 1f;
    private float speedModValuePerStack = 10f;
    private BattleEffect.BasicParam effectParam;
    private GameObject fx_aura_prefab;
    private ParticleSystem fx_aura_instance;
    private string fx_aura_prefab_path = GlobalGameAssetManager.GetResourcePath("Particle_HeroBoost_1", PrefabsGenre.Particles);
    private AttributeModifier attackMod;
    private AttributeModifier ballMaxSpeedMod;

    public TalentPassive_Alien_BoostWhenNoHeroDamaged(Talent.SerializedData _data) : base()
    {
        this.data = _data;
        if (!int.TryParse(this.data.param_1, out this.timeThreshold)) this.timeThreshold = 20;
        if (!float.TryParse(this.data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.attackModValuePerStack)) this.attackModValuePerStack = 1f;
        if (!float.TryParse(this.data.param_3, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.speedModValuePerStack)) this.speedModValuePerStack = 10f;
        this.effectParam = new BattleEffect.BasicParam()
        {
            initDegree = 1f,
            duration = 999999f
        };
        // The same two modifier objects are reused for every hero and every stack level. Only
        // their value changes.
        this.attackMod = new AttributeModifier(attackModValuePerStack, AttributeModifierAlgorithmType.Addition);
        this.ballMaxSpeedMod = new AttributeModifier(speedModValuePerStack, AttributeModifierAlgorithmType.Addition);

        this.StackLevel = 0;
        this.MaxStackLevel = 5;
        this.IsStackable = true;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(),
                this.timeThreshold, this.attackModValuePerStack, this.speedModValuePerStack);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (this.isActivated)
        {
            return;
        }

        base.Start(hero);

        this.checkHeroDamagedCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(CheckHeroDamagedCoroutine());

        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }

    void DamagableHeroLogic_OnHeroDamaged(Hero arg1, CalculatedDamageData arg2)
    {
        // A hit removes a stack only when the timer has been running. Two hits in one frame cost
        // one stack, because the first hit resets the timer to 0.
        if (timer > 0)
        {
            RemoveStack(1);
        }
        // Restarting at 0 means the full threshold must pass again before the next stack.
        timer = 0f;
    }

    IEnumerator CheckHeroDamagedCoroutine()
    {
        this.isActive = true;

        yield return new WaitUntil(() =>
        {
            if (this.isActive)
            {
                // With a threshold of 20, a stack is gained after 20 seconds of scaled time
                // without a hero hit.
                if (this.timer < this.timeThreshold)
                {
                    this.timer += Time.deltaTime;
                }
                else
                {
                    NormalBounceLogic.additionalStrenghMultiplier = 1.5f;
                    AddStack(1);

                    // The timer restarts slightly above 0, so a hit right after a stack is gained
                    // still removes one.
                    this.timer = 0.01f;
                }
                return false;
            }
            else
            {
                return true;
            }
        });

        // End stops this coroutine before the wait sees isActive cleared, and resets this itself.
        NormalBounceLogic.additionalStrenghMultiplier = 1f;
    }

    public override void End(Hero hero)
    {
        if (!this.isActivated)
        {
            return;
        }

        base.End(hero);

        this.isActive = false;
        if (this.checkHeroDamagedCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(this.checkHeroDamagedCoroutine);
            this.checkHeroDamagedCoroutine = null;
        }
        NormalBounceLogic.additionalStrenghMultiplier = 1f;
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }


    public void AddStack(int level = 1)
    {
        if (this.StackLevel < this.MaxStackLevel)
        {
            // The level argument is not used: each call adds exactly one stack, and calls at
            // MaxStackLevel do nothing.
            this.StackLevel += 1;

            if (this.StackLevel == 1)
            {
                // The aura prefab is loaded and instantiated only on the first stack, then kept
                // for later stacks.
                if (this.fx_aura_prefab == null)
                {
                    this.fx_aura_prefab = Resources.Load<GameObject>(this.fx_aura_prefab_path);
                }
                if (this.fx_aura_instance == null && this.fx_aura_prefab != null)
                {
                    var mainFX = GameObject.Instantiate(this.fx_aura_prefab);
                    mainFX.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroStandPoint);
                    mainFX.transform.localPosition = Vector3.zero;
                    this.fx_aura_instance = mainFX.GetComponent<ParticleSystem>();
                }

                if (this.fx_aura_instance != null)
                {
                    this.fx_aura_instance.Play();
                }
            }

            if (this.fx_aura_instance != null)
            {
                var emmision = this.fx_aura_instance.emission;
                var rate = emmision.rate;
                // Emission rate and spin scale with the stack count, e.g. 3 stacks give a rate of
                // 15 and a rotation speed of 270.
                rate.constantMax = StackLevel * 5;
                emmision.rate = rate;
                AutoRotate rotator = this.fx_aura_instance.GetComponent<AutoRotate>();
                if (rotator != null)
                {
                    rotator.rotateSpeed = this.StackLevel * 90;
                }
            }

            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                HeroLogic heroLogic = hero.MyGameObject.GetComponent<HeroLogic>();

                // Modifier values are totals, not increments. With 1 attack and 10 speed per
                // stack, level 3 sets them to 3 and 30.
                this.attackMod.value = this.attackModValuePerStack * this.StackLevel;
                this.ballMaxSpeedMod.value = this.speedModValuePerStack * this.StackLevel;
                hero.GetAttribute(AttributeType.ATK).AddModifier(attackMod);
                if (heroLogic != null && heroLogic.MyBall != null)
                {
                    heroLogic.MyBall.GetComponent<PinballPhysicalLogic>().MaxSpeedAttribute.AddModifier(this.ballMaxSpeedMod);
                }
            }
        }
    }

    public void RemoveStack(int level = 1)
    {
        if (this.StackLevel > 0)
        {
            this.StackLevel -= 1;

            // At zero stacks, the bounce strength bonus set by the coroutine is dropped and the
            // aura stops.
            if (this.StackLevel == 0)
            {
                NormalBounceLogic.additionalStrenghMultiplier = 1f;

                if (this.fx_aura_instance != null)
                {
                    this.fx_aura_instance.Stop();
                }
            }

            if (this.fx_aura_instance != null)
            {
                var emmision = this.fx_aura_instance.emission;
                var rate = emmision.rate;
                rate.constantMax = StackLevel * 5;
                emmision.rate = rate;
                AutoRotate rotator = this.fx_aura_instance.GetComponent<AutoRotate>();
                if (rotator != null)
                {
                    rotator.rotateSpeed = this.StackLevel * 90;
                }
            }

            foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                HeroLogic heroLogic = hero.MyGameObject.GetComponent<HeroLogic>();
                this.attackMod.value = this.attackModValuePerStack * this.StackLevel;
                this.ballMaxSpeedMod.value = this.speedModValuePerStack * this.StackLevel;

                // While stacks remain, the shared modifiers are only rescaled. They are removed
                // from attack and ball speed only when the level reaches 0.
                if (this.StackLevel > 0)
                {
                    hero.GetAttribute(AttributeType.ATK).AddModifier(attackMod);
                }
                else
                {
                    hero.GetAttribute(AttributeType.ATK).RemoveModifier(attackMod);
                }
                if (heroLogic != null && heroLogic.MyBall != null)
                {
                    if (this.StackLevel > 0)
                    {
                        heroLogic.MyBall.GetComponent<PinballPhysicalLogic>().MaxSpeedAttribute.AddModifier(this.ballMaxSpeedMod);
                    }
                    else
                    {
                        heroLogic.MyBall.GetComponent<PinballPhysicalLogic>().MaxSpeedAttribute.RemoveModifier(this.ballMaxSpeedMod);
                    }
                }
            }
        }
    }

    public void ClearStack()
    {
        // Sets the level to 0 at once and removes both modifiers from each hero and each ball.
        this.StackLevel = 0;
        foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            HeroLogic heroLogic = hero.MyGameObject.GetComponent<HeroLogic>();
            if (hero != null)
            {
                hero.GetAttribute(AttributeType.ATK).RemoveModifier(attackMod);
            }
            if (heroLogic != null && heroLogic.MyBall != null)
            {
                heroLogic.MyBall.GetComponent<PinballPhysicalLogic>().MaxSpeedAttribute.RemoveModifier(this.ballMaxSpeedMod);
            }

            if (this.fx_aura_instance != null)
            {
                this.fx_aura_instance.Stop();
            }
        }
    }
}
