using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Battle effects, a level challenge and a passive skill reaching zombies through the message bus
/// (ExecuteEvents), with each zombie made of the components its prefab carries.
/// </summary>
public class BattleEffectTests : IDisposable
{
    public BattleEffectTests()
    {
        EngineHost.Reset();
        // The settings set the layer masks (enemyLayer, ...) the battle code tests against.
        new GlobalSettings();
        stage = StartBattle();
    }

    readonly LevelLogic stage;

    public void Dispose()
    {
        EngineHost.Reset();
    }

    /// <summary>
    /// The battle as the scene holds it: the controller with its object pool and a stage, and the
    /// player whose current hero is the first of its party. The boot (saves, configuration) is
    /// left out.
    /// </summary>
    static LevelLogic StartBattle()
    {
        BattleController controller = new GameObject("BattleController").AddComponent<BattleController>();
        controller.gameObjectPool = controller.gameObject.AddComponent<GameObjectPool>();
        LevelLogic stage = new GameObject("Stage").AddComponent<LevelLogic>();
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new List<LevelLogic> { stage });
        // The zombie modifiers a level without extra zombie strength sets (all x1).
        foreach (string mod in new[] { "globalZombieHpMod", "globalZombieAttackMod", "globalZombieElemAttackMod", "globalZombieMovespeedMod" })
            typeof(BattleController).GetField(mod, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new AttributeModifier(1f, AttributeModifierAlgorithmType.LinearMultiplication));

        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        game.enabled = false;
        Player player = game.gameObject.AddComponent<Player>();
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        Hero hero = new Hero("Knight");
        hero.LoadData(new HeroData { id = 1, name = "Knight", Element = ElementType.Water, BaseHighLvlHealth = 100, BaseHighLvlAttack = 50, BaseHighLvlMagic = 20 });
        player.heroSequence.AddHero(hero);
        return stage;
    }

    static GameObject SpawnZombie(out Zombie zombie)
    {
        return ZombiePrefab.Spawn(new ZombieData { name = "Farmer", Health = 100, Attack = 10, MovementSpeed = 2, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 }, out zombie);
    }

    static void Activate(GameObject zombieObject)
    {
        ExecuteEvents.Execute<IActive>(zombieObject, null, (x, y) => x.SetActive(true));
    }

    static float Value(Character character, CharacterAttributeName name)
    {
        return character.GetAttribute(name).CurrentValue;
    }

    [Fact]
    public void ChillReachesZombieThroughIEffectableSlowsItAndEndsAfterItsDuration()
    {
        GameObject zombieObject = SpawnZombie(out Zombie zombie);
        Activate(zombieObject);

        BattleEffect chill = new BattleEffectChill(zombie);
        chill.param.duration = 2f;
        bool reached = ExecuteEvents.Execute<IEffectable>(zombieObject, null, (x, y) => x.Add(chill, false));

        IEffectable effectable = zombieObject.GetComponent<IEffectable>();
        Assert.True(reached);
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
        // Chill multiplies move speed (2) by its degree (0.4) and the attack interval (2) by 1.5.
        Assert.Equal(0.8f, Value(zombie, CharacterAttributeName.MovementSpeed), 3);
        Assert.Equal(3f, Value(zombie, CharacterAttributeName.AttackInterval), 3);

        EngineHost.Step(90);
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));

        EngineHost.Step(40);
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.Equal(2f, Value(zombie, CharacterAttributeName.MovementSpeed), 3);
        Assert.Equal(2f, Value(zombie, CharacterAttributeName.AttackInterval), 3);
    }

    [Fact]
    public void FreezeReplacesChillAndAFrozenZombieTakesNoChill()
    {
        GameObject zombieObject = SpawnZombie(out Zombie zombie);
        Activate(zombieObject);
        IEffectable effectable = zombieObject.GetComponent<IEffectable>();
        effectable.Add(new BattleEffectChill(zombie));

        // The freeze's start particle, with the particle system its prefab carries.
        Resources.Load<GameObject>(GlobalGameAssetManager.GetResourcePath("ZombieFroze_start", PrefabsGenre.Particles)).AddComponent<ParticleSystem>();
        BattleEffect frozen = new BattleEffectFrozen(zombie);
        frozen.param.duration = 1f;
        effectable.Add(frozen);
        Assert.True(effectable.ContainsEffect(BattleEffectName.frozen));
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.True(zombieObject.GetComponent<IFaintable>().InFaint);

        effectable.Add(new BattleEffectChill(zombie));
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));

        EngineHost.Step(70);
        Assert.False(effectable.ContainsEffect(BattleEffectName.frozen));
        Assert.Equal(2f, Value(zombie, CharacterAttributeName.MovementSpeed), 3);
    }

    [Fact]
    public void FuryOnAZombieEndsWithItsImmunityAndDefensePenaltyTakenOff()
    {
        GameObject zombieObject = SpawnZombie(out Zombie zombie);
        Activate(zombieObject);
        IEffectable effectable = zombieObject.GetComponent<IEffectable>();

        BattleEffect fury = new BattleEffectFury(zombie);
        fury.param.duration = 1f;
        effectable.Add(fury);
        // Raging, the zombie loses 10 armour and takes no other effect.
        Assert.Equal(-10f, Value(zombie, CharacterAttributeName.Armor), 3);
        effectable.Add(new BattleEffectChill(zombie));
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));

        EngineHost.Step(70);
        Assert.False(effectable.ContainsEffect(BattleEffectName.fury));
        Assert.Equal(0f, Value(zombie, CharacterAttributeName.Armor), 3);
        effectable.Add(new BattleEffectChill(zombie));
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
    }

    [Fact]
    public void ExorcisedWithoutDurationLastsItsDefaultAndEachStackTakesThreeArmour()
    {
        GameObject zombieObject = ZombiePrefab.Spawn(new ZombieData { name = "Farmer", Health = 100000, Attack = 10, MovementSpeed = 2, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 }, out Zombie zombie);
        Activate(zombieObject);
        IEffectable effectable = zombieObject.GetComponent<IEffectable>();

        // No duration is set, so the effect takes its default of 10 s.
        BattleEffect exorcised = new BattleEffectExorcised(null);
        effectable.Add(exorcised);
        Assert.Equal(-3f, Value(zombie, CharacterAttributeName.Armor), 3);
        exorcised.AddStack(2);
        Assert.Equal(-9f, Value(zombie, CharacterAttributeName.Armor), 3);
        exorcised.RemoveStack(1);
        Assert.Equal(-6f, Value(zombie, CharacterAttributeName.Armor), 3);

        EngineHost.Step(610);
        Assert.False(effectable.ContainsEffect(BattleEffectName.exorcised));
        Assert.Equal(0f, Value(zombie, CharacterAttributeName.Armor), 3);
    }

    [Fact]
    public void CharmOnAZombieItCannotTurnLeavesItsOtherEffectsAndGoes()
    {
        // Only some zombie types can be charmed; a Brute is not one of them.
        GameObject zombieObject = ZombiePrefab.Spawn(new ZombieData { name = "Brute", Health = 100, Attack = 10, MovementSpeed = 2, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 }, out Zombie zombie);
        zombieObject.tag = GlobalSettings.tag_zombie;
        Activate(zombieObject);
        IEffectable effectable = zombieObject.GetComponent<IEffectable>();
        effectable.Add(new BattleEffectChill(zombie));

        BattleEffect charm = new BattleEffectCharm(null);
        charm.param.duration = 5f;
        effectable.Add(charm);
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
        Assert.False(effectable.ContainsEffect(BattleEffectName.charm));
        Assert.False(charm.IsActivated);
    }

    [Fact]
    public void ZombieMoveFasterChallengeChangesEachZombieActivatedWhileItRuns()
    {
        LevelChallengeZombieMoveFaster challenge = new LevelChallengeZombieMoveFaster();
        challenge.StartTracking();
        Assert.Equal(LevelChallenge.State.running, challenge.state);

        GameObject zombieObject = SpawnZombie(out Zombie zombie);
        Activate(zombieObject);

        // Move speed 2 gets +0.5 and health 100 x0.9; the health component follows the new max.
        Assert.Equal(2.5f, Value(zombie, CharacterAttributeName.MovementSpeed), 3);
        Assert.Equal(90f, Value(zombie, CharacterAttributeName.Health), 3);
        Assert.Equal(90, zombieObject.GetComponent<IHealth>().MaxHP);

        challenge.StopTracking();
        GameObject later = SpawnZombie(out Zombie laterZombie);
        Activate(later);
        Assert.Equal(2f, Value(laterZombie, CharacterAttributeName.MovementSpeed), 3);
    }

    [Fact]
    public void AttackOfTitanLeavesASmallSplitZombieAliveAfterItsThirtySeconds()
    {
        LevelChallenge challenge = LevelChallenge.GetChallengeInstance(new LevelChallengeData(LevelChallenge.Type.attackOfTitan) { param1 = "2" });
        challenge.StartTracking();

        // A zombie split from a giant: activated, then set to its small size (0.5 to 0.8).
        GameObject child = SpawnZombie(out _);
        child.tag = GlobalSettings.tag_zombie;
        Activate(child);
        child.transform.localScale = Vector3.one * 0.6f;

        // Only a giant near the ground is split after 30 s; a small one lives on.
        EngineHost.Step(31 * 60);
        Assert.False(child.GetComponent<IHealth>().IsDead);
        challenge.StopTracking();
    }

    [Fact]
    public void BlizzardSkillChillsTheStageZombiesWhenItsDelayEnds()
    {
        new GameObject("skill").AddComponent<PassiveSkill_Blizzard>();
        GameObject zombieObject = SpawnZombie(out Zombie zombie);
        Activate(zombieObject);
        stage.AddZombie(zombieObject);
        IEffectable effectable = zombieObject.GetComponent<IEffectable>();

        // The first blizzard comes initBlizzardDelay (10 s) after the skill starts.
        EngineHost.Step(590);
        Assert.False(effectable.ContainsEffect(BattleEffectName.chill));
        EngineHost.Step(20);
        Assert.True(effectable.ContainsEffect(BattleEffectName.chill));
        // At level 1 the chill degree is 0.75: move speed 2 becomes 1.5.
        Assert.Equal(1.5f, Value(zombie, CharacterAttributeName.MovementSpeed), 3);

        // A zombie that comes up during the blizzard is chilled as well.
        GameObject late = SpawnZombie(out _);
        Activate(late);
        Assert.True(late.GetComponent<IEffectable>().ContainsEffect(BattleEffectName.chill));
    }
}
