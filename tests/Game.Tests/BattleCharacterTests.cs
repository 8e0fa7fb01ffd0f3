using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// Balls, flippers and zombies meeting, with each object made of the components its prefab
/// carries.
/// </summary>
public class BattleCharacterTests : IDisposable
{
    public BattleCharacterTests()
    {
        EngineHost.Reset();
        // The settings set the layer masks (ballLayer, enemyLayer, ...) the battle code tests against.
        new GlobalSettings();
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    class DeathRecorder : MonoBehaviour, IDeath
    {
        public int deaths;
        public void OnDeath(int deadWay = 0, bool random = true) { deaths++; }
        public void OnDisappear() { }
    }

    static GameObject Ball(Vector3 position)
    {
        GameObject go = new GameObject("ball");
        go.layer = LayerMask.NameToLayer("Pinball");
        go.tag = GlobalSettings.tag_player;
        go.transform.position = position;
        go.AddComponent<Rigidbody>().useGravity = false;
        go.AddComponent<SphereCollider>().radius = 0.5f;
        go.AddComponent<PinballPhysicalLogic>();
        return go;
    }

    /// <summary>
    /// A flipper paddle 3 wide along x, with its kick anchor 2 behind it (+z).
    /// </summary>
    static FlipperPhysicalLogic Flipper(ShipItemSlot slot, Vector3 position)
    {
        GameObject go = new GameObject("flipper_" + slot);
        go.layer = LayerMask.NameToLayer("Flipper");
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = new Vector3(3f, 1f, 0.5f);
        FlipperPhysicalLogic flipper = go.AddComponent<FlipperPhysicalLogic>();
        go.AddComponent<FlipperGameLogic>();
        flipper.slot = slot;
        flipper.kickAnchor = new GameObject("kickAnchor").transform;
        flipper.kickAnchor.SetParent(go.transform);
        flipper.kickAnchor.localPosition = new Vector3(0f, 0f, 2f);
        return flipper;
    }

    [Fact]
    public void FlipperPressKicksTheTouchingBallAlongGetKickDirection()
    {
        FlipperPhysicalLogic flipper = Flipper(ShipItemSlot.left, Vector3.zero);
        GameObject ball = Ball(new Vector3(1f, 0f, -0.7f));
        GameObject farBall = Ball(new Vector3(1f, 0f, -5f));
        PinballPhysicalLogic kicked = null;
        FlipperPhysicalLogic.FlipperBallEvent onHit = (sender, b, slot) => kicked = b;
        FlipperPhysicalLogic.OnFlipperHitBall += onHit;
        try
        {
            EngineHost.Step(1);
            flipper.Press();
        }
        finally
        {
            FlipperPhysicalLogic.OnFlipperHitBall -= onHit;
        }

        Vector3 expected = FlipperPhysicalLogic.GetKickDirection(flipper.kickAnchor.position, ball.transform.position) * flipper.kickBallSpeed;
        Vector3 velocity = ball.GetComponent<PinballPhysicalLogic>().MyRigidBody.velocity;
        Assert.Equal(expected.x, velocity.x, 3);
        Assert.Equal(expected.z, velocity.z, 3);
        // The kick leaves from the anchor behind the paddle through the ball: forward (-z) and to
        // the ball's side (+x).
        Assert.True(velocity.z < 0f && velocity.x > 0f);
        Assert.Same(ball.GetComponent<PinballPhysicalLogic>(), kicked);
        Assert.Equal(Vector3.zero, farBall.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void BothFlippersPressedWithinTheWaitAreADoublePressOtherwiseASinglePress()
    {
        FlipperPhysicalLogic left = Flipper(ShipItemSlot.left, new Vector3(3f, 0f, 0f));
        FlipperPhysicalLogic right = Flipper(ShipItemSlot.right, new Vector3(-3f, 0f, 0f));
        int both = 0, single = 0;
        Action onBoth = () => both++;
        Action onSingle = () => single++;
        FlipperPhysicalLogic.OnBothFlippersPressed += onBoth;
        FlipperPhysicalLogic.OnSingleFlippersPressed += onSingle;
        try
        {
            left.Press();
            EngineHost.Step(2);
            right.Press();
            EngineHost.Step(left.maxWaitForPartnerFrame + 2);
            Assert.Equal(1, both);
            Assert.Equal(0, single);

            left.Release();
            left.Press();
            EngineHost.Step(left.maxWaitForPartnerFrame + 2);
            Assert.Equal(1, both);
            Assert.Equal(1, single);
        }
        finally
        {
            FlipperPhysicalLogic.OnBothFlippersPressed -= onBoth;
            FlipperPhysicalLogic.OnSingleFlippersPressed -= onSingle;
        }
    }

    /// <summary>
    /// The battle as the scene holds it: the controller with its combo manager and a stage, and the
    /// player whose current hero is the first of its party.
    /// </summary>
    static Hero StartBattle(out LevelLogic stage)
    {
        GameObject controllerObject = new GameObject("BattleController");
        BattleController controller = controllerObject.AddComponent<BattleController>();
        controller.comboManager = controllerObject.AddComponent<ComboManager>();
        stage = new GameObject("Stage").AddComponent<LevelLogic>();
        typeof(BattleController).GetField("stages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new List<LevelLogic> { stage });
        // The zombie modifiers Initalize sets up for a level without extra zombie strength.
        foreach (string mod in new[] { "globalZombieHpMod", "globalZombieAttackMod", "globalZombieElemAttackMod", "globalZombieMovespeedMod" })
            typeof(BattleController).GetField(mod, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, new AttributeModifier(1f, AttributeModifierAlgorithmType.LinearMultiplication));

        GlobalGameController game = Singleton<GlobalGameController>.Instance;
        // The boot (loading saves and configuration) is left out: the player is set up here.
        game.enabled = false;
        Player player = game.gameObject.AddComponent<Player>();
        typeof(GlobalGameController).GetProperty("CurrentPlayer").SetValue(game, player);
        Hero hero = new Hero("Knight");
        hero.LoadData(new HeroData { id = 1, name = "Knight", Element = ElementType.Fire, BaseHighLvlHealth = 100, BaseHighLvlAttack = 50, BaseHighLvlMagic = 20 });
        // Every hit is a critical one.
        hero.GetAttribute(CharacterAttributeName.CritChance).AddModifier(new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal));
        player.heroSequence.AddHero(hero);
        return hero;
    }

    static GameObject SpawnZombie(LevelLogic stage, out Zombie zombie)
    {
        GameObject go = ZombiePrefab.Spawn(new ZombieData { name = "Farmer", Element = ElementType.Nature, Health = 1000, Attack = 10, Defense = 5, MovementSpeed = 1, AttackInterval = 2, AttackRange = 1, CritDamageMultiplier = 1 }, out zombie);
        ExecuteEvents.Execute<IActive>(go, null, (x, y) => x.SetActive(true));
        stage.AddZombie(go);
        // A second zombie on the stage keeps the last-zombie critical bonus out.
        GameObject other = new GameObject("another zombie");
        other.layer = go.layer;
        stage.AddZombie(other);
        return go;
    }

    [Fact]
    public void BallHittingZombieDealsTheCalculatedDamageAndAZombieAtZeroHpDies()
    {
        Hero hero = StartBattle(out LevelLogic stage);
        GameObject zombieObject = SpawnZombie(stage, out Zombie zombie);
        DeathRecorder death = zombieObject.AddComponent<DeathRecorder>();
        // In the air, as a ball shot from the cannon.
        GameObject ball = Ball(new Vector3(0f, 1f, 1f));
        PinballGameLogic pinball = ball.AddComponent<PinballGameLogic>();
        // The ball's inspector values: attack, element attack, crit chance and crit damage all count.
        pinball.damageParam = new DamageCalculator.Param(1f, 1f, 1f, 1f);
        IHealth health = zombieObject.GetComponent<IHealth>();
        EngineHost.Step(1);
        int hpBefore = health.CurrentHP;

        CalculatedDamageData expected = DamageCalculator.Calculate(hero, zombie, 1, ball, pinball.damageParam);
        Collision hit = new Collision(zombieObject.GetComponent<Collider>(), new ContactPoint(new Vector3(0f, 0f, 0.5f), Vector3.forward));
        ball.SendMessage("OnCollisionEnter", hit);

        // Fire is strong against nature, and the hero's hits are all critical.
        Assert.Equal(Relation.strong, expected.elementEffect);
        Assert.True(expected.isCritical);
        Assert.Equal(hpBefore - expected.damage, health.CurrentHP);
        Assert.Equal(0, death.deaths);

        health.CurrentHP = 1;
        EngineHost.Step(20);
        ball.SendMessage("OnCollisionEnter", hit);
        Assert.Equal(0, health.CurrentHP);
        Assert.True(health.IsDead);
        Assert.Equal(1, death.deaths);
    }

    [Fact]
    public void ABallHitOnAZombieWithAHealthLockTakesItDownToTheLockAndNoFurther()
    {
        Hero hero = StartBattle(out LevelLogic stage);
        GameObject zombieObject = SpawnZombie(stage, out Zombie zombie);
        DeathRecorder death = zombieObject.AddComponent<DeathRecorder>();
        // Its health may not drop below half of its maximum.
        zombieObject.GetComponent<DamagableZombieLogic>().lockHealthThreshold = 0.5f;
        GameObject ball = Ball(new Vector3(0f, 1f, 1f));
        PinballGameLogic pinball = ball.AddComponent<PinballGameLogic>();
        pinball.damageParam = new DamageCalculator.Param(1f, 1f, 1f, 1f);
        IHealth health = zombieObject.GetComponent<IHealth>();
        EngineHost.Step(1);
        int floor = health.MaxHP / 2;
        health.CurrentHP = floor + 1;

        CalculatedDamageData expected = DamageCalculator.Calculate(hero, zombie, 1, ball, pinball.damageParam);
        Collision hit = new Collision(zombieObject.GetComponent<Collider>(), new ContactPoint(new Vector3(0f, 0f, 0.5f), Vector3.forward));
        ball.SendMessage("OnCollisionEnter", hit);

        // The hit is worth more than the one point left above the lock.
        Assert.True(expected.damage > 1);
        Assert.Equal(floor, health.CurrentHP);
        Assert.False(health.IsDead);
        Assert.Equal(0, death.deaths);
    }
}
