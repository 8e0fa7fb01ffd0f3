/*
 * Exercises battle components in a headless engine host, one xUnit fact at a time. Each test
 * builds game objects by adding the components a prefab would carry, steps the host a number of
 * frames, then checks zombie effects, attributes, player energy, layers and controller state. The
 * constructor resets the host and builds a BattleController with a single LevelLogic stage,
 * writing non-public fields and properties through reflection so no boot or save loading is
 * needed. The helpers share that controller and stage: SpawnZombie puts zombies on the stage, and
 * the ball helpers draw their bead from the SkillPool, which each test using them calls Init on
 * first. Frame counts are read at 60 a second, as the 42 * 60 step for a 42 s timer shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Ultimate skills, ball modifiers, talents, pickups, fever and the day moments in a battle, each
/// object made of the components its prefab carries and skills built by the pools from the data
/// files.
/// </summary>
public class BattleSystemsTests : IDisposable
{
    /// <summary>
    /// The controller every test works through; its pool, combo and fever managers are components
    /// on its own object, added in the constructor.
    /// </summary>
    readonly BattleController controller;
    /// <summary>
    /// The only entry of the controller's stage list until a survival test replaces it; SpawnZombie
    /// adds zombies here and the fever stage test counts the dancers under it.
    /// </summary>
    readonly LevelLogic stage;
    /// <summary>
    /// The player component set as the game's current player, whose energy, save and hero sequence
    /// the tests fill and read.
    /// </summary>
    readonly Player player;

    public BattleSystemsTests()
    {
        // Resetting first gives each test an empty host, whatever the previous test left behind.
        EngineHost.Reset();
        // Relative file paths used by the loaders are then resolved against the test build's
        // output folder.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // The settings set the layer masks (enemyLayer, ...) the battle code tests against.
        GlobalSettings settings = new GlobalSettings();
        controller = new GameObject("BattleController").AddComponent<BattleController>();
        controller.gameObjectPool = controller.gameObject.AddComponent<GameObjectPool>();
        controller.comboManager = controller.gameObject.AddComponent<ComboManager>();
        controller.feverManager = controller.gameObject.AddComponent<HeroFeverManager>();
        stage = new GameObject("Stage").AddComponent<LevelLogic>();
        // The "stages" field is non-public, so a list holding only this stage is written through
        // reflection; SurvivalStageInBattle later overwrites its first entry.
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new List<LevelLogic> { stage });
        // The zombie modifiers of a level without extra zombie strength (all x1).
        foreach (string mod in new[] { "globalZombieHpMod", "globalZombieAttackMod", "globalZombieElemAttackMod", "globalZombieMovespeedMod" })
            typeof(BattleController).GetField(mod, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new AttributeModifier(1f, AttributeModifierAlgorithmType.LinearMultiplication));

        // The boot (saves, server) is left out: the player and the configuration files are set here.
        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // Disabling the component stops its per-frame updates while the host steps, so only the
        // parts set here take part.
        game.enabled = false;
        player = game.gameObject.AddComponent<Player>();
        // CurrentPlayer and CurrentGlobalSetting are written through reflection, so battle code
        // that reaches the player and the layer settings through the game singleton finds these.
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        typeof(GlobalGameController).GetProperty("CurrentGlobalSetting").SetValue(game, settings);
        // The skill and talent files are loaded so that SkillPool.Init and TalentPool.Init have
        // data to build from.
        LoadConfiguration("skill", SkillDatabase.path);
        LoadConfiguration("talent", TalentDatabase.path);
    }

    public void Dispose()
    {
        // xUnit makes a new instance for each test and disposes it afterwards, so this reset
        // clears the objects and singletons the test created.
        EngineHost.Reset();
    }

    static void LoadConfiguration(string key, string path)
    {
        // The leading "Assets" of the path is replaced by the data path, e.g. "Assets/Data/x.json"
        // becomes dataPath + "/Data/x.json"; the parsed JSON is stored under the key, replacing
        // any earlier entry with that key.
        Singleton<GlobalGameController>.Instance.m_Configuration.files[key] = JsonIO.ImportJsonFromFile(Application.dataPath + path.Substring("Assets".Length));
    }

    static Hero MakeHero()
    {
        Hero hero = new Hero("Knight");
        // The same hero data is used for every hero; the damage checks below multiply by the
        // Attack attribute these stats produce.
        hero.LoadData(new HeroData { id = 10003, name = "Knight", Element = ElementType.Water, BaseHighLvlHealth = 100, BaseHighLvlAttack = 50, BaseHighLvlMagic = 20 });
        return hero;
    }

    /// <summary>
    /// A zombie as the pool spawns it: the prefab's components woken together, then its data
    /// handed over and the zombie activated on the stage.
    /// </summary>
    GameObject SpawnZombie()
    {
        // Callers that need only the object discard the zombie data.
        return SpawnZombie(out Zombie zombie);
    }

    GameObject SpawnZombie(out Zombie zombie)
    {
        // Health 100000 keeps the zombie alive through the damage the tests deal, so a zombie dies
        // only by execution or at the fever end; defense 5 and speed 2 are the starting values the
        // talent and slow checks compare against.
        GameObject go = ZombiePrefab.Spawn(new ZombieData { name = "Farmer", Element = ElementType.Nature, Health = 100000, Attack = 10, Defense = 5, MovementSpeed = 2, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 }, out zombie);
        // Every component that implements IActive is switched on before AddZombie puts the zombie
        // on the stage.
        ExecuteEvents.Execute<IActive>(go, null, (x, y) => x.SetActive(true));
        stage.AddZombie(go);
        return go;
    }

    /// <summary>
    /// A ball in the air (as shot from the cannon) carrying the hero's bead, as HeroLogic.InitBallModifier attaches it.
    /// </summary>
    static PinballGameLogic BallWithChillBead(Hero hero)
    {
        // Components added to the loaded prefab stay on it, so the instance the pool makes from it
        // carries them.
        GameObject prefab = Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "BallModifier_Chill");
        // The check prevents a second call in the same test from adding a second collider and
        // chill component.
        if (prefab.GetComponent<BallModifier_Chill>() == null)
        {
            prefab.AddComponent<SphereCollider>().enabled = false;
            BallModifier_Chill chill = prefab.AddComponent<BallModifier_Chill>();
            // With hitLayer set to the enemy layer, the chill applies to zombies on that layer.
            chill.hitLayer = GlobalSettings.enemyLayer;
            chill.fx_frozen_Instance = new GameObject("fx_frozen");
            // Parenting the frozen effect under the prefab lets each instance carry its own copy.
            chill.fx_frozen_Instance.transform.SetParent(prefab.transform);
        }

        return BallWithBead(hero, "BallModifier_Chill");
    }

    /// <summary>
    /// A ball in the air carrying the bead of the skill id, whose prefab the caller has set up.
    /// </summary>
    static PinballGameLogic BallWithBead(Hero hero, string beadId)
    {
        GameObject go = new GameObject("ball");
        // The fever tests expect the ball to return to this Pinball layer once a fever ends.
        go.layer = LayerMask.NameToLayer("Pinball");
        go.tag = GlobalSettings.tag_player;
        // The ball starts at (0, 1, 1); the tests place their hit contacts at (0, 0, 0.5), in
        // front of it.
        go.transform.position = new Vector3(0f, 1f, 1f);
        // Without gravity the ball stays where it was placed, as if in flight.
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        go.AddComponent<PinballPhysicalLogic>();
        PinballGameLogic ball = go.AddComponent<PinballGameLogic>();
        // All four damage factors are 1, so the damage checks depend only on the bead and the
        // hero's stats.
        ball.damageParam = new DamageCalculator.Param(1f, 1f, 1f, 1f);
        // The bead is created at level 1 under the ball's transform; callers that need another
        // level change it afterwards, as BallWithTeleportBeacon does.
        BallModifier bead = (BallModifier)Singleton<SkillPool>.Instance.GetSkillLogicInstance(beadId, go.transform, 1);
        // The owner is the hero whose stats the bead uses, such as the Attack in the teleport
        // damage.
        bead.SetOwner(hero);
        // The ball reaches its bead through m_Modifier, and the tests call HitTarget through this
        // field.
        ball.m_Modifier = bead;
        return ball;
    }

    [Fact]
    public void DanceUltimateMakesEveryZombieDanceUntilItsDurationEnds()
    {
        Singleton<SkillPool>.Instance.Init();
        // The duration is set on the prefab before the instance is made, so the instance made at
        // level 2 starts from it.
        UltimateSkill_Dance prefabSkill = Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "UltimateSkill_Dance").AddComponent<UltimateSkill_Dance>();
        prefabSkill.duration = 1;
        Hero hero = MakeHero();
        UltimateSkill skill = (UltimateSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance("UltimateSkill_Dance", new GameObject("hero").transform, 2);
        UltimateSkill finished = null;
        // The handler records which skill reported its end, so the test can tell when the skill
        // finished.
        Action<UltimateSkill> onFinished = s => finished = s;
        UltimateSkill.OnSkillFinished += onFinished;
        try
        {
            GameObject zombie = SpawnZombie();
            // No target and the origin are passed; the test expects the dance on every zombie
            // without a target.
            skill.CastSkillBegan(null, Vector3.zero);
            // This zombie spawns after the cast, yet the checks expect it to dance as well.
            GameObject late = SpawnZombie();

            // Duration 1 grows by 2 a level: 3 s at level 2.
            Assert.True(zombie.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.dance));
            Assert.True(late.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.dance));
            // 170 frames is about 2.83 s, short of the 3 s dance, so no end yet; 20 more frames
            // reach about 3.17 s.
            EngineHost.Step(170);
            Assert.Null(finished);
            EngineHost.Step(20);
            Assert.Same(skill, finished);
            // The finished skill is no longer activated, and the cast has recorded the skill in
            // the save's learned skills.
            Assert.False(skill.IsActivated);
            Assert.Contains("UltimateSkill_Dance", player.currentSave.basicData.learnedSkills);
        }
        finally
        {
            // OnSkillFinished is static, so the handler is removed in finally to keep it from
            // outliving this test even if an assertion fails.
            UltimateSkill.OnSkillFinished -= onFinished;
        }
    }

    [Fact]
    public void ATierThreeZombieRegressedToTierTwoShowsOnlyItsTierTwoExtras()
    {
        GameObject zombie = SpawnZombie();
        ZombieLogic logic = zombie.GetComponent<ZombieLogic>();
        GameObject tier2Extra = new GameObject("tier 2 extra"), tier3Extra = new GameObject("tier 3 extra");
        // Both extras start inactive so that only the tier changes switch them on or off.
        tier2Extra.SetActive(false);
        tier3Extra.SetActive(false);
        logic.tier_2_objects = new[] { tier2Extra };
        logic.tier_3_objects = new[] { tier3Extra };
        // SetTier(3) goes to every IEvolvable component of the zombie and switches on the tier 3
        // extras.
        ExecuteEvents.Execute<IEvolvable>(zombie, null, (x, y) => x.SetTier(3));
        Assert.True(tier3Extra.activeSelf);

        // As the regression ultimate does it: one tier down.
        Assert.True(zombie.GetComponent<IRegression>().Regress(1));

        // Regress(1) from tier 3 gives 2: the tier 2 extra is on and the tier 3 extra is off
        // again.
        Assert.Equal(2, logic.Tier);
        Assert.True(tier2Extra.activeSelf);
        Assert.False(tier3Extra.activeSelf);
    }

    [Fact]
    public void AGroupLeaderWithoutAScaleOverrideGrowsByTheDefaultAfterOneWithAnOverride()
    {
        // Two leaders of a stage's groups, as ZombiePlaceholder makes them: the first with its
        // group's scale override of 2, the second with none.
        GameObject[] zombies = { SpawnZombie(), SpawnZombie() };
        // An override of 0 is the "none" case, for which the test expects the default growth.
        float[] overrideScales = { 2f, 0f };
        for (int i = 0; i < zombies.Length; i++)
        {
            // Each leader gets a body with a head-top point, as the prefab would carry.
            zombies[i].AddComponent<GenericCharacterBody>().headTop = new GameObject("head top").transform;
            // An empty aura list, so no aura objects are made.
            zombies[i].AddComponent<ZombieGroupLeader>().overrideData = new ZombieGroupLeader.OverrideData { overrideScaleMultiplier = overrideScales[i], override_auraPrefabs = new GameObject[0] };
        }
        // Both zombies come from the same spawn data, so one scale reading before the first frame
        // serves both.
        float scale = zombies[1].transform.localScale.x;

        // One frame lets the leaders apply their scale.
        EngineHost.Step(1);

        // The override leader grows by its 2 and the other by the default 1.25, e.g. 1 becomes 2
        // and 1.25.
        Assert.Equal(scale * 2f, zombies[0].transform.localScale.x, 3);
        Assert.Equal(scale * 1.25f, zombies[1].transform.localScale.x, 3);
    }

    [Fact]
    public void ChillBeadChillsTheZombieTheBallHitsAndStacksOnTheNextHit()
    {
        Singleton<SkillPool>.Instance.Init();
        Hero hero = MakeHero();
        // The hero joins the player's sequence, as a hero in the battle would be.
        player.heroSequence.AddHero(hero);
        GameObject zombie = SpawnZombie(out Zombie data);
        // The cannon the ball came from sets how long a zombie hit in the air falls (its own
        // working is not part of this test).
        GameObject cannon = new GameObject("cannon");
        cannon.SetActive(false);
        // The cannon field is non-public and is written through reflection; the cannon object
        // stays inactive.
        typeof(BattleController).GetField("cannon", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, cannon.AddComponent<CannonLogic>());
        PinballGameLogic ball = BallWithChillBead(hero);
        // One frame lets the new components start before the first hit.
        EngineHost.Step(1);

        // A collision with the zombie's collider and one contact at (0, 0, 0.5) facing forward,
        // between the ball and the zombie.
        Collision hit = new Collision(zombie.GetComponent<Collider>(), new ContactPoint(new Vector3(0f, 0f, 0.5f), Vector3.forward));
        // SendMessage calls OnCollisionEnter on the ball object's components, as a physics contact
        // would.
        ball.gameObject.SendMessage("OnCollisionEnter", hit);
        IEffectable effectable = zombie.GetComponent<IEffectable>();
        BattleEffect chill = effectable.GetEffect(BattleEffectName.chill);
        Assert.NotNull(chill);
        Assert.Equal(1, chill.StackLevel);
        // Level 1: a 6 s chill slowing move speed 2 to half.
        Assert.Equal(1f, data.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);

        // 20 frames (about 0.33 s) later the first chill is still running, so the second hit
        // raises its stack to 2.
        EngineHost.Step(20);
        ball.gameObject.SendMessage("OnCollisionEnter", hit);
        Assert.Equal(2, effectable.GetEffect(BattleEffectName.chill).StackLevel);
    }

    [Fact]
    public void PoisonBeadPoisonsTheZombieTheBallHits()
    {
        Singleton<SkillPool>.Instance.Init();
        Hero hero = MakeHero();
        player.heroSequence.AddHero(hero);
        GameObject zombie = SpawnZombie();
        // The poison component is added to the prefab before BallWithBead makes the instance.
        Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "BallModifier_Poison").AddComponent<BallModifier_Poison>();
        PinballGameLogic ball = BallWithBead(hero, "BallModifier_Poison");
        // One frame lets the components start before the hit.
        EngineHost.Step(1);

        Collision hit = new Collision(zombie.GetComponent<Collider>(), new ContactPoint(new Vector3(0f, 0f, 0.5f), Vector3.forward));
        ball.gameObject.SendMessage("OnCollisionEnter", hit);
        IEffectable effectable = zombie.GetComponent<IEffectable>();
        Assert.NotNull(effectable.GetEffect(BattleEffectName.poisoned));
    }

    [Fact]
    public void FeverTurnsTheBeadedBallIntoAFeverBallUntilTheFeverEnds()
    {
        Singleton<SkillPool>.Instance.Init();
        Hero hero = MakeHero();
        // The trigger prefab gets its component so the fever can attach a working trigger to the
        // ball.
        Resources.Load<GameObject>("Prefabs/Items/FeverModBallTrigger").AddComponent<BallModifierFeverModeTrigger>();
        PinballGameLogic ball = BallWithChillBead(hero);
        PinballPhysicalLogic physics = ball.GetComponent<PinballPhysicalLogic>();
        // The speed cap before the fever is the reference for both the raised and the restored
        // value.
        float maxSpeed = physics.MaxSpeedAttribute.CurrentValue;

        // A 1 s fever, which is 60 frames.
        controller.feverManager.EnterFever(1f);
        Assert.Equal(LayerMask.NameToLayer("IgnoreZombiePinball"), ball.gameObject.layer);
        // The fever raises the cap by 1.3 times, e.g. 10 becomes 13.
        Assert.Equal(maxSpeed * 1.3f, physics.MaxSpeedAttribute.CurrentValue, 3);
        Assert.True(ball.GetComponentInChildren<BallModifierFeverModeTrigger>().gameObject.activeSelf);

        // 70 frames is past the 60-frame fever, so everything it changed is expected back as
        // before.
        EngineHost.Step(70);
        Assert.False(controller.feverManager.InFever);
        Assert.Equal(LayerMask.NameToLayer("Pinball"), ball.gameObject.layer);
        Assert.Equal(maxSpeed, physics.MaxSpeedAttribute.CurrentValue, 3);
        // The trigger is removed from the ball, not just switched off.
        Assert.Null(ball.GetComponentInChildren<BallModifierFeverModeTrigger>());
    }

    [Fact]
    public void ABallBackFromThePoolJoinsTheRunningFeverWhenItLands()
    {
        Singleton<SkillPool>.Instance.Init();
        Hero hero = MakeHero();
        Resources.Load<GameObject>("Prefabs/Items/FeverModBallTrigger").AddComponent<BallModifierFeverModeTrigger>();
        PinballGameLogic ball = BallWithChillBead(hero);
        // One frame lets the ball and bead start before the ball is put away.
        EngineHost.Step(1);

        // Put away while the fever starts, then back in play.
        ball.gameObject.SetActive(false);
        controller.feverManager.EnterFever(1f);
        ball.gameObject.SetActive(true);
        // Reactivation alone does not apply the fever; the ball stays on the Pinball layer.
        Assert.Equal(LayerMask.NameToLayer("Pinball"), ball.gameObject.layer);

        // Landing is the point at which the ball takes on the running fever and moves to the layer
        // that ignores zombies.
        ball.GetComponent<PinballPhysicalLogic>().LandOnGround();
        Assert.Equal(LayerMask.NameToLayer("IgnoreZombiePinball"), ball.gameObject.layer);
    }

    [Fact]
    public void TalentBuiltFromItsDataNeedsItsTierAndSwitchesItsKeywordWhileActive()
    {
        Singleton<TalentPool>.Instance.Init();
        // The talent is built from the loaded talent data under this id.
        Talent talent = Singleton<TalentPool>.Instance.GetTalent("augmentedshock");
        Hero hero = MakeHero();
        // The hero starts at tier 1, below the talent's requirement.
        hero.InitFromMetaData(new HeroMetaData { id = 10003, tier = 1 });

        // The data decides the concrete class, which the test requires to be the augmented shock
        // passive.
        TalentPassive passive = Assert.IsType<TalentPassive_AugmentedShockEffect>(talent);
        Assert.False(talent.CheckPrerequisite(hero));
        // Raising the hero to tier 2 meets the prerequisite that tier 1 failed.
        hero.SetTier(2);
        Assert.True(talent.CheckPrerequisite(hero));
        passive.Start(hero);
        // The keyword is on only between Start and Clear.
        Assert.True(Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_shock_appendDamage"));
        passive.Clear();
        Assert.False(Singleton<KeywordPool>.Instance.IsKeywordTrue("effect_shock_appendDamage"));
    }

    [Fact]
    public void CooldownTalentTakesASecondOffTheHerosSkillCooldownOnACriticalHit()
    {
        Hero hero = MakeHero();
        // The talent reaches the skill through the hero's object, which carries the
        // HeroSpellCaster that holds it.
        hero.MyGameObject = new GameObject("Knight");
        UltimateSkill skill = new GameObject("skill").AddComponent<UltimateSkill>();
        hero.MyGameObject.AddComponent<HeroSpellCaster>().SetSkill(skill);
        player.heroSequence.AddHero(hero);
        GameObject zombie = SpawnZombie();
        // param_1 "1" is the number of seconds taken off per critical hit.
        TalentPassive talent = new TalentPassive_AccelerateSkillCooldown_Crit(new Talent.SerializedData("cooldowncrit") { param_1 = "1" });
        skill.LastUseSkillTime = 10f;

        // Start comes before the hit, and End runs in finally, so the talent is stopped even if
        // the damage call throws.
        talent.Start(hero);
        try
        {
            // A 10-point hit is sent to the zombie's IOnAppyDamage handlers, with the damage
            // data's flag set to true.
            ExecuteEvents.Execute<IOnAppyDamage>(zombie, null, (x, y) => x.OnApplyDamage(new CalculatedDamageData(10, Relation.none, true), false));
        }
        finally
        {
            talent.End(hero);
        }
        // The last use time moves from 10 to 9, which brings the skill one second nearer to ready.
        Assert.Equal(9f, skill.LastUseSkillTime);
    }

    [Fact]
    public void RadiantTalentLowersTheDefenceOfAZombieByItsAmount()
    {
        // param_1 "3" is the armour taken off.
        TalentPassive talent = new TalentPassive_ExorcistRadiant(new Talent.SerializedData("radiant") { param_1 = "3" });
        // The talent is started before the zombie spawns, so the zombie that spawns while it runs
        // gets the lowered armour.
        talent.Start(MakeHero());
        SpawnZombie(out Zombie zombie);
        // End is called with no hero, and the test still expects the lowered armour on the zombie
        // afterwards.
        talent.End(null);

        // Defense 5 less 3 gives 2.
        Assert.Equal(2f, zombie.GetAttribute(CharacterAttributeName.Armor).CurrentValue);
    }

    [Fact]
    public void RewardRateTalentEndingKeepsTheFactorOfAnotherStillActive()
    {
        // Two heroes' reward talents, of factors 2 and 1.5, stack to 3.
        Talent.SerializedData data = new Talent.SerializedData("reward") { className = "TalentPassive_RewardRateMultiplier", param_1 = "2" };
        TalentPassive doubling = (TalentPassive)TalentPool.CreateTalentFromName(data);
        // The data is changed only after the first talent is built; the product of 3 shows the
        // first talent kept the 2 it was built with.
        data.param_1 = "1.5";
        TalentPassive other = (TalentPassive)TalentPool.CreateTalentFromName(data);
        doubling.Start(MakeHero());
        other.Start(MakeHero());
        // Active factors multiply: 2 x 1.5 = 3.
        Assert.Equal(3f, controller.RewardRateMultiplier);

        doubling.End(null);

        // Ending the doubling talent leaves only the 1.5 of the other.
        Assert.Equal(1.5f, controller.RewardRateMultiplier);
    }

    [Fact]
    public void EnergyBeanDroppedIsPotentialEnergyAndPickedUpBecomesEnergy()
    {
        GameObject bean = new GameObject("energy bean");
        // The bean is inactive while its fields are set, so the component wakes up with them in
        // place.
        bean.SetActive(false);
        CollectiveEnergy energy = bean.AddComponent<CollectiveEnergy>();
        energy.disappearAfterAnimation = true;
        energy.fixAmount = true;
        bean.SetActive(true);

        // A drop of 10 counts as potential energy until the bean is picked up.
        energy.OnDrop(10);
        Assert.Equal(10, player.PotentialEnergy);
        // The pickup moves the 10 into current energy, sets potential energy back to 0 and hides
        // the bean, which has disappearAfterAnimation set.
        energy.OnPickup();

        Assert.Equal(10, player.CurrentEnergy);
        Assert.Equal(0, player.PotentialEnergy);
        Assert.False(bean.activeSelf);
        // With 10 energy, 10 can be afforded; LoseEnergy(11) is refused and LoseEnergy(10)
        // succeeds.
        Assert.True(player.CanAfford(10));
        Assert.False(player.LoseEnergy(11));
        Assert.True(player.LoseEnergy(10));
    }

    [Fact]
    public void CoffinDroppingAnEnergyBeanBeforeTheEnergyTutorialGivesNoEnergy()
    {
        GameObject bean = new GameObject("energy bean");
        // With disappearInstantly set, the bean goes away at once.
        bean.AddComponent<CollectiveEnergy>().disappearInstantly = true;
        GameObject coffin = new GameObject("coffin");
        // The coffin stays inactive while its parts are wired, so it wakes up complete.
        coffin.SetActive(false);
        CoffinLogic logic = coffin.AddComponent<CoffinLogic>();
        logic.doorCollider = new GameObject("door").AddComponent<BoxCollider>();
        logic.spawnPoint = coffin.transform;
        logic.units = new List<ZombiePlaceHolderUnit>();
        logic.lid = new GameObject("lid");
        logic.lidDisappearTimeAfterOpen = 10f;
        logic.chestLight = new GameObject("chest light");
        // The energy bean stands in as the coffin's gold effect, with a reward of 5.
        logic.goldVFX = bean;
        logic.goldReward = 5;
        logic.openOnStart = true;
        // With openOnStart set, activating the coffin opens it.
        coffin.SetActive(true);

        // The player has not had the energy tutorial, so the bean is only destroyed.
        Assert.Equal(0, player.PotentialEnergy);
        // Neither potential nor current energy receives the reward of 5.
        Assert.Equal(0, player.CurrentEnergy);
    }

    [Fact]
    public void BallLightShinesOnlyAtDuskAndNight()
    {
        GameObject ball = new GameObject("ball");
        GameObject lightObject = new GameObject("light");
        // The light object stays inactive until the adapter is on it, so the adapter wakes up with
        // the Light already present.
        lightObject.SetActive(false);
        lightObject.transform.SetParent(ball.transform);
        Light light = lightObject.AddComponent<Light>();
        lightObject.AddComponent<DayMomentLightAdapter>();
        lightObject.SetActive(true);

        // Night switches the light on.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, true);
        Assert.True(light.enabled);
        // Noon switches it off.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.noon, false);
        Assert.False(light.enabled);
        // Once the ball is inactive, the switch to dusk is expected to leave the light off.
        ball.SetActive(false);
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.dusk, false);
        Assert.False(light.enabled);
    }

    [Fact]
    public void BallLightOfABallSpawnedAgainAfterNightFellShines()
    {
        GameObject prefab = new GameObject("ball");
        // The prefab is inactive, so no component of it runs before the pool spawns it.
        prefab.SetActive(false);
        prefab.AddComponent<PinballGameLogic>();
        GameObject lightObject = new GameObject("light");
        lightObject.transform.SetParent(prefab.transform);
        lightObject.AddComponent<Light>();
        lightObject.AddComponent<DayMomentLightAdapter>();
        PinballPool pool = Singleton<PinballPool>.Instance;
        // The spawned ball's light moves under the pool.
        GameObject ball = pool.Spawn(new SpawnPinballParam { prefab = prefab });
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.noon, true);
        // At noon the light under the pool is off.
        Assert.False(pool.GetComponentInChildren<Light>().enabled);

        // Night falls while the ball rests in the pool.
        pool.Add(ball);
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, false);
        // Spawning again after the switch is expected to turn the light on, though the ball was in
        // the pool when night fell.
        pool.Spawn(new SpawnPinballParam { prefab = prefab });

        // The check reads the first light found under the pool.
        Assert.True(pool.GetComponentInChildren<Light>().enabled);
    }

    [Fact]
    public void CrateHitByABallDropsCoinsChargedToTheLevelBudget()
    {
        // Both multipliers are 1, so the drop of 10 passes unchanged.
        controller.dropRateMultiplier = controller.dropAmountMultiplier = 1f;
        // The gold budget of 10 is exactly the amount of the crate's one coin drop.
        controller.maxDroppableAmount_gold = 10;
        GameObject coin = new GameObject("coin");
        coin.AddComponent<CollectiveItem>();
        GameObject crate = new GameObject("crate");
        crate.AddComponent<BoxCollider>();
        DropItemLogic drop = crate.AddComponent<DropItemLogic>();
        // A single coin drop entry, using the coin object as its prefab.
        drop.dropItemOnHitList = new List<DropItemInfo> { new DropItemInfo(DropItemGenre.coin, 1f, 10) { prefab = coin } };
        GameObject ball = new GameObject("ball");
        // The ball carries the player tag, as the fired ball does.
        ball.tag = GlobalSettings.tag_player;
        Collider ballCollider = ball.AddComponent<SphereCollider>();

        // Five frames let the crate start before the hit.
        EngineHost.Step(5);
        ExecuteEvents.Execute<IBallHit>(crate, null, (x, y) => x.OnBallHit(ballCollider, crate.transform.position));
        // Apart from the prefab coin, exactly one coin item exists after the hit.
        CollectiveItem dropped = Assert.Single(UnityEngine.Object.FindObjectsOfType<CollectiveItem>(), c => c.gameObject != coin);
        Assert.Equal(10, dropped.amount);
        // The 10 dropped are taken from the budget: 10 - 10 = 0.
        Assert.Equal(0, controller.maxDroppableAmount_gold);

        // A second hit within two frames of the first drops nothing.
        ExecuteEvents.Execute<IBallHit>(crate, null, (x, y) => x.OnBallHit(ballCollider, crate.transform.position));
        // The budget stays at 0, so nothing was charged for the second hit.
        Assert.Equal(0, controller.maxDroppableAmount_gold);
    }

    [Fact]
    public void SatellitePowerUpTakenByTheBallCirclesItWithOneDronePerTier()
    {
        // PowerupPool.Init builds its entries from the power-up configuration loaded here.
        LoadConfiguration("powerup", PowerupDatabase.path);
        Singleton<PowerupPool>.Instance.Init();
        Singleton<SkillPool>.Instance.Init();
        GameObject dronePrefab = new GameObject("drone");
        // An empty tier effects list, so no effect objects are switched.
        dronePrefab.AddComponent<DroneAttack>().tierFxs = new GameObject[0];
        GameObject satellitePrefab = new GameObject("satellite");
        // The satellite prefab is inactive, so copies made from it do not start before the test
        // switches them on.
        satellitePrefab.SetActive(false);
        satellitePrefab.AddComponent<AutoRotate>();
        PowerUpSatellite prefab = satellitePrefab.AddComponent<PowerUpSatellite>();
        prefab.genre = PowerUp.Genre.satellite;
        prefab.dronePrefab = dronePrefab;
        controller.powerupManager = controller.gameObject.AddComponent<HeroPowerUpManager>();
        // Registering the prefab lets the manager produce a satellite instance for the satellite
        // genre.
        controller.powerupManager.powerupPrefabs.Add(prefab);
        PinballGameLogic ball = BallWithChillBead(MakeHero());
        // The ball is moved away from the origin, so following it is visible in the positions.
        ball.transform.position = new Vector3(3f, 0f, 4f);

        // As HeroLogic.FindPowerupFromManager hands the hero's power-up to its ball.
        PowerUpSatellite satellite = (PowerUpSatellite)controller.powerupManager.GetPowerupInstance(PowerUp.Genre.satellite);
        satellite.gameObject.SetActive(true);
        // OnEnter binds the satellite to the ball, and SetTier(2) sets the drone count and speed
        // checked below.
        satellite.OnEnter(ball);
        satellite.SetTier(2);
        // One frame lets the satellite move to the ball and place its drones.
        EngineHost.Step(1);

        // Tier 2 gives two drones.
        Assert.Equal(2, satellite.DroneNum);
        // Tier 2 turns at 120 degrees a second, the drones 1.5 from the ball.
        Assert.Equal(120f, satellite.GetComponent<AutoRotate>().rotateSpeed);
        // The satellite sits on the ball, and the drones circle around that point.
        Assert.Equal(ball.transform.position, satellite.transform.position);
        Assert.Equal(1.5f, Vector3.Distance(satellite.Drones[1].transform.position, ball.transform.position), 3);
        satellite.OnExit(ball);
        // OnExit removes the drones.
        Assert.Equal(0, satellite.DroneNum);
    }

    [Fact]
    public void AntigravBubbleLetsItsZombieActAgainWhenItsTimeRunsOut()
    {
        GameObject zombieObject = SpawnZombie();
        // The zombie tag marks it as a zombie to the bubble.
        zombieObject.tag = GlobalSettings.tag_zombie;
        // A zombie on the ground as its prefab sets its body: heavy and damped.
        Rigidbody body = zombieObject.GetComponent<Rigidbody>();
        // Heavy and damped as on the ground; the bubble has to move and free this body.
        body.mass = 1000;
        body.drag = 5;
        body.angularDrag = 1;
        GameObject bubbleObject = new GameObject("bubble");
        // A trigger collider, through which the bubble catches zombies with OnTriggerEnter.
        bubbleObject.AddComponent<SphereCollider>().isTrigger = true;
        DroneAntigrav_Bubble bubble = bubbleObject.AddComponent<DroneAntigrav_Bubble>();
        bubble.duration = 1f;
        // Only zombies on the enemy layer can be caught.
        bubble.attackableLayer = GlobalSettings.enemyLayer;

        // Entering the bubble switches the zombie's logic off while it is held.
        bubbleObject.SendMessage("OnTriggerEnter", zombieObject.GetComponent<Collider>());
        Assert.False(zombieObject.GetComponent<ZombieLogic>().enabled);

        // 70 frames is past the 1 s bubble; comparing with null uses Unity's check, which is true
        // for a destroyed object.
        EngineHost.Step(70);
        Assert.True(bubble == null);
        // Knocked down after its release, it gets up again.
        ZombieLogic logic = zombieObject.GetComponent<ZombieLogic>();
        // A 1 s fall, and 120 frames (2 s) after it the zombie is expected to be standing again.
        logic.FallDown(1f);
        EngineHost.Step(120);
        Assert.False(logic.IsFallDown);
    }

    [Fact]
    public void ExecutionerFlipperSparesAHealthyZombieAndExecutesOneBelowHalfHealth()
    {
        // The ship's flippers, on which the skill hangs its axes.
        GameObject ship = new GameObject("ship");
        // The ship stays inactive; only its flipper fields are used.
        ship.SetActive(false);
        ShipLogic shipLogic = ship.AddComponent<ShipLogic>();
        shipLogic.leftFlipper = new GameObject("left flipper").AddComponent<FlipperPhysicalLogic>();
        shipLogic.rightFlipper = new GameObject("right flipper").AddComponent<FlipperPhysicalLogic>();
        // The flipper logic on the left flipper is what the test calls HitZombie on.
        FlipperGameLogic flipper = shipLogic.leftFlipper.gameObject.AddComponent<FlipperGameLogic>();
        // The ship field is non-public and is written through reflection, so the skill finds these
        // flippers.
        typeof(BattleController).GetField("ship", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, shipLogic);
        GameObject prefab = Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "PassiveSkill_ExecutionerFlipper");
        PassiveSkill_ExecutionerFlipper executioner = prefab.AddComponent<PassiveSkill_ExecutionerFlipper>();
        executioner.left_Axe = new GameObject("left axe");
        executioner.right_Axe = new GameObject("right axe");
        // Both axes are children of the prefab, so the skill instance carries its own copies.
        executioner.left_Axe.transform.SetParent(prefab.transform);
        executioner.right_Axe.transform.SetParent(prefab.transform);
        executioner.fx_left_Axe = executioner.left_Axe.AddComponent<ParticleSystem>();
        executioner.fx_right_Axe = executioner.right_Axe.AddComponent<ParticleSystem>();
        Hero hero = MakeHero();
        hero.MyGameObject = new GameObject("Knight");
        player.heroSequence.AddHero(hero);
        Singleton<SkillPool>.Instance.Init();
        // The passive skill is created at level 1 under the hero's object.
        Singleton<SkillPool>.Instance.GetSkillLogicInstance("PassiveSkill_ExecutionerFlipper", hero.MyGameObject.transform, 1);
        // One frame lets the skill start and hang its axes on the flippers.
        EngineHost.Step(1);

        // A zombie at full health (100000 HP).
        IHealth healthy = SpawnZombie().GetComponent<IHealth>();
        // The hit does not kill it: far above half health, and 100000 HP is more than the hit
        // takes.
        flipper.HitZombie(((Component)healthy).gameObject);
        Assert.False(healthy.IsDead);

        // Level 1 executes at half health or below, past the half second a hit shuts the next out.
        EngineHost.Step(40);
        IHealth wounded = SpawnZombie().GetComponent<IHealth>();
        // 100000 / 2 = 50000, exactly at the half line.
        wounded.CurrentHP = wounded.MaxHP / 2;
        flipper.HitZombie(((Component)wounded).gameObject);
        // At half health the hit executes the zombie.
        Assert.True(wounded.IsDead);
    }

    SurvivalModeStageController SurvivalStageInBattle(params SpecifiedDaymomentAtPhase[] moments)
    {
        // The same stage, without a build step.
        return SurvivalStageInBattle(null, moments);
    }

    // A survival stage in the battle, as the scene holds it, with the battle UI's timer and banners and the utility's
    // movie mask, which it reports to; build, when given, adds to the stage's object before it wakes.
    SurvivalModeStageController SurvivalStageInBattle(Action<GameObject> build, params SpecifiedDaymomentAtPhase[] moments)
    {
        // The UI's timer text and banners are the parts the stage writes to; the tests read them
        // back.
        BattleUILogic ui = new GameObject("BattleUI").AddComponent<BattleUILogic>();
        ui.timeCounter.text = new GameObject("time").AddComponent<UnityEngine.UI.Text>();
        ui.banner.phaseBanner = new GameObject("phase banner");
        ui.banner.phaseText = new GameObject("phase").AddComponent<UnityEngine.UI.Text>();
        ui.banner.bossBanner = new GameObject("boss banner");
        // The utility with a movie mask and a canvas, for the stage's cinematic steps.
        PinballUtility utility = new GameObject("PinballUtility").AddComponent<PinballUtility>();
        utility.movieMaskPrefab = new GameObject("movie mask").AddComponent<MovieMaskGroup>().gameObject;
        utility.canvas = new GameObject("canvas").AddComponent<Canvas>();
        GameObject go = new GameObject("survival stage");
        // The stage object stays inactive until the build step and the moments are in place, so it
        // wakes up complete.
        go.SetActive(false);
        // SurvivalStage.Add puts the stage's components on the object and returns its controller.
        SurvivalModeStageController survival = SurvivalStage.Add(go);
        survival.specifiedDaymomentAtPhaseList.AddRange(moments);
        if (build != null)
            build(go);
        go.SetActive(true);
        // The survival stage replaces the constructor's LevelLogic as the controller's first
        // stage.
        controller.Stages[0] = survival;
        return survival;
    }

    [Fact]
    public void SurvivalStageRunsAPhaseAtTheCurveDifficultyAndMovesOnWhenItsTimeRunsOut()
    {
        // Phase 1 is set to take place at dusk.
        SurvivalModeStageController survival = SurvivalStageInBattle(new SpecifiedDaymomentAtPhase { phase = 1, moment = DayMoment.dusk });
        // The UI made by the helper is found here through its single instance.
        BattleUILogic ui = SingleInstance<BattleUILogic>.Instance;

        survival.EnterPhase(1);
        // About two seconds pass before the state of phase 1 is read.
        EngineHost.Step(125);
        Assert.Equal(1, survival.CurrentPhase);
        // The base difficulty is 20, with the curve read at phase 1 giving 1 x 20.
        Assert.Equal(20, survival.LevelDifficulty);
        Assert.Equal(DayMoment.dusk, Singleton<GlobalDayTimeController>.Instance.currentDayMoment);
        Assert.Equal(BattleController.State.inStage, controller.CurrentBattleState);
        // 60 s at the base difficulty; the first phase of a mini period has 0.7 of it.
        Assert.Equal(42f, ui.timeCounter.time, 0);

        // 42 * 60 frames is the 42 s of the phase timer, after which phase 2 starts.
        EngineHost.Step(42 * 60);
        Assert.Equal(2, survival.CurrentPhase);
        Assert.True(ui.banner.phaseBanner.activeSelf);
        // The banner shows the number of the new phase.
        Assert.Equal("2", ui.banner.phaseText.text);
        // Phase 2 of 9 reads the curve at 2: 1.25 x 20.
        Assert.Equal(25, survival.LevelDifficulty);
    }

    [Fact]
    public void SurvivalStageRaisesItsBaseDifficultyOncePerPeriod()
    {
        SurvivalModeStageController survival = SurvivalStageInBattle();

        // Phase 10 opens the second period of 9: the base rises by half to 30, and the curve is
        // read at 1 again.
        survival.EnterPhase(10);
        // About two seconds before reading the phase and its difficulty.
        EngineHost.Step(125);
        Assert.Equal(10, survival.CurrentPhase);
        // 20 raised by half gives 30, and the curve factor at the period's first phase keeps it at
        // 30.
        Assert.Equal(30, survival.LevelDifficulty);
    }

    [Fact]
    public void SurvivalBossPhaseWithoutBossPropsEndsItsCinematicAndStarts()
    {
        // The stage's prop spawner has no boss pattern group, as the scene holds it.
        SurvivalModeStageController survival = SurvivalStageInBattle();

        // Phase 9 is the last of a period of nine, the boss phase.
        survival.EnterPhase(9);
        // 180 frames (3 s) later the cinematic is expected to be over and zombies active again.
        EngineHost.Step(180);
        Assert.True(survival.IsBossPhase);
        Assert.False(controller.InCinematic);
        Assert.False(controller.PauseZombieBehavior);
        Assert.Equal(BattleController.State.inStage, controller.CurrentBattleState);
    }

    [Fact]
    public void SurvivalPropPatternIsNotSpawnedInAPhaseItIsNotAllowedIn()
    {
        // Captured by the build step so the test can read the point's state.
        StageCoordinatePoint point = null;
        SurvivalModeStageController survival = SurvivalStageInBattle(go =>
        {
            // A point of the area at the stage's centre, and a pattern of one crate there for phases up to 2.
            point = new GameObject("point").AddComponent<StageCoordinatePoint>();
            // true includes inactive children, since the stage object is still inactive during the
            // build.
            point.transform.SetParent(go.GetComponentInChildren<StageArea>(true).transform);
            SurvivalModePropPattern pattern = new GameObject("pattern").AddComponent<SurvivalModePropPattern>();
            pattern.transform.SetParent(go.GetComponentInChildren<SurvivalModePropSpawner>(true).transform);
            // The pattern may spawn only in phases up to 2.
            pattern.maxPhase = 2;
            pattern.preSettings = new List<SurvivalModePropPattern.Settings> { new SurvivalModePropPattern.Settings() };
            pattern.list = new List<SurvivalModePropPattern.Unit> { new SurvivalModePropPattern.Unit { prefab = Resources.Load<GameObject>("Prefabs/Props/Crate") } };
        });

        // A frame of the stage first, which starts its prop spawner.
        EngineHost.Step(1);
        survival.EnterPhase(2);
        EngineHost.Step(125);
        // In phase 2 the crate occupies the point.
        Assert.Equal(StageCoordinatePoint.State.occupied, point.currentState);

        // Phase 4 clears the props and spawns anew, where the pattern may not come.
        survival.EnterPhase(4);
        EngineHost.Step(125);
        // The cleared point stays empty in phase 4.
        Assert.Equal(StageCoordinatePoint.State.empty, point.currentState);
    }

    [Fact]
    public void BattleTimeChallengeBuiltFromItsDataFailsOnceTheBattleRunsOverItsLimit()
    {
        // The battle starts now, as BattleController.StartBattle marks it.
        typeof(BattleController).GetField("startBattleTime", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, (int)Time.time);
        // Both challenges come from the same data with param1 "2", the time limit.
        LevelChallengeData data = new LevelChallengeData(LevelChallenge.Type.battleTime) { param1 = "2" };
        LevelChallenge quick = LevelChallenge.GetChallengeInstance(data);
        LevelChallenge slow = LevelChallenge.GetChallengeInstance(data);
        // The data's type selects the battle time class.
        Assert.IsType<LevelChallengeBattleTime>(quick);
        quick.StartTracking();
        slow.StartTracking();

        // 150 frames (about 2.5 s) in, stopping the quick challenge counts as success, while the
        // slow one is still running.
        EngineHost.Step(150);
        quick.StopTracking();
        Assert.Equal(LevelChallenge.State.success, quick.state);
        Assert.Equal(LevelChallenge.State.running, slow.state);
        // At 190 frames (about 3.17 s) the slow challenge has failed.
        EngineHost.Step(40);
        Assert.Equal(LevelChallenge.State.failed, slow.state);
    }

    [Fact]
    public void HeroPowerChallengeMetInALostBattleStaysFailedWhenItsProgressIsShown()
    {
        // The challenge's texts, as a text database that lists them holds them (the shipped enUS.json has none yet).
        Singleton<TextDatabase>.Instance.uielementData.challenges.Add(new TextDatabase.ChallengeTextData { type = "heroPowerNum", name = "Hero powers", description = "Use hero powers {0} times", progress = "{0}/{1}" });
        // param1 "2" is the number of hero power uses required.
        LevelChallenge challenge = LevelChallenge.GetChallengeInstance(new LevelChallengeData(LevelChallenge.Type.heroPowerNum) { param1 = "2" });
        challenge.StartTracking();
        // Two uses meet the required number.
        controller.skillUsesTotal = 2;

        // The battle is lost, as BattleController's lose marks it, and the challenge stops.
        typeof(BattleController).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, BattleController.State.battleOver);
        typeof(BattleController).GetField("currentBattleResult", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, BattleController.Result.lose);
        challenge.StopTracking();
        // The met count does not help in a lost battle: stopping marks the challenge failed.
        Assert.Equal(LevelChallenge.State.failed, challenge.state);

        // The result page reads its progress: still failed.
        Assert.Equal("2/2", challenge.GetProgressInfo());
        Assert.Equal(LevelChallenge.State.failed, challenge.state);
    }

    [Fact]
    public void FeverStageBringsUpDancingZombiesWhileTheFeverLastsAndKillsThemAtItsEnd()
    {
        // The zombie prefab, and the pool's entry for it from the zombie database.
        GameObject prefab = Resources.Load<GameObject>("Prefabs/Zombies/Farmer");
        // The zombie prefab goes on the enemy layer that the battle code tests against.
        prefab.layer = LayerMask.NameToLayer("Enemy");
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<CapsuleCollider>();
        // An empty immunity list, so the dance applies.
        prefab.AddComponent<EffectableObject>().immunedElementType = new List<ElementType>();
        prefab.AddComponent<ElementOwner>();
        prefab.AddComponent<BasicCharacterMove>();
        ZombieLogic logic = prefab.AddComponent<ZombieLogic>();
        // Empty effect and tier lists for the eyes and both tiers.
        logic.fx_elite_eyes = logic.tier_2_objects = logic.tier_3_objects = new GameObject[0];
        // Damage numbers are not shown.
        prefab.AddComponent<DamagableZombieLogic>().doShowDamage = false;
        Zombie farmer = new Zombie("Farmer");
        // The data points at the prefab built above, from which the fever stage spawns zombies.
        farmer.LoadData(new ZombieData { name = "Farmer", prefab = "Prefabs/Zombies/Farmer", tiers = new List<ZombieData.ZombieCardStructure>(), Health = 100, Attack = 10, MovementSpeed = 2, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 });
        // The fever stage spawns zombies from the pool's entries, which the Farmer entry is added
        // to here.
        Singleton<ZombiePool>.Instance.zombies.Add(farmer);
        GameObject ship = new GameObject("ship");
        ship.SetActive(false);
        // The stim point on the ship, the one part of the ship set here.
        ship.AddComponent<ShipLogic>().shipStimPoint = new GameObject("stim point");
        typeof(BattleController).GetField("ship", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, ship.GetComponent<ShipLogic>());
        FeverModeStageController fever = new GameObject("fever stage").AddComponent<FeverModeStageController>();
        // Each batch has three zombies.
        fever.spawnZombieQuantity = 3;
        // The kills are counted in the player's statistics.
        Singleton<Statistics>.Instance.Init();

        // A 2 s fever, which is 120 frames.
        controller.feverManager.EnterFever(2f);
        EngineHost.Step(5);
        ZombieLogic[] dancers = stage.GetComponentsInChildren<ZombieLogic>();
        // Three dancers have been brought up under the stage.
        Assert.Equal(3, dancers.Length);
        Assert.All(dancers, z => Assert.True(z.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.dance)));
        // The next batch comes spawnZombieInterval (3 s) later: the fever ends first.
        EngineHost.Step(120);
        // 125 frames in total is past the 120-frame fever but short of 180 frames for the next
        // batch.
        Assert.False(controller.feverManager.InFever);
        // Inactive zombies are counted too, and still only three exist, so no second batch came.
        Assert.Equal(3, stage.GetComponentsInChildren<ZombieLogic>(true).Length);
        Assert.All(dancers, z => Assert.True(z.GetComponent<IHealth>().IsDead));
    }

    [Fact]
    public void KnockDownBeadDisabledAfterItsBallLogicIsGoneStopsListeningToTheFlippers()
    {
        Singleton<SkillPool>.Instance.Init();
        Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "BallModifier_KnockDown").AddComponent<BallModifier_KnockDown>();
        PinballGameLogic ball = BallWithBead(MakeHero(), "BallModifier_KnockDown");
        // The bead is kept aside, since the ball's logic that holds it is destroyed next.
        BallModifier bead = ball.m_Modifier;
        EngineHost.Step(1);

        // A scene teardown that destroys the ball's logic before its bead is disabled.
        UnityEngine.Object.DestroyImmediate(ball);
        // Disabling the bead after its ball logic is gone is the order a scene teardown can
        // produce.
        bead.gameObject.SetActive(false);

        // OnFlipperTouchBall is a non-public static field read through reflection; a null value
        // means no handler is subscribed.
        Delegate touch = (Delegate)typeof(FlipperPhysicalLogic).GetField("OnFlipperTouchBall", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // Either no handler is left, or none of the remaining handlers targets the bead.
        Assert.True(touch == null || Array.TrueForAll(touch.GetInvocationList(), d => d.Target != bead));
    }

    /// <summary>
    /// A ball carrying the teleport beacon bead of the level given: marks wait 1 s, then shrink,
    /// limbo and grow take 0.25 s each; 10 damage to each teleported zombie, 5 more for each other
    /// one of its batch, times the hero's attack.
    /// </summary>
    PinballGameLogic BallWithTeleportBeacon(Hero hero, int level, Action<BallModifier_TeleportBeacon> setup = null)
    {
        Singleton<SkillPool>.Instance.Init();
        // The prefab's fields are set before the instance is made, so the instance takes them
        // over.
        BallModifier_TeleportBeacon prefab = Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "BallModifier_TeleportBeacon").AddComponent<BallModifier_TeleportBeacon>();
        prefab.hitLayer = GlobalSettings.enemyLayer;
        prefab.ZombieTeleportBeacon = new GameObject("beacon");
        prefab.BallTeleportBeacon_Hole = new GameObject("hole");
        prefab.BallTeleportBeacon_Hole.AddComponent<TeleportBeaconFxHandler>();
        prefab.TeleportFX = new GameObject("teleport fx");
        prefab.baseTeleportDuration = 1f;
        // 1 s wait plus 0.25 s x 3 gives 1.75 s, or 105 frames, from mark to arrival.
        prefab.shrinkTime = prefab.limboTime = prefab.growTime = 0.25f;
        prefab.baseDamageToAll = 10f;
        prefab.baseAdditionalDamagePerZombie = 5f;
        // Setup runs after the defaults, so a test can change or add to them.
        if (setup != null)
            setup(prefab);
        GameObject ship = new GameObject("ship");
        ship.SetActive(false);
        // The ship field is non-public and is set to an inactive ship through reflection.
        typeof(BattleController).GetField("ship", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, ship.AddComponent<ShipLogic>());
        PinballGameLogic ball = BallWithBead(hero, "BallModifier_TeleportBeacon");
        // The level is set on the instance after the pool made it at level 1.
        ball.m_Modifier.Level = level;
        return ball;
    }

    [Fact]
    public void TeleportBeaconDamagesEachZombieOfABatchOfTwoByTheCountOfTheBatch()
    {
        Hero hero = MakeHero();
        PinballGameLogic ball = BallWithTeleportBeacon(hero, 1);
        // Both zombies come from the same spawn data, so they start at the same health.
        GameObject[] zombies = { SpawnZombie(), SpawnZombie() };
        // One frame lets the bead and zombies start before the hits.
        EngineHost.Step(1);
        foreach (GameObject zombie in zombies)
            ball.m_Modifier.HitTarget(zombie);
        // Both zombies share this health before the teleport.
        float hp = zombies[0].GetComponent<IHealth>().CurrentHP;

        // 150 frames (2.5 s) is past the 1.75 s from mark to arrival.
        EngineHost.Step(150);

        // (10 + 5 x 1) x the hero's attack.
        int damage = (int)(15f * hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue);
        Assert.All(zombies, z => Assert.Equal(hp - damage, z.GetComponent<IHealth>().CurrentHP, 3));
    }

    [Fact]
    public void TeleportBeaconOfLevelFiveSlowsOnlyTheZombiesItMarksAndFreesThemAfterTheTeleport()
    {
        PinballGameLogic ball = BallWithTeleportBeacon(MakeHero(), 5, beacon =>
        {
            // Level 5 with an extra mark and a 0.5 slow on marked zombies.
            beacon.markAdditionalZombie = true;
            beacon.baseSlow = 0.5f;
        });
        GameObject hit = SpawnZombie(out Zombie hitZombie);
        // A charmed zombie stays among the living but leaves the enemy layer the bead marks.
        GameObject charmed = SpawnZombie(out Zombie charmedZombie);
        // The zombie tag and name make the charmed zombie a living zombie like the other.
        charmed.tag = GlobalSettings.tag_zombie;
        charmed.GetComponent<ZombieLogic>().zombieName = "Farmer";
        BattleEffect charm = new BattleEffectCharm(null);
        // A 10 s charm lasts through all the steps below.
        charm.param.duration = 10f;
        charmed.GetComponent<IEffectable>().Add(charm);
        EngineHost.Step(1);

        // Each direct hit also picks a living zombie at random for an extra mark.
        for (int i = 0; i < 20; i++)
        {
            ball.m_Modifier.HitTarget(hit);
            // One frame after each hit, so each hit is handled in its own frame.
            EngineHost.Step(1);
        }
        // The marked zombie runs at 2 x 0.5 = 1; the charmed one keeps its 2, so none of the
        // twenty extra marks fell on it.
        Assert.Equal(1f, hitZombie.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);
        Assert.Equal(2f, charmedZombie.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);

        // 130 more frames: the last hit was about 20 frames in, and its teleport comes 105 frames
        // later, at about 125.
        EngineHost.Step(130);
        // After the teleport the slow is gone and the speed is 2 again.
        Assert.Equal(2f, hitZombie.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);
        Assert.Equal(2f, charmedZombie.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);
    }

    [Fact]
    public void TeleportBeaconOfLevelFiveTeleportsAZombieMarkedTwiceInOneHit()
    {
        Hero hero = MakeHero();
        PinballGameLogic ball = BallWithTeleportBeacon(hero, 5, beacon =>
        {
            beacon.markAdditionalZombie = true;
            beacon.baseSlow = 0.5f;
        });
        GameObject zombie = SpawnZombie(out Zombie data);
        // One frame lets the bead and zombie start before the hit.
        EngineHost.Step(1);

        // The only living zombie: the extra mark of the hit falls on it again.
        ball.m_Modifier.HitTarget(zombie);
        // The health right after the hit, before the teleport's damage.
        float hp = zombie.GetComponent<IHealth>().CurrentHP;
        // 150 frames is past the 1.75 s to arrival.
        EngineHost.Step(150);

        // 10 x the hero's attack, and the slow ends with the teleport.
        Assert.Equal(hp - (int)(10f * hero.GetAttribute(CharacterAttributeName.Attack).CurrentValue), zombie.GetComponent<IHealth>().CurrentHP, 3);
        Assert.Equal(2f, data.GetAttribute(CharacterAttributeName.MovementSpeed).CurrentValue, 3);
    }

    [Fact]
    public void SplitterShotEndingItsFlightAtAZombieItMayNotHitGoesBackToThePool()
    {
        Hero hero = MakeHero();
        hero.MyGameObject = new GameObject("Knight");
        GameObject zombie = SpawnZombie();
        GameObject shot = new GameObject("splitter");
        // Five units from the zombie at the origin.
        shot.transform.position = new Vector3(0f, 0f, 5f);
        shot.AddComponent<SphereCollider>();
        GenericAmmo_Splitter splitter = shot.AddComponent<GenericAmmo_Splitter>();
        // The shot's owner is the hero.
        splitter.SetOwner(hero);
        // Aimed at the zombie whose hit split it.
        splitter.addInvalidObject(zombie);
        splitter.SetAttackTarget(zombie);
        // The shot flies to the zombie's position at speed 10.
        splitter.MoveTo(zombie.transform.position, 10f);

        // 5 units at speed 10: half a second.
        EngineHost.Step(60);
        // 60 frames is a full second, past the half second of flight; the deactivated shot has
        // gone back to the pool.
        Assert.False(splitter.IsActivated);
        Assert.False(shot.activeSelf);
    }

    [Theory]
    [InlineData("TalentBallMod_Rolling_AttractBomb")]
    [InlineData("TalentBallMod_Bomb_TriggeredByBall")]
    [InlineData("TalentBallMod_Freeze_LargerSizeNoFreeze")]
    [InlineData("TalentBallMod_Freeze_OozeKiller")]
    [InlineData("TalentBallMod_Ignite_Curse")]
    [InlineData("TalentBallMod_Rehit_Penetrate")]
    [InlineData("TalentBallMod_Twins_LightningCollision")]
    [InlineData("TalentPassive_RewardRateMultiplier")]
    [InlineData("TalentPassive_AugmentEnergyDrop")]
    [InlineData("TalentPassive_FatalCritHit")]
    [InlineData("TalentPassive_AugumentedFalldown")]
    [InlineData("TalentPassive_Blizzard")]
    [InlineData("TalentPassive_RevengeLightning")]
    [InlineData("TalentPassive_ComboDropExposiveProps")]
    [InlineData("TalentPassive_AugumentedExplosion")]
    [InlineData("TalentPassive_Alien_BoostWhenNoHeroDamaged")]
    [InlineData("TalentPassive_Alien_FasterThanLight")]
    [InlineData("TalentSkill_Balloon_GiantBomb")]
    [InlineData("TalentSkill_Smith_Guard")]
    [InlineData("TalentSkill_Balloon_SelfExplosion")]
    [InlineData("TalentSkill_BallChain_FlipperChain")]
    [InlineData("TalentSkill_Blackhole_Wormhole")]
    [InlineData("TalentSkill_Smith_OilRing")]
    [InlineData("TalentSkill_Dance_ThreeBalls")]
    [InlineData("TalentBallMod_Ignite_AugmentedBurn")]
    [InlineData("TalentBallMod_Ignite_Blind")]
    [InlineData("TalentBallMod_Rolling_Augmented")]
    [InlineData("TalentBallMod_Twins_CloneBall")]
    [InlineData("TalentPassive_AccelerateSkillCooldown_Crit")]
    [InlineData("TalentPassive_Ignite_ComboMeteor")]
    [InlineData("TalentSkill_Meteor_Amount")]
    [InlineData("TalentSkill_Meteor_Oil")]
    public void TalentWithoutATextOfItsOwnShowsItsRawDescription(string className)
    {
        // The shipped enUS.json has no description text for these talents.
        Talent talent = TalentPool.CreateTalentFromName(new Talent.SerializedData("talent") { className = className, descriptionRaw = "A talent" });

        // With no text of its own, GetDescription returns the raw description unchanged.
        Assert.Equal("A talent", talent.GetDescription());
    }
}
