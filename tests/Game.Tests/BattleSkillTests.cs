/*
 * These tests drive a battle through the engine host. Each one boots offline into the map with a
 * prepared save and fits the hero and skill prefabs with the components the game reads. It then
 * enters a one-stage level and presses buttons, feeds mouse or touch input, or calls damage
 * handlers directly. Finally it checks energy, time scale, hero attributes, health or light
 * intensity. EnterBattleWithDeck must run first in every test, because it sets player and, through
 * the sceneLoaded handler AddSkillParts, the skillButton field that Press, Shoot and CastMeteor
 * use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The skill button, the ultimates, hero switching and passive skills, on the battle scene of
/// BattleFlowTests entered from the map by a booted player past level 7 (Bear, PolarBear and
/// Clown in the deck, with the skills the story grants).
/// </summary>
public partial class BattleFlowTests
{
    /// <summary>
    /// Set by AddSkillParts when the battle scene loads, and null until EnterBattleWithDeck has
    /// run.
    /// </summary>
    BattleButtonSkill skillButton;

    /// <summary>
    /// The prefab of a skill: its skill component, set up by setup.
    /// </summary>
    static T SkillPrefab<T>(Action<T> setup = null) where T : Component
    {
        // The prefab is found by the prefix plus the component type's name, so
        // SkillPrefab<UltimateSkill_Meteor> loads PREFAB_PREFIX + "UltimateSkill_Meteor". The
        // component is added to the loaded prefab object itself, not to an instance of it.
        T skill = Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + typeof(T).Name).AddComponent<T>();
        // setup runs after the component is added, so it can fill the component's fields and hang
        // further children or components on the same prefab.
        if (setup != null)
            setup(skill);
        return skill;
    }

    /// <summary>
    /// Boots offline to the map with a save past level 7 and Bear, PolarBear and Clown in the
    /// deck; before, is run on the booted player (the hero screen). Then a normal level of one
    /// stage, at the moment of the day given, is entered as the map does.
    /// </summary>
    void EnterBattleWithDeck(Action before = null, DayMoment moment = DayMoment.noon)
    {
        // Deleting first makes Load start from a fresh save, so no save state from an earlier test
        // reaches this one.
        PlayerSaveIO.DeleteSave();
        PlayerSave save = PlayerSaveIO.Load();
        save.mapData.farthestLevelPointId = 7;
        // The chained assignment sets both skill and switchHero to true.
        save.tutorialData.skill = save.tutorialData.switchHero = true;
        // The heroes and skills the story granted and equipped on earlier runs.
        save.heroData.heros.Add(new HeroMetaData(10001, 1) { skills = new[] { "BallModifier_Ignite@1", "UltimateSkill_Meteor@1", "", "" } });
        // Each hero's skills array has four slots, written as a name, an '@' and a number. Only
        // the first two slots are filled: a ball modifier and an ultimate.
        save.heroData.heros.Add(new HeroMetaData(10002, 1) { skills = new[] { "BallModifier_Chill@1", "UltimateSkill_IceWall@1", "", "" } });
        save.heroData.heros.Add(new HeroMetaData(10003, 1) { skills = new[] { "BallModifier_Rehit@1", "UltimateSkill_Dance@1", "", "" } });
        // Deck order is Bear (10001), PolarBear (10002), Clown (10003), with 0 in the fourth
        // place. Bear comes first, which is why the helpers treat the current hero as Bear.
        save.heroData.heroSequenceIDs = new[] { 10001, 10002, 10003, 0 };
        PlayerSaveIO.Save(save);
        // offlineMode is set right after the component is added. The loop then steps the engine at
        // most 600 times and stops as soon as the controller is initialized and MapCore is
        // current. A boot that never reaches the map just ends the loop after 600 steps and the
        // test carries on.
        GlobalGameController game = new GameObject("GlobalGameController").AddComponent<GlobalGameController>();
        game.offlineMode = true;
        for (int i = 0; i < 600 && !(GlobalGameController.initialized && GlobalGameController.currentScene == "MapCore"); i++)
            EngineHost.Step();
        // Read only after the boot loop, so it is the player the boot loaded from the save written
        // above.
        player = game.CurrentPlayer;
        UIGlobalCanvas canvas = Singleton<UIGlobalCanvas>.Instance;
        // The mentor object is made inactive before its component is added, so that component does
        // not start while inactive. The interlude component is added on an active object and the
        // object is disabled afterwards.
        canvas.loadingPage = Child(canvas.gameObject, "LoadingPage").AddComponent<LoadingPage>();
        GameObject mentor = Child(canvas.gameObject, "Mentor");
        mentor.SetActive(false);
        canvas.uiMentor = mentor.AddComponent<UIMentor>();
        canvas.uiInterlude = Child(canvas.gameObject, "Interlude").AddComponent<UIInterlude>();
        canvas.uiInterlude.gameObject.SetActive(false);
        // before runs once the booted player exists but before any prefab is fitted or the level
        // entered. Skills it adds or equips are therefore part of the player at battle start, and
        // attribute values read there are the ones without those skills.
        if (before != null)
            before();

        // Every prefab is fitted before EnterBattle, so the scene load finds these components on
        // them. A test's own SkillPrefab call in before has already run by this point.
        HeroPrefab<HeroSpellCaster>("Bear", "fire");
        HeroPrefab<HeroPolarBearSpellCaster>("PolarBear", "ice");
        HeroPrefab<HeroClownSpellCaster>("Clown", "electric");
        SkillPrefab<BallModifier_Ignite>();
        // Chill's prefab also gets a SphereCollider that starts disabled.
        Resources.Load<GameObject>(SkillMetaData.PREFAB_PREFIX + "BallModifier_Chill").AddComponent<SphereCollider>().enabled = false;
        // The frozen effect is a child named fx_frozen made on the chill prefab itself.
        SkillPrefab<BallModifier_Chill>(chill => chill.fx_frozen_Instance = Child(chill.gameObject, "fx_frozen"));
        SkillPrefab<BallModifier_Rehit>();
        SkillPrefab<UltimateSkill_Meteor>(meteor =>
        {
            // Meteor needs a spell animation id, a ground mark, and a falling meteor prefab. The
            // meteor prefab is given a MoveToAnimation and a Meteor whose explosion data is a
            // default ExplosionParameter.
            meteor.spellAnimId = 1;
            meteor.fx_groundMark_prefab = Resources.Load<GameObject>("Prefabs/Particles/Meteor_Mark");
            meteor.fx_meteor_prefab = Resources.Load<GameObject>("Prefabs/Skills/Meteor");
            meteor.fx_meteor_prefab.AddComponent<MoveToAnimation>();
            meteor.fx_meteor_prefab.AddComponent<Meteor>().explosionData = new ExplosionParameter();
        });
        SkillPrefab<UltimateSkill_IceWall>();
        SkillPrefab<UltimateSkill_Dance>();

        // One stage named Stage_1 with id 1, normal mode and difficulty, at the moment passed in
        // (noon unless a test asks otherwise).
        DynamicLevelGenerationData level = new DynamicLevelGenerationData();
        level.levelMode = LevelMode.normal;
        level.fixedDifficulty = LevelDifficulty.normal;
        level.fixedLevelAmount = 1;
        level.dayMoment = moment;
        level.SpecifiedLevels.Add(new SpecifiedLevelData { name = "Stage_1", id = 1 });
        level.starRatingParameters = new StarRatingDynamicParameters();
        // Both handlers are subscribed before EnterBattle so they run on the scene loads it
        // causes. AddSkillParts is removed again after the 300 steps, while OnSceneLoaded stays
        // subscribed.
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneLoaded += AddSkillParts;
        // Entered as level point 8, one past the farthest point of 7, with status unFinished and
        // an empty list. The 300 steps give the scene time to load and the stage time to begin.
        game.EnterBattle(level, new LevelPointProgressData(8, LevelStatus.unFinished), new List<int>());
        EngineHost.Step(300);
        SceneManager.sceneLoaded -= AddSkillParts;
    }

    /// <summary>
    /// What the battle scene holds besides BattleFlowTests' build: the fever manager, the main
    /// camera looking down, the ship's prepare point, hero icons that can be pressed and greyed, the
    /// heroes' speech bubble and the skill button; and the stage's ground.
    /// </summary>
    void AddSkillParts(Scene scene, LoadSceneMode mode)
    {
        // Any scene loaded while this handler is subscribed takes one branch: the battle scene
        // gets its UI parts, and every other scene gets a ground.
        if (scene.name == "BattleScene")
        {
            // This handler was added after OnSceneLoaded, and a multicast delegate calls handlers
            // in the order they were added. OnSceneLoaded has therefore already run for this scene
            // when battle and ui are read here.
            battle.feverManager = battle.gameObject.AddComponent<HeroFeverManager>();
            // FindObjectOfType returns the first camera it finds. Tagging it MainCamera makes
            // Camera.main return it. Its parent is turned 60 degrees about x and 180 about y, so
            // the camera looks down on the field.
            GameObject mainCamera = UnityEngine.Object.FindObjectOfType<Camera>().gameObject;
            mainCamera.tag = "MainCamera";
            mainCamera.transform.parent.rotation = Quaternion.Euler(60f, 180f, 0f);
            ShipLogic ship = UnityEngine.Object.FindObjectOfType<ShipLogic>();
            ship.heroPreparePoint = Child(ship.gameObject, "hero_preparepoint").transform;
            GameObject icon = Resources.Load<GameObject>("Prefabs/UI/HeroIconInBattle");
            // The chained assignment registers the component as the hero sequence's icon prefab
            // and also keeps it in iconPrefab, so its image, button, HP text and HP bar can be
            // filled. The greyscale toggle sits on the same object.
            UIHeroIconInBattle iconPrefab = ui.heroSequenceUI.iconPrefab = icon.AddComponent<UIHeroIconInBattle>();
            iconPrefab.icon = icon.AddComponent<Image>();
            iconPrefab.button = icon.AddComponent<Button>();
            iconPrefab.hpNum = Child(icon, "HP").AddComponent<Text>();
            iconPrefab.hpBar = Child(icon, "HPBar").AddComponent<UIBar>();
            icon.AddComponent<UIToggleImageGreyScale>();
            // What the heroes say over their icons.
            GameObject bubble = Resources.Load<GameObject>("Prefabs/UI/DialogBubble");
            // Set as the dialog manager's upper-left bubble prefab in the same way, with an image
            // and a child Text.
            UIDialogBubble bubblePrefab = Singleton<DialogManager>.Instance.uiDialogBubble_upperLeft_mid = bubble.AddComponent<UIDialogBubble>();
            bubblePrefab.bubble = bubble.AddComponent<Image>();
            bubblePrefab.text = Child(bubble, "Text").AddComponent<Text>();
            // The Skill object stays inactive while its component and fields are added and is
            // activated last. Whatever BattleButtonSkill does on first becoming active therefore
            // finds button, icon and energyText already set.
            GameObject skill = Child(ui.gameObject, "Skill");
            skill.SetActive(false);
            skillButton = ui.battleButtonSkill = skill.AddComponent<BattleButtonSkill>();
            skillButton.button = Child(skill, "Button").AddComponent<Button>();
            skillButton.icon = skillButton.button.gameObject.AddComponent<Image>();
            skillButton.energyText = Child(skillButton.button.gameObject, "Energy").AddComponent<Text>();
            skill.SetActive(true);
        }
        else
        {
            // Under the camera: what Meteor's taps land on.
            GameObject ground = new GameObject("Ground");
            // A box 100 wide by 1 high, centred at y = -2.5, has its top face at y = -2. Touches
            // raycast from the tilted camera land on this face.
            ground.layer = LayerMask.NameToLayer("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
            ground.transform.position = Vector3.down * 2.5f;
        }
    }

    /// <summary>
    /// ExecuteEvents calls the IPointerClickHandler components on the button's own object directly,
    /// with no raycast, so other UI covering the button does not block the press. Whether the
    /// button acts is left to its handler. The lambda casts the base event data back to
    /// PointerEventData.
    /// </summary>
    static void Press(Component button)
    {
        ExecuteEvents.Execute<IPointerClickHandler>(button.gameObject, new PointerEventData(null), (x, y) => x.OnPointerClick((PointerEventData)y));
    }

    /// <summary>
    /// A drag down from the screen's middle and a release fire the ball; aiming brings the current
    /// hero onto the ship.
    /// </summary>
    static void Shoot()
    {
        // The press starts at the screen centre. On a 1080-pixel-high screen it starts at y = 540
        // and is dragged 0.4 × 1080 = 432 pixels down to y = 108. The mouse is held for one step
        // at the start and two at the drag's end, then released, followed by 30 steps for the
        // shot.
        Vector3 press = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Input.SetMouse(press, true);
        EngineHost.Step(1);
        Input.SetMouse(press + Vector3.down * Screen.height * 0.4f, true);
        EngineHost.Step(2);
        Input.SetMouse(press + Vector3.down * Screen.height * 0.4f, false);
        EngineHost.Step(30);
    }

    /// <summary>
    /// Bear's Meteor cast from the skill button, its spell animation played to its end.
    /// </summary>
    UltimateSkill CastMeteor()
    {
        // The hero is read before the press, because a cast may change what is current. The 100
        // steps let the spell animation start. Then hit and finish are called by hand, in that
        // order, in place of the animation's own events.
        GameObject bear = player.CurrentHero.MyGameObject;
        Press(skillButton.button);
        EngineHost.Step(100);
        HeroAnimCallback animation = bear.GetComponentInChildren<HeroAnimCallback>();
        animation.OnSpellAnimHit();
        animation.OnSpellAnimFinish();
        // Returns whatever ultimate Bear's caster holds, which is why the Balloon and
        // FrostWymnShadow tests also cast through this method.
        return bear.GetComponent<HeroSpellCaster>().CurrentSkill;
    }

    [Fact]
    public void SkillButtonRefusesAPressWithoutTheEnergyAndCastsWithIt()
    {
        EnterBattleWithDeck();
        Shoot();
        // Shoot comes first, since aiming brings Bear onto the ship. The cost is read from Bear's
        // current skill and must match the button's text.
        int cost = player.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill.EnergyCost;
        Assert.Equal(cost.ToString(), skillButton.energyText.text);
        // This adds exactly the difference to reach cost - 1. With a cost of 5 and 2 energy held,
        // it adds 2, leaving 4.
        player.AddEnergy(cost - 1 - player.CurrentEnergy);
        Press(skillButton.button);
        EngineHost.Step(2);
        // A press one energy short must start no cinematic and leave time running at normal speed.
        Assert.False(battle.InCinematic);
        Assert.Equal(1f, Time.timeScale);

        int spent = 0;
        // The handler is removed in finally, so a failed cast does not leave it subscribed to the
        // static event for later tests.
        Action<Player, int> onLoseEnergy = (p, amount) => spent += amount;
        Player.OnPlayerLoseEnergy += onLoseEnergy;
        try
        {
            player.AddEnergy(1);
            UltimateSkill meteor = CastMeteor();
            Assert.True(meteor.IsActivated);
        }
        finally
        {
            Player.OnPlayerLoseEnergy -= onLoseEnergy;
        }
        // The energy lost over the cast, summed across every loss event, must equal the skill's
        // cost exactly.
        Assert.Equal(cost, spent);
    }

    [Fact]
    public void AfterMeteorTheGameRunsAgainAndTheMeteorsFallOnTheTappedSpots()
    {
        EnterBattleWithDeck();
        Shoot();
        player.AddEnergy(10);
        UltimateSkill meteor = CastMeteor();
        // Time scale is back to 1 as soon as the spell animation has finished, before any tap.
        Assert.Equal(1f, Time.timeScale);

        int exploded = 0;
        Action<Meteor> onExploded = m => exploded++;
        Meteor.OnMeteorExploded += onExploded;
        try
        {
            // Level 1: four spots on the ground.
            for (int i = 0; i < 4; i++)
            {
                // Taps go at x = 0.2, 0.4, 0.6 and 0.8 of the screen width, at 0.3 of its height.
                // Each touch is Began for one step and then cleared for one step, so every tap is
                // a separate touch.
                Input.SetTouches(new Touch { fingerId = 0, position = new Vector2(Screen.width * (0.2f + 0.2f * i), Screen.height * 0.3f), phase = TouchPhase.Began });
                EngineHost.Step(1);
                Input.SetTouches();
                EngineHost.Step(1);
            }
            // Leaves time for the meteors to fall and explode. The count must be exactly 4, one
            // per tap.
            EngineHost.Step(200);
        }
        finally
        {
            Meteor.OnMeteorExploded -= onExploded;
        }
        Assert.Equal(4, exploded);
        Assert.False(meteor.IsActivated);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void FrostWymnShadowLaunchesAllTheSoulsOfItsLevel()
    {
        GameObject soulPrefab = null;
        EnterBattleWithDeck(() =>
        {
            // The skill is added to the player and equipped on Bear inside before, so Bear starts
            // the battle holding it.
            player.AddSkill("UltimateSkill_FrostWymnShadow", 1);
            player.heroInventory.GetHero(10001).EquipSkill(Singleton<SkillPool>.Instance.GetSkill("UltimateSkill_FrostWymnShadow"), 1, 1);
            SkillPrefab<UltimateSkill_FrostWymnShadow>(shadow =>
            {
                shadow.fx_wymn_prefab = Resources.Load<GameObject>("Prefabs/Skills/FrostWymn");
                shadow.fx_wymn_prefab.AddComponent<FrostWymn>();
                // The soul prefab is captured from the setup lambda so the count below can compare
                // object names with it.
                soulPrefab = shadow.ammo_wymnSoul = Resources.Load<GameObject>("Prefabs/Skills/WymnSoul");
                soulPrefab.AddComponent<GenericAmmo>();
            });
        });
        Shoot();
        player.AddEnergy(10);
        // Cast through CastMeteor, which returns whatever ultimate Bear holds. The type check
        // confirms it is the shadow.
        UltimateSkill shadow = CastMeteor();
        Assert.IsType<UltimateSkill_FrostWymnShadow>(shadow);
        // Steps one at a time, at most 1200 times, until the skill deactivates. The assertion
        // after the loop fails if it never does.
        for (int i = 0; i < 1200 && shadow.IsActivated; i++)
            EngineHost.Step(1);
        Assert.False(shadow.IsActivated);

        // Level 1: seven souls, still flying half a second after the launch.
        int souls = 0;
        // Counts only GenericAmmo objects whose name equals the soul prefab's name exactly and
        // that are still activated.
        foreach (GenericAmmo ammo in UnityEngine.Object.FindObjectsOfType<GenericAmmo>())
        {
            if (ammo.name == soulPrefab.name && ammo.IsActivated)
                souls++;
        }
        Assert.Equal(7, souls);
    }

    [Fact]
    public void BalloonWithoutAHintEndsOnTheReleaseOverTheGroundAndTheGameRunsAgain()
    {
        EnterBattleWithDeck(() =>
        {
            player.AddSkill("UltimateSkill_Balloon", 1);
            player.heroInventory.GetHero(10001).EquipSkill(Singleton<SkillPool>.Instance.GetSkill("UltimateSkill_Balloon"), 1, 1);
            // No hint on the skill.
            SkillPrefab<UltimateSkill_Balloon>(balloon =>
            {
                balloon.balloon_groundMark_prefab = Resources.Load<GameObject>("Prefabs/Particles/Balloon_Mark");
                balloon.balloon_placeholder_prefab = Resources.Load<GameObject>("Prefabs/Skills/Balloon_Placeholder");
            });
        });
        Shoot();
        player.AddEnergy(10);
        UltimateSkill balloon = CastMeteor();
        Assert.IsType<UltimateSkill_Balloon>(balloon);

        // Aimed on the ground and released there.
        Vector2 spot = new Vector2(Screen.width * 0.5f, Screen.height * 0.3f);
        Input.SetTouches(new Touch { fingerId = 0, position = spot, phase = TouchPhase.Began });
        EngineHost.Step(2);
        Input.SetTouches(new Touch { fingerId = 0, position = spot, phase = TouchPhase.Ended });
        EngineHost.Step(2);
        Input.SetTouches();
        EngineHost.Step(2);
        Assert.False(balloon.IsActivated);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void SummonVillagersPutsAVillagerDraggedFarDownTheFieldAt27UnitsFromTheShip()
    {
        EnterBattleWithDeck();
        Shoot();
        // Bear's skill becomes Summon Villagers, as the villager defence challenge makes it.
        SkillPrefab<UltimateSkill_SummonVillagers>(summon =>
        {
            summon.groundMask_prefab = Resources.Load<GameObject>("Prefabs/Particles/Summon_Mark");
            summon.ui_hint_prefab = Resources.Load<GameObject>("Prefabs/UI/SkillHint_Point");
            summon.ui_hint_prefab.AddComponent<UISkillHintPointView>();
        });
        GameObject bear = player.CurrentHero.MyGameObject;
        bear.GetComponent<HeroSpellCaster>().SetSkill((UltimateSkill)Singleton<SkillPool>.Instance.GetSkillLogicInstance("UltimateSkill_SummonVillagers", bear.transform, 1));
        skillButton.SetSkill(player.CurrentHero);
        // With the hint turned off, the touch below goes straight to placing.
        battle.isDisableSkillHint = true;
        player.AddEnergy(10);
        // The same press and animation calls as CastMeteor, plus five steps so the placing has
        // begun before the camera is moved.
        Press(skillButton.button);
        EngineHost.Step(100);
        HeroAnimCallback animation = bear.GetComponentInChildren<HeroAnimCallback>();
        animation.OnSpellAnimHit();
        animation.OnSpellAnimFinish();
        EngineHost.Step(5);

        // The camera high over the ship: a touch near the screen's top lands about 45 units down
        // the field. Time stands still while placing, so the mark shows where the villager will stand.
        Camera.main.transform.parent.position = Vector3.up * 30f;
        Vector2 far = new Vector2(Screen.width * 0.5f, Screen.height * 0.9f);
        Input.SetTouches(new Touch { fingerId = 0, position = far, phase = TouchPhase.Began });
        EngineHost.Step(1);
        Input.SetTouches(new Touch { fingerId = 0, position = far, phase = TouchPhase.Moved });
        EngineHost.Step(1);
        Input.SetTouches();
        // The mark's z must lie 27 units below the stage's z, compared to three decimal places.
        Assert.Equal(battle.CurrentStage.transform.position.z - 27f, GameObject.Find("Summon_Mark(Clone)").transform.position.z, 3);
    }

    [Fact]
    public void PressingAHeroIconSwitchesToItsHeroOnTheShipAndASecondPressInTheCooldownIsRefused()
    {
        EnterBattleWithDeck();
        Shoot();
        // Icons come in deck order, so icons[1] is PolarBear and icons[2] is Clown.
        List<HeroIconPair> icons = ui.heroSequenceUI.getHeroIconPairList();
        Hero polarBear = icons[1].hero;
        HeroLogic bear = player.CurrentHero.MyGameObject.GetComponent<HeroLogic>();

        Press(icons[1].icon.button);
        // The second press comes straight after the first, inside the switch cooldown, so the
        // current hero must stay PolarBear.
        Press(icons[2].icon.button);
        Assert.Same(polarBear, player.CurrentHero);
        EngineHost.Step(30);
        Assert.False(bear.onShip);
        Assert.True(polarBear.MyGameObject.GetComponent<HeroLogic>().onShip);
        // The skill button shows the new hero's cost once the switch is done.
        Assert.Equal(polarBear.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill.EnergyCost.ToString(), skillButton.energyText.text);
        int energy = player.CurrentEnergy;
        // 600 more steps must bring in some energy, so play goes on after the switch.
        EngineHost.Step(600);
        Assert.True(player.CurrentEnergy > energy);
    }

    [Fact]
    public void PassiveEquippedInTheHeroScreenIsMadeAtBattleStartAndBoostsTheWaterHeroes()
    {
        Hero polarBear = null;
        float damage = 0f;
        EnterBattleWithDeck(() =>
        {
            polarBear = player.heroInventory.GetHero(10002);
            // Read inside before, ahead of equipping, so this is the value without the passive.
            damage = polarBear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue;
            player.AddSkill("PassiveSkill_Charging", 1);
            polarBear.EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_Charging"), 2, 1);
            SkillPrefab<PassiveSkill_Charging>(charging => charging.fx_buff = Resources.Load<GameObject>("Prefabs/Particles/Charging_Buff"));
        });

        Assert.NotNull(polarBear.MyGameObject.GetComponentInChildren<PassiveSkill_Charging>());
        // Level 1: damage x1.1.
        Assert.Equal(damage * 1.1f, polarBear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);
    }

    [Fact]
    public void ChargingOfLevel4DisabledInTheBattleTakesItsBoostsOffTheWaterHeroes()
    {
        Hero polarBear = null;
        float attack = 0f;
        float magic = 0f;
        EnterBattleWithDeck(() =>
        {
            polarBear = player.heroInventory.GetHero(10002);
            attack = polarBear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue;
            // Both values are read before equipping, as the bases the disabled skill must restore.
            magic = polarBear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue;
            player.AddSkill("PassiveSkill_Charging", 4);
            polarBear.EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_Charging"), 2, 4);
            SkillPrefab<PassiveSkill_Charging>(charging => charging.fx_buff = Resources.Load<GameObject>("Prefabs/Particles/Charging_Buff"));
        });
        PassiveSkill_Charging charging = polarBear.MyGameObject.GetComponentInChildren<PassiveSkill_Charging>();
        // Level 4: magic x1.15.
        Assert.Equal(magic * 1.15f, polarBear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);

        // Disabling the component in play must return both attack and magic to their values from
        // before the battle.
        charging.enabled = false;
        Assert.Equal(attack, polarBear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);
        Assert.Equal(magic, polarBear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);
    }

    [Fact]
    public void CapacitorOfLevel4DisabledInTheBattleTakesItsBoostsOffTheHeroes()
    {
        Hero bear = null;
        float attack = 0f;
        float magic = 0f;
        EnterBattleWithDeck(() =>
        {
            // Clown of the Nature element, as the skill needs one Nature hero in the deck.
            player.heroInventory.GetHero(10003).Element = ElementType.Nature;
            bear = player.heroInventory.GetHero(10001);
            attack = bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue;
            magic = bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue;
            player.AddSkill("PassiveSkill_Capacitor", 4);
            bear.EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_Capacitor"), 2, 4);
            SkillPrefab<PassiveSkill_Capacitor>(capacitor => capacitor.fx_buff = Resources.Load<GameObject>("Prefabs/Particles/Capacitor_Buff"));
        });
        PassiveSkill_Capacitor capacitor = bear.MyGameObject.GetComponentInChildren<PassiveSkill_Capacitor>();
        // Level 4: magic x1.13.
        Assert.Equal(magic * 1.13f, bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);

        capacitor.enabled = false;
        Assert.Equal(attack, bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);
        Assert.Equal(magic, bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);
    }

    [Fact]
    public void BoostAttackGainsAStackOfAttackWhileNoHeroIsHitAndAHitTakesItAway()
    {
        Hero bear = null;
        float attack = 0f;
        float magic = 0f;
        EnterBattleWithDeck(() =>
        {
            bear = player.heroInventory.GetHero(10001);
            attack = bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue;
            magic = bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue;
            player.AddSkill("PassiveSkill_BoostAttack_2", 1);
            bear.EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_BoostAttack_2"), 2, 1);
            // baseInterval is set to 1 on the prefab, so stacks build after a second without a
            // hit.
            SkillPrefab<PassiveSkill_BoostAttack_2>(boost => boost.baseInterval = 1);
        });
        Assert.NotNull(bear.MyGameObject.GetComponentInChildren<PassiveSkill_BoostAttack_2>());

        // Below level 3 a hit on a hero clears the stacks.
        Action hit = () => ExecuteEvents.Execute<IOnAppyDamage>(bear.MyGameObject, null, (x, y) => x.OnApplyDamage(new CalculatedDamageData(1, Relation.none, false), true));
        // A hit at the very start finds no stacks, so attack stays at its base value.
        hit();
        Assert.Equal(attack, bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);

        // Level 1: a stack of 3 attack after a second without a hit; magic stays as it was.
        EngineHost.Step(70);
        Assert.Equal(attack + 3f, bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);
        Assert.Equal(magic, bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);
        hit();
        Assert.Equal(attack, bear.GetAttribute(CharacterAttributeName.HighLevelAttack).CurrentValue, 3);
        Assert.Equal(magic, bear.GetAttribute(CharacterAttributeName.HighLevelNumber).CurrentValue, 3);
    }

    // The scene's directional light with its logic.
    static MainLightLogic MainLight()
    {
        // The object is inactive while its components are added and is activated last. The logic's
        // start-up therefore finds mainDirectionalLight already set.
        GameObject lightObject = new GameObject("Directional Light");
        lightObject.SetActive(false);
        MainLightLogic mainLight = lightObject.AddComponent<MainLightLogic>();
        mainLight.mainDirectionalLight = lightObject.AddComponent<Light>();
        lightObject.SetActive(true);
        return mainLight;
    }

    [Fact]
    public void AtNightAStageWithNoLightingOfItsOwnShowsTheGlobalNight()
    {
        LightingPreset night = new LightingPreset();
        night.fogData.enabled = true;
        night.directionalLightData.intenstity = 0.2f;
        // The night preset is added to the global pool inside before, so it is there when the
        // battle starts.
        EnterBattleWithDeck(() => Singleton<GlobalConfiguration>.Instance.lightingPresetPool.presets.Add(new LightingPresetPool.MomentPreset { moment = DayMoment.night, preset = night }));
        // The stage's own pool is replaced with an empty one, so the stage has no lighting of its
        // own and the global preset applies.
        battle.CurrentStage.Data.lightingPresetPool = new LightingPresetPool();
        MainLightLogic mainLight = MainLight();

        // A switch with true is instant, so the fog and the intensity of 0.2 hold at once without
        // stepping.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, true);
        Assert.True(RenderSettings.fog);
        Assert.Equal(0.2f, mainLight.mainDirectionalLight.intensity, 3);
    }

    [Fact]
    public void AThunderFlashShowsForAMomentAndAnInstantSwitchDuringItKeepsTheNewLight()
    {
        LightingPreset noon = new LightingPreset();
        noon.directionalLightData.enabled = true;
        noon.directionalLightData.intenstity = 1f;
        LightingPreset night = new LightingPreset();
        night.directionalLightData.enabled = true;
        night.directionalLightData.intenstity = 0.2f;
        EnterBattleWithDeck(() =>
        {
            Singleton<GlobalConfiguration>.Instance.lightingPresetPool.presets.Add(new LightingPresetPool.MomentPreset { moment = DayMoment.noon, preset = noon });
            Singleton<GlobalConfiguration>.Instance.lightingPresetPool.presets.Add(new LightingPresetPool.MomentPreset { moment = DayMoment.night, preset = night });
        });
        battle.CurrentStage.Data.lightingPresetPool = new LightingPresetPool();
        MainLightLogic mainLight = MainLight();
        // An instant switch to noon makes 1 the light the flash returns to.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.noon, true);

        // The flash lasts 0.05 s: still lit the next frame, back to the noon light after it.
        mainLight.PlayThunder();
        EngineHost.Step(1);
        // One step after PlayThunder the light is at the flash intensity of 3. Ten steps later it
        // is back at noon's 1.
        Assert.Equal(3f, mainLight.mainDirectionalLight.intensity, 3);
        EngineHost.Step(10);
        Assert.Equal(1f, mainLight.mainDirectionalLight.intensity, 3);

        // Night comes at once while the flash is lit: the flash ends on the night light.
        mainLight.PlayThunder();
        // An instant switch while the flash is lit. The flash must end on night's 0.2, not on the
        // noon value it started from.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, true);
        EngineHost.Step(10);
        Assert.Equal(0.2f, mainLight.mainDirectionalLight.intensity, 3);
    }

    [Fact]
    public void DayComingBackAfterNightFellBlendsFromTheNightLight()
    {
        LightingPreset noon = new LightingPreset();
        noon.directionalLightData.enabled = true;
        noon.directionalLightData.intenstity = 1f;
        LightingPreset night = new LightingPreset();
        night.directionalLightData.enabled = true;
        night.directionalLightData.intenstity = 0.2f;
        EnterBattleWithDeck(() =>
        {
            Singleton<GlobalConfiguration>.Instance.lightingPresetPool.presets.Add(new LightingPresetPool.MomentPreset { moment = DayMoment.noon, preset = noon });
            Singleton<GlobalConfiguration>.Instance.lightingPresetPool.presets.Add(new LightingPresetPool.MomentPreset { moment = DayMoment.night, preset = night });
        });
        battle.CurrentStage.Data.lightingPresetPool = new LightingPresetPool();
        MainLightLogic mainLight = MainLight();
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.noon, true);
        // A blended switch to night, and 90 steps later the light has reached night's 0.2.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.night, false);
        EngineHost.Step(90);
        Assert.Equal(0.2f, mainLight.mainDirectionalLight.intensity, 3);

        // The first frame of the blend back to noon still shows about the night light.
        Singleton<GlobalDayTimeController>.Instance.SwitchToMoment(DayMoment.noon, false);
        EngineHost.Step(1);
        // One step into the blend back to noon, the light must be between 0.2 and 0.4, so the
        // blend starts from the night light and not from noon's 1.
        Assert.InRange(mainLight.mainDirectionalLight.intensity, 0.2f, 0.4f);
    }

    [Fact]
    public void ANightLevelStartsAtNight()
    {
        EnterBattleWithDeck(null, DayMoment.night);

        // After the 300 steps of EnterBattleWithDeck, the battle must be in its stage and the day
        // controller at night.
        Assert.Equal(BattleController.State.inStage, battle.CurrentBattleState);
        Assert.Equal(DayMoment.night, Singleton<GlobalDayTimeController>.Instance.currentDayMoment);
    }

    [Fact]
    public void IconsOfADeckTheGameFillsShowHitPointsAndSwitchNeitherToAFallenHeroNorToTheHeroInPlay()
    {
        // An empty deck: the game fills it at the battle's start.
        EnterBattleWithDeck(() => player.heroSequence.heros.Clear());
        List<HeroIconPair> icons = ui.heroSequenceUI.getHeroIconPairList();
        Assert.Equal(3, icons.Count);
        Hero first = player.CurrentHero;
        Assert.Same(first, icons[0].hero);
        Assert.Equal(first.MyHealth.CurrentHP.ToString(), icons[0].icon.hpNum.text);

        // CalculatedDamageData.Max sent straight to PolarBear brings it down, and two steps later
        // its icon reads "0".
        ExecuteEvents.Execute<IOnAppyDamage>(icons[1].hero.MyGameObject, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));
        EngineHost.Step(2);
        Assert.Equal("0", icons[1].icon.hpNum.text);
        Press(icons[1].icon.button);
        Press(icons[0].icon.button);
        Assert.Same(first, player.CurrentHero);
        // Neither press, on the fallen hero or on the hero in play, started a switch, so the
        // cooldown is still 0.
        Assert.Equal(0f, battle.SwitchHeroCooldownProcess);
    }

    [Fact]
    public void DuringDesperateStruggleTheSkillButtonDoesNothing()
    {
        EnterBattleWithDeck(() =>
        {
            player.AddSkill("PassiveSkill_DesperateStruggle", 1);
            player.heroInventory.GetHero(10001).EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_DesperateStruggle"), 2, 1);
            // The prefab's baseDuration is 5 seconds, so the struggle is still running when the
            // button is pressed.
            SkillPrefab<PassiveSkill_DesperateStruggle>(struggle => struggle.baseDuration = 5f);
        });
        Shoot();
        player.AddEnergy(10);
        GameObject bear = player.CurrentHero.MyGameObject;

        // Bear's fatal hit starts the count-down.
        ExecuteEvents.Execute<IOnAppyDamage>(bear, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));
        Assert.False(battle.canCastSkill);
        Press(skillButton.button);

        // The press that follows starts no spell.
        Assert.False(battle.IsHeroCastingSpell);
    }

    [Fact]
    public void AHeroInAShortDesperateStruggleOutlivesASecondFatalHitUntilItsCountDownEnds()
    {
        EnterBattleWithDeck(() =>
        {
            player.AddSkill("PassiveSkill_DesperateStruggle", 1);
            player.heroInventory.GetHero(10001).EquipSkill(Singleton<SkillPool>.Instance.GetSkill("PassiveSkill_DesperateStruggle"), 2, 1);
            SkillPrefab<PassiveSkill_DesperateStruggle>(struggle =>
            {
                // A 2-second count-down, plus a timer prefab with a Fill image for the death mark.
                // A WorldUILogic is created below before the first hit.
                struggle.baseDuration = 2f;
                struggle.deathmarkTimerPrefab = Resources.Load<GameObject>("Prefabs/UI/DeathMarkTimer");
                Child(struggle.deathmarkTimerPrefab, "Fill").AddComponent<Image>();
            });
        });
        new GameObject("WorldUI").AddComponent<WorldUILogic>();
        Shoot();
        GameObject bear = player.CurrentHero.MyGameObject;
        IHealth health = bear.GetComponent<IHealth>();
        Action fatalHit = () => ExecuteEvents.Execute<IOnAppyDamage>(bear, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));

        // The count-down of 2 s follows 3 s of slow motion; a second fatal hit 4.5 s in does nothing.
        fatalHit();
        // Time.time is scaled time, so during the slow motion the loop needs more steps to cover
        // the same 4.5 seconds.
        float start = Time.time;
        while (Time.time - start < 4.5f)
            EngineHost.Step(1);
        fatalHit();
        // 4.5 seconds in, the second fatal hit leaves the hero alive.
        Assert.False(health.IsDead);

        // At the count-down's end the hero falls.
        while (Time.time - start < 5.5f)
            EngineHost.Step(1);
        Assert.True(health.IsDead);
    }

    [Fact]
    public void IceBlockTalentSavesTheHeroInPlayFromAFatalHit()
    {
        EnterBattleWithDeck();
        Shoot();
        IHealth health = player.CurrentHero.MyGameObject.GetComponent<IHealth>();
        // PolarBear's talent, of the talent data.
        TalentPassive iceBlock = (TalentPassive)Singleton<TalentPool>.Instance.GetTalent("iceblock");
        // The talent is started on PolarBear's hero while Bear is in play, so it must guard the
        // hero in play rather than only its owner.
        iceBlock.Start(player.heroInventory.GetHero(10002));
        try
        {
            ExecuteEvents.Execute<IOnAppyDamage>(player.CurrentHero.MyGameObject, null, (x, y) => x.OnApplyDamage(CalculatedDamageData.Max, true));
        }
        finally
        {
            // End runs in finally, so the talent is stopped even if the damage call throws.
            iceBlock.End(null);
        }
        Assert.False(health.IsDead);
    }
}
