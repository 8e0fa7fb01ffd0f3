/*
 * Drives a hero's ultimate skill from button press to cleanup. StartCastSpell puts the skill into
 * cooldown and starts CastSpellCouroutine. That coroutine makes the hero immune, waits for
 * activation, turns on the cinematic, spotlight and effects, then triggers the spell animation and
 * SlowMotionInstant. ExecuteSkill charges energy and begins the skill, and FinishCastSpell
 * reverses the cinematic, spotlight, slow motion and immunity. The skill instance is loaded in the
 * battle scene and destroyed when the battle ends.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Casts this hero's ultimate skill. The cooldown starts at once, then the cast waits for its turn,
/// turns on the cinematic and spotlight, and plays the spell animation in stopped time.
/// FinishCastSpell undoes the cinematic, spotlight, stopped time and damage immunity.
/// </summary>
public class HeroSpellCaster : AbstracterCharacterSpellCaster, IAttributeContainerReference<Character>, IDeath
{
    #region Public attributes
    public GameObject spellAuraFX;
    public GameObject spellFocusFx;
    public float chargeTime = 1f;
    public bool controlCinematic = true;
    #endregion
    
    #region Protected attributes
    protected FocusPropCinematic focusPropCinematic;
    protected bool isCameraFocused;
    protected bool isFinalAnimationFinished;
    
    protected Hero hero;
    protected UltimateSkill skill;
    protected Animator anim;
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    
    protected DamagableHeroLogic damagable;
    #endregion
    
    #region Static attributes
    public static event System.Action<Hero, UltimateSkill> OnHeroCastSkillBegin;
    public static event System.Action<Hero, UltimateSkill> OnHeroCastSkillFinished;
    #endregion
        
    //Register battle events, destroy player skill instance when battle is over (memory management issue)
    protected virtual void OnEnable()
    {
        // The events are static and keep a reference to this component, so each subscription here
        // is undone in OnDisable; a disabled caster then gets no clicks or battle-over calls.
        BattleButtonSkill.OnSkillButtonClicked += Handle_OnSkilButtonClicked;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
    }

    protected virtual void OnDisable()
    {
        BattleButtonSkill.OnSkillButtonClicked -= Handle_OnSkilButtonClicked;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;

        if (skill != null && skill.IsActivated)
        {
            skill.CastSkillOver();
        }
    }

    /// <summary>
    /// Ends a running skill first, then destroys its GameObject and clears the field. With skill
    /// null, later clicks are ignored and OnDeath does nothing.
    /// </summary>
    private void BattleController_OnBattleOver(int arg1, bool arg2)
    {
        if (skill != null && skill.IsActivated)
        {
            skill.CastSkillOver();
        }

        if (skill != null && skill.gameObject != null)
        {
            Destroy(skill.gameObject);
        }
        skill = null;
    }

    private void Handle_OnSkilButtonClicked()
    {
        // Every enabled caster gets the same click, so only the one whose hero is the current
        // player's current hero, and whose skill has loaded, starts a cast.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero == hero && skill != null)
        {
            StartCastSpell(0);
        }
    }
    
    protected override void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        damagable = GetComponent<DamagableHeroLogic>();
        focusPropCinematic = GetComponent<FocusPropCinematic>();
    }

    #region IAttributeContainerReference implementation
    public virtual UltimateSkill CurrentSkill
    {
        get
        {
            return skill;
        }
    }

    /// <summary>
    /// _skill must not be null, and hero should already be set through SetClassInstance, otherwise
    /// SetOwner receives null.
    /// </summary>
    public void SetSkill(UltimateSkill _skill)
    {
        skill = _skill;
        skill.SetOwner(hero);
        skill.delegateOnSkillQteFinished = OnQTEFinished;
    }

    #endregion

    #region HeroSpellCaster implementation
    public override void StartCastSpell(int spellID = 0)
    {
        if (CurrentSkill != null)
        {
            // Cooldown begins when the cast is requested, before the queued cast has started;
            // energy is charged later, in ExecuteSkill.
            CurrentSkill.EnterCooldown();
        }
        isFinalAnimationFinished = false;
        // StartCoroutine runs the coroutine at once up to its first yield, so the hero is already
        // immune to damage when OnHeroCastSkillBegin is raised below.
        StartCoroutine(CastSpellCouroutine());    
        if (OnHeroCastSkillBegin != null)
        {
            OnHeroCastSkillBegin(hero, skill);
        }
    }

    protected virtual IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;

        //Quene the hero into the casting queue in case of multiple hero casting at the same time
        yield return new WaitUntil(() => { return isActivated; });
        
        if (controlCinematic)
        {
            SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
        }
        
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;

        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }

        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }

        // WaitForSeconds counts scaled time, so multiplying by Time.timeScale keeps the real wait
        // at chargeTime: with chargeTime 1 and timeScale 0.5 it waits 0.5 scaled seconds, which is
        // one real second.
        yield return new WaitForSeconds(chargeTime * Time.timeScale);
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(skill.spellAnimId, 1, true));

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
    }
    
    public override void ExecuteSkill()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(skill.EnergyCost);
        skill.CastSkillBegan(gameObject, transform.position);
    }

    public override void FinishCastSpell()
    {
        if (controlCinematic)
        {
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }
        
        if (anim != null)
        {
            anim.speed = 1;
        }
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = false;
        damagable.isDamagable = true;
        // The finish event is raised last, so listeners see the cinematic, spotlight, slow motion
        // and immunity already restored.
        if (OnHeroCastSkillFinished != null)
        {
            OnHeroCastSkillFinished(hero, skill);
        }
    }
    
    #endregion




    #region Customized spell/skill implementation479

    /// <summary>
    /// Empty hook that the skill calls through delegateOnSkillQteFinished; subclasses override it
    /// to react to that callback.
    /// </summary>
    protected virtual void OnQTEFinished(UltimateSkill _skill)
    {
       
    }
    #endregion



    #region IAttributeContainerReference<Hero> Impl

    public void SetClassInstance(Character data)
    {
        // The cast throws InvalidCastException if data is not a Hero. Outside the battle scene no
        // skill is loaded, so clicks are ignored.
        hero = (Hero)data;
        hero.MyGameObject = gameObject;

        if (GlobalGameController.currentScene == "BattleScene")
        {
            StartCoroutine(InitUltimateSkill());
        }
    }

    private IEnumerator InitUltimateSkill()
    {
        // Loading waits until the current player's hero sequence holds this hero; the skill id and
        // level then come from the hero's own ultimate skill data.
        yield return new WaitUntil(() => { return Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(hero); });
        HeroSkilData skillData = hero.GetUltimateSkill();
        skill =(UltimateSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance(skillData.id, transform, skillData.level);
        
        if (skill != null)
        {
            skill.SetOwner(hero);
            skill.delegateOnSkillQteFinished = OnQTEFinished;
        }
    }

    public void ForceSetSkill(string skillId, int level)
    {
        StartCoroutine(InitUltimateSkill(skillId, level));
    }

    private IEnumerator InitUltimateSkill(string skillId, int skillLevel)
    {
        if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(hero))
        {
            yield return new WaitUntil(() => { return Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(hero); });
        }

        HeroSkilData skillData = hero.GetUltimateSkill();
        skill = (UltimateSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance(skillId, transform, skillLevel);

        if (skill != null)
        {
            skill.SetOwner(hero);
            skill.delegateOnSkillQteFinished = OnQTEFinished;
        }
    }
    public virtual Character GetClassInstance()
    {
        return hero;
    }

    #endregion

    #region IDeath implementation
    public void OnDeath(int deadWay = 0, bool random = true)
    {
        if (skill != null && skill.IsActivated)
        {
            skill.OnHeroDead(hero);
        }
    }

    public void OnDisappear()
    {

    }
    #endregion
}
