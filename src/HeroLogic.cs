/*
 * Drives a hero through a battle. SetClassInstance takes the hero data and applies the player's
 * card modifiers. In the battle scene it also spawns the ball, picks up the power-up, equips the
 * costume and sets health. Coroutines attach the ball modifier and passive skills once the
 * player's hero sequence contains this hero. Battle and cannon events move the hero between the
 * ship's stand point and prepare point, play its animations and clean up skills, ball and power-up
 * at battle end. While on the ship, Update grants one energy at a time, with an interval shaped by
 * combo count and time since the ball's last hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class HeroLogic : AbstractCharacterLogic, IAttributeContainerReference<Character>, IElemental, IDeath, IRevive
{

    protected Hero hero;
    protected PinballGameLogic pinball;
    protected MoveToAnimation moveAnimation;

    protected PowerUp m_Powerup;
    protected List<SkillLogic> passiveSkills;

    [Header("Buff Fx")]
    public Transform buffFxGroup;
    public float enterShipTime = 0.2f;
    /// <summary>
    /// Radius, in local units, of the ring on which ArrangeBuffFx places buff effects.
    /// </summary>
    protected float buffFxDistance = 0.75f;

    /// <summary>
    /// Seconds since the ball's last hit. Under 8 keeps normal speed, under 15 uses the mid
    /// multiplier, under 30 the slow one, and 30 or more the stop one. Multipliers lengthen the
    /// interval, so larger values mean slower refill.
    /// </summary>
    private const float ENERGY_REFILL_THRESHOLD_SLOW = 30f;
    private const float ENERGY_REFILL_THRESHOLD_MID = 15f;
    private const float ENERGY_REFILL_THRESHOLD_NORMAL = 8f;

    private const float ENERGY_REFILL_MULTIPLIER_STOP = 3f;
    private const float ENERGY_REFILL_MULTIPLIER_SLOW = 2f;
    private const float ENERGY_REFILL_MULTIPLIER_MID = 1.5f;
    private const float ENERGY_REFILL_MULTIPLIER_NORMAL = 1f;

    /// <summary>
    /// Every 30 combo adds 0.1 to the refill rate, counting at most 5 steps, so combo adds at most
    /// 0.5 to the rate.
    /// </summary>
    private const int ENERGY_REFILL_COMBO_TRESHOLD = 30;
    private const float ENERGY_REFILL_COMBO_MODIFIER = 0.1f;
    private const float ENERGY_REFILL_COMBO_MAX = 5f;

    /// <summary>
    /// Seconds between energy refills. It starts at 99, so almost no refill happens until the
    /// battle-scene setup in SetClassInstance derives it from the EnergyRefill attribute.
    /// </summary>
    protected float refillEnergyInterval = 99f;
    /// <summary>
    /// Time of the last refill, also reset by EnterShip so the wait restarts each time the hero
    /// arrives.
    /// </summary>
    protected float lastRefillEnergyTime = 0;

    [Header("SFX")]
    public AudioClip switchInSound;
    public AudioClip switchOutSound;
    /// <summary>
    /// Stays off until the battle begins, so ship moves made before that play no switch sounds.
    /// </summary>
    private bool playSwitchingSounds;

    public PowerupMetaData powerupData;

    public override string CharacterName
    {
        get
        {
            if (hero == null)
                return "Hero Unknown";

            return hero.Name;
        }
    }

    public PowerUp MyPowerup { get { return m_Powerup; } }

    public Hero MyHero
    {
        get
        {
            return hero;
        }
    }

    #region MONO_FUNCTIONS-------------------------------------------------------------------------------------
    void OnEnable()
    {
        // Every event subscribed here is removed in OnDisable, so a disabled hero receives no
        // battle or cannon events.
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        BattleController.OnStageStart += GameController_OnLevelStart;
        BattleController.OnStageFinished += GameController_OnLevelFinished;
        BattleController.OnBattleOver += BattleController_OnBattleOver;
        BattleController.OnEnterNextStage += BattleController_OnEnterNextStage;
        CannonLogic.OnCannonStartAiming += CannonLogic_OnCannonStartAiming;
        HeroFeverManager.OnEnterFever += HeroFeverManager_OnEnterFever;        

        m_Audio = GetComponent<AudioSource>();
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        BattleController.OnStageStart -= GameController_OnLevelStart;
        BattleController.OnStageFinished -= GameController_OnLevelFinished;
        BattleController.OnBattleOver -= BattleController_OnBattleOver;
        BattleController.OnEnterNextStage -= BattleController_OnEnterNextStage;
        CannonLogic.OnCannonStartAiming -= CannonLogic_OnCannonStartAiming;
        HeroFeverManager.OnEnterFever -= HeroFeverManager_OnEnterFever;        

        // hero is null until SetClassInstance runs, so there may be nothing to clear.
        if (hero != null)
            hero.ClearAttributeModifier();
    }

    protected virtual void Awake()
    {
        moveAnimation = GetComponent<MoveToAnimation>();
        m_Effectable = GetComponent<EffectableObject>();
    }

    void Start()
    {
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer == null)
            Debug.LogError("Failed to find currentplayer");
    }

    void Update()
    {
        // Refill runs only while the hero is on the ship and time is neither slowed nor paused.
        // Each pass grants one energy and then computes the wait before the next one.
        if (onShip && Time.timeScale >= 1f && Time.time - lastRefillEnergyTime > refillEnergyInterval)
        {
            lastRefillEnergyTime = Time.time;
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(1);

            // Example: combo 75 gives floor(75 / 30) = 2 steps, under the cap of 5, so the bonus
            // is 0.2. With EnergyRefill 0.8 the interval becomes 1 / (0.8 + 0.2) = 1 second.
            float firstModifier = Mathf.FloorToInt(SingleInstance<BattleController>.Instance.comboManager.CurrentCombo / ENERGY_REFILL_COMBO_TRESHOLD);
            firstModifier = Mathf.Min(firstModifier, ENERGY_REFILL_COMBO_MAX);
            float secondModifier = ENERGY_REFILL_COMBO_MODIFIER * (firstModifier);

            refillEnergyInterval = 1f / (MyHero.Attribute_EnergyRefill.CurrentValue + secondModifier);

            if (pinball != null)
            {
                float speedmultiplier = ENERGY_REFILL_MULTIPLIER_NORMAL;

                // Example: a last hit 10 seconds ago falls between 8 and 15, so the 1-second
                // interval becomes 1.5 seconds. After 30 seconds without a hit it would be 3
                // seconds.
                float lastHitIntervalInSecond = Time.time - pinball.LastHitZombieTime;
                if (lastHitIntervalInSecond < ENERGY_REFILL_THRESHOLD_NORMAL)
                {
                }
                else if (lastHitIntervalInSecond < ENERGY_REFILL_THRESHOLD_MID)
                {
                    speedmultiplier = ENERGY_REFILL_MULTIPLIER_MID;
                }
                else if (lastHitIntervalInSecond < ENERGY_REFILL_THRESHOLD_SLOW)
                {
                    speedmultiplier = ENERGY_REFILL_MULTIPLIER_SLOW;
                }
                else
                {
                    speedmultiplier = ENERGY_REFILL_MULTIPLIER_STOP;
                }

                refillEnergyInterval *= speedmultiplier;

            }
        }
    }
    #endregion----------------------------------------------------------------------------------------------------

    public virtual PinballGameLogic MyBall
    {
        get { return pinball; }
        set { pinball = value; }
    }

    /// <summary>
    /// Set true by OnEnteredShip when the move onto the stand point finishes, and false at the
    /// start of ExitShip. Update uses it to gate energy refill.
    /// </summary>
    public bool onShip { get; set; }

    void OnEnteredShip(GameObject go)
    {
        onShip = true;

    }

    public virtual void EnterShip()
    {
        // Restarting the refill clock here means time spent off the ship does not count toward the
        // next energy.
        lastRefillEnergyTime = Time.time;

        transform.rotation = Quaternion.Euler(Vector3.up * 180f);
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroStandPoint);
        // OnEnteredShip is the completion callback, so the hero counts as on the ship only after
        // the enterShipTime move ends.
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position, 5f, Vector3.up, enterShipTime, EaseType.none, null, OnEnteredShip);

        gameObject.ExecuteEvent<IActive>((x, y) => x.SetActive(true));

        if (playSwitchingSounds)
            AudioManager.PlayAudio(m_Audio, switchInSound, false, 0.1f);
    }

    public virtual void ExitShip()
    {
        // Ends every battle effect on the hero before it moves back to the prepare point.
        if (m_Effectable != null)
            m_Effectable.KillAll();

        onShip = false;

        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint.position, 5f, Vector3.up, enterShipTime, EaseType.none, null, null);

        gameObject.ExecuteEvent<IActive>((x, y) => x.SetActive(false));

        if (playSwitchingSounds)
            AudioManager.PlayAudio(m_Audio, switchOutSound, false);

        if (MyBall != null && MyBall != null)
            MyBall.GetComponent<PinballPhysicalLogic>().ClearAttributeModifier();
    }

    public virtual void EnterPreparePoint()
    {
        gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimIdle(IdleAnimWay.normal));

        // Unlike ExitShip, this snaps the hero to the prepare point at once, with no move
        // animation.
        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        transform.localPosition = Vector3.zero;
        transform.rotation = Quaternion.Euler(Vector3.up * 180f);
    }

    public virtual void EnterPreparePointAfterSummonedInBattle()
    {
        // A hero summoned mid-battle is shown at 80% scale, flies to the prepare point over one
        // second, and has its ball moved 10 units along -z from the current stage.
        transform.localScale = Vector3.one * 0.8f;
        gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimIdle(IdleAnimWay.normal));

        transform.SetParent(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint);
        moveAnimation.MoveToAlongCurve(SingleInstance<BattleController>.Instance.Ship.heroPreparePoint.position, 7f, Vector3.up, 1f, EaseType.none, null, null);
        gameObject.ExecuteEvent<IActive>((x, y) => x.SetActive(false));

        if (pinball != null)
        {
            pinball.transform.position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 10f;
        }
    }

    public override void EnterPhase(int phase)
    {

    }

    /// <summary>
    /// Waits 2.5 seconds of scaled time, then plays the normal hit animation.
    /// </summary>
    protected virtual IEnumerator GoToNextLevel()
    {
        yield return new WaitForSeconds(2.5f);
        gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
    }

    public void FindPowerupFromManager()
    {
        // A none genre skips the lookup and leaves m_Powerup as it was.
        if (powerupData.genre == PowerUp.Genre.none) return;

        m_Powerup = SingleInstance<BattleController>.Instance.powerupManager.GetPowerupInstance(powerupData.genre);

        // Only a found instance is entered with this hero's ball and then given the tier from
        // powerupData.
        if (m_Powerup != null)
        {
            m_Powerup.OnEnter(pinball);
            m_Powerup.SetTier(powerupData.tier);
        }
    }

    public virtual void SetClassInstance(Character data)
    {
        // The explicit cast throws InvalidCastException if data is some other non-null Character
        // type.
        this.hero = (Hero)data;
        hero.MyGameObject = gameObject;

        #region SET ZOMBIE MASTERY CARD MODIFIER

        // Percentage cards multiply. A card total of 0.1 becomes a factor of 1.1, so 1000 health
        // counts as 1100. The flat cards below add their totals as plain amounts.
        hero.GetAttribute(AttributeType.Health).AddModifier(new AttributeModifier(1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroHealth), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(AttributeType.Element).AddModifier(new AttributeModifier(1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroElement), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(AttributeType.Attack).AddModifier(new AttributeModifier(1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroAttack), AttributeModifierAlgorithmType.LinearMultiplication));

        hero.GetAttribute(AttributeType.Health).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatHealth), AttributeModifierAlgorithmType.Addition));
        hero.GetAttribute(AttributeType.Element).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatElement), AttributeModifierAlgorithmType.Addition));
        hero.GetAttribute(AttributeType.Attack).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroFlatAttack), AttributeModifierAlgorithmType.Addition));

        hero.GetAttribute(AttributeType.CritChance).AddModifier(new AttributeModifier(1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroCritChance), AttributeModifierAlgorithmType.LinearMultiplication));
        hero.GetAttribute(AttributeType.CriticalMultiplier).AddModifier(new AttributeModifier(1 + Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroCritDamage), AttributeModifierAlgorithmType.LinearMultiplication));
        // Cooldown reduction is added as a plain amount, not as a 1 + x factor like crit chance
        // and crit damage.
        hero.GetAttribute(AttributeType.SkillCdReductionMultiplier).AddModifier(new AttributeModifier(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetTotalZombieCardMultiplier(ZombieData.ZombieCardType.HeroSkillCooldownReduction), AttributeModifierAlgorithmType.Addition));

        #endregion

        // Ball, passive skills, power-up, costume and refill interval are set up only in
        // BattleScene. Elsewhere only the card modifiers, hero-stone bonus and health apply.
        if (GlobalGameController.currentScene == "BattleScene")
        {
            SpawnPinballParam spawnParam = new SpawnPinballParam
            {
                name = hero.BallName,
                owner = hero
            };

            /* Pinball */
            pinball = Singleton<PinballPool>.Instance.Spawn(spawnParam).GetComponent<PinballGameLogic>();
            // The ball modifier and passive skills are attached later by coroutines, once the
            // player's hero sequence contains this hero.
            StartCoroutine(InitBallModifier(pinball));
            MyBall = pinball;

            pinball.gameObject.SetActive(false);

            StartCoroutine(InitPassiveSkills());

            powerupData = hero.powerupData;
            FindPowerupFromManager();

            /* Costumes */
            {
                CostumeHandler costumeHandler = GetComponent<CostumeHandler>();
                if (costumeHandler != null)
                {
                    StartCoroutine(costumeHandler.EquipCostume(hero.Costume));
                }
                // The first interval uses the attribute alone. Update later adds the combo bonus
                // and hit-time multiplier. Example: EnergyRefill 0.5 gives one energy every 2
                // seconds.
                refillEnergyInterval = 1f / MyHero.Attribute_EnergyRefill.CurrentValue;
            }
        }

        // Added before health is read below, so any health bonus it gives is included in MaxHP.
        hero.AddBonusAttributeFromHeroStone();

        //Setting Health
        IHealth myHealth = GetComponent<IHealth>();
        // Health starts full at the attribute's integer value. OnBattleBegan later changes MaxHP
        // only, leaving CurrentHP as set here.
        myHealth.MaxHP = hero.GetAttribute(AttributeType.Health).CurrentIntValue;
        myHealth.CurrentHP = myHealth.MaxHP;
    }

    public Character GetClassInstance()
    {
        return hero;
    }

    protected virtual IEnumerator InitBallModifier(PinballGameLogic _pinball)
    {
        // wait for CurrentPlayer to add this hero
        if (GlobalGameController.currentScene == "BattleScene")
        {
            // Outside BattleScene the modifier is attached at once without waiting.
            yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(this.hero));
        }

        HeroSkilData ballModSkillId = hero.GetBallModifierSkill();

        // The pool result is cast straight to BallModifier and created under the ball's transform.
        // A null result skips the assignment; a different skill type throws.
        BallModifier ballMod = (BallModifier)Singleton<SkillPool>.Instance.GetSkillLogicInstance(ballModSkillId.id, pinball.transform, ballModSkillId.level);
        if (ballMod != null)
        {
            ballMod.SetOwner(this.hero);
            _pinball.m_Modifier = ballMod;
        }
    }

    protected virtual IEnumerator InitPassiveSkills()
    {
        // passiveSkills stays null until both this pause and the wait for the hero sequence have
        // passed.
        yield return new WaitForSeconds(0.1f);

        // wait for CurrentPlayer to add this hero
        yield return new WaitUntil(() => Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.ContainsHero(this.hero));

        // Capacity 2 is only the initial size; more passive skills still fit.
        passiveSkills = new List<SkillLogic>(2);

        HeroSkilData[] passiveSkillIds = hero.GetPassiveSkills();
        for (int i = 0; i < passiveSkillIds.Length; i++)
        {
            // Each skill is created under the hero's transform at its own level, and null results
            // are skipped.
            SkillLogic skill = Singleton<SkillPool>.Instance.GetSkillLogicInstance(passiveSkillIds[i].id, transform, passiveSkillIds[i].level);
            if (skill != null)
            {
                skill.SetOwner(hero);
                passiveSkills.Add(skill);
            }
        }
    }

    public virtual ElementType GetElement()
    {
        return hero.Element;
    }

    public virtual void SetElement(ElementType element)
    {
        hero.Element = element;
    }

    #region BATTLE_CONTROLLER_EVENT-------------------------------------------------------------------------------------
    void BattleController_OnBattleBegan()
    {
        // Event bonuses are applied at battle start and MaxHP is re-read from Health, truncating
        // the float value. CurrentHP is not raised to match.
        EventActivity.applyCharacterAttributeBonuses(hero);

        GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(AttributeType.Health).CurrentValue;

        playSwitchingSounds = true;
    }

    protected virtual void GameController_OnLevelStart(int curLevel)
    {
        gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimIdle(IdleAnimWay.normal));
    }

    void BattleController_OnEnterNextStage(int stageID)
    {
        // The hit animation plays on every stage after the first, but not on entering the first.
        if (stageID > SingleInstance<BattleController>.Instance.FirstStageId)
            gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimHit(HitAnimWay.normal, false, false));
    }

    void CannonLogic_OnCannonStartAiming(CannonLogic cannon)
    {
        // When the cannon starts aiming, only the player's current hero moves onto the ship, and
        // only if it is not there already.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero == hero && !onShip)
            EnterShip();
    }

    void GameController_OnLevelFinished(int obj)
    {
        if (m_Effectable != null)
            m_Effectable.KillAll();
    }

    void HeroSpellCaster_OnHeroCastSkillBegin(Hero _hero, UltimateSkill skill)
    {
        if (hero == _hero && !onShip)
            EnterShip();
    }

    void HeroFeverManager_OnEnterFever(bool enterFever)
    {
        // Entering fever ends a dimish effect on the hero if it has one.
        if (enterFever && m_Effectable.ContainsEffect(BattleEffectName.dimish))
        {
            BattleEffect effect = m_Effectable.GetEffect(BattleEffectName.dimish);
            effect.Die();
        }
    }

    void BattleController_OnBattleOver(int phase, bool result)
    {
        for (int i = 0; passiveSkills != null && i < passiveSkills.Count; i++)
        {
            passiveSkills[i].gameObject.SetActive(false);
        }

        if (pinball != null)
        {
            Destroy(pinball.gameObject);
        }

        if (result)
        {
            GetComponent<HeroAnimLogic>().OnAnimCelebrate();
        }

        if (m_Powerup != null)
        {
            m_Powerup.OnExit(pinball);
        }

        if (MyBall != null)
        {
            MyBall.OnDisappear();
            MyBall.gameObject.ExecuteEvent<IActive>((x, y) => x.SetActive(false));
        }
    }

    public void OnDeath(int deadWay = 0, bool random = true)
    {
        // Death turns off only the passive skill objects that are active, and Revive turns
        // inactive ones back on.
        for (int i = 0; i < passiveSkills.Count; i++)
        {
            if (passiveSkills[i].gameObject.activeSelf)
                passiveSkills[i].gameObject.SetActive(false);
        }
    }

    public void OnDisappear() { }

    public void Revive(float reviveHPMultiplier)
    {
        for (int i = 0; i < passiveSkills.Count; i++)
        {
            if (!passiveSkills[i].gameObject.activeSelf)
                passiveSkills[i].gameObject.SetActive(true);
        }
    }
    #endregion---------------------------------------------------------------------------------------------------------

    public void AddBuffFx(GameObject fx)
    {
        if (buffFxGroup != null)
        {
            // The effect joins the ring and the ring is re-spaced. Without a group the effect is
            // destroyed instead.
            fx.transform.SetParent(buffFxGroup);
            ArrangeBuffFx();
        }
        else
        {
            Destroy(fx);
        }
    }

    public void RemoveBuffFx(string fxName)
    {
        if (buffFxGroup != null)
        {
            for (int i = buffFxGroup.childCount - 1; i >= 0; i--)
            {
                // Matches on a case-insensitive substring of the child's name, so one call can
                // remove several effects.
                if (buffFxGroup.GetChild(i).name.ContainsString(fxName, System.StringComparison.OrdinalIgnoreCase))
                {
                    Destroy(buffFxGroup.GetChild(i).gameObject);
                }
            }
            ArrangeBuffFx();
        }
    }

    void ArrangeBuffFx()
    {
        if (buffFxGroup.childCount <= 0) return;

        // Children are spread evenly around the vertical axis at buffFxDistance, so three effects
        // sit at 0, 120 and 240 degrees. Integer division makes seven effects step by 51 degrees
        // each.
        int angleInterval = 360 / buffFxGroup.childCount;
        for (int i = 0; i < buffFxGroup.childCount; i++)
        {
            Transform child = buffFxGroup.GetChild(i);
            child.localPosition = Quaternion.AngleAxis(angleInterval * i, Vector3.up) * Vector3.forward * buffFxDistance;
        }
    }
}
