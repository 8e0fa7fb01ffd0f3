/*
 * Poisons a character with damage over time. Start works out the damage per tick, either from
 * fixedDamage when it is set or from the sender through DamageCalculator with a Nature elemental
 * param, then tints the target and spawns a particle. Update drains poisonDegree and deals damage
 * once per second, and Die removes the tint and particle once the degree runs out. AddStack
 * refills the degree and raises the tick damage by 30% of the base per stack, up to ten stacks.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectPoison : BattleEffect {
    private static string poinsonParticlePath = GlobalGameAssetManager.GetResourcePath("ParticleZombiePoisoned", PrefabsGenre.Particles);

    private static GameObject poisonParticlePrefab;
    private GameObject poisonParticleInstance;
    public float poisonDegree = 1f;
    /// <summary>
    /// Start overwrites this with 1 / Duration, so a degree of 1 reaches zero after Duration
    /// seconds and a degree of 2 takes twice as long.
    /// </summary>
    private float poisonSizeDecreaseSpeed = 0.2f;
    private float poisonDamageInterval = 1f;
    private float poisonDamageIntervalTimer;
    private float poisonDamageMultiplier = 0.5f;

    /// <summary>
    /// Lowest allowed calculated tick damage. Die also resets baseDotDamage to this value.
    /// </summary>
    private int defaultDotDamage = 1;
    private int baseDotDamage = 1;
    /// <summary>
    /// When positive, each tick uses this value as-is instead of calculating from the sender. Die
    /// resets it to 0.
    /// </summary>
    public int fixedDamage = 0;
    private Character targetCharacter;
    private AttributeModifier speedMod;

    private CalculatedDamageData dotDamage;
    private DamageCalculator.Param dotDamageParam;

    private Color TintMaxColor = new Color(0f,0.8235294f,0.1294118f);
    private EffectableObjectColorMod colorMod;
    
    public BattleEffectPoison(Character _sender) {
        attribute.name = BattleEffectName.poisoned;
        attribute.element = ElementType.Nature;
        sender = _sender;
        genes = BattleEffectGenre.dot;
        colorMod = new EffectableObjectColorMod("BattleEffectPoison", true, TintMaxColor, false, Color.black);
        // Nature element with element relations considered. Start sets elementMultiplier to 0.5
        // before calculating.
        dotDamageParam = DamageCalculator.Param.Elemental;
        dotDamageParam.considerElementRelation = true;
        dotDamageParam.element = ElementType.Nature;
        dotDamageParam.individualElementType = true;
        isStackable = true;
        maxStackLevel = 10;
        if (poisonParticlePrefab == null)
            poisonParticlePrefab = Resources.Load<GameObject>(poinsonParticlePath);
    }

    public GameObject Target {
        get {
            return target;
        }
    }

    public float PoisonDegree {
        get {
            return this.poisonDegree;
        }
    }

    public override void ClearReference() {
        poisonParticlePrefab = null;
    }

    public override void Start(GameObject _target) {
        base.Start(_target);

        // targetCharacter is looked up only for targets on the enemy layer. Otherwise it keeps its
        // current value, which is then passed to DamageCalculator.
        if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {
            IAttributeContainerReference<Character> characterHolder = target.GetComponent<IAttributeContainerReference<Character>>();
            if (characterHolder != null) {
                targetCharacter = characterHolder.GetClassInstance();
            }
        }
        // A degree of 0 or less becomes 1, so the poison always starts with something to drain.
        if (param.initDegree <= 0f)
            param.initDegree = 1f;
        poisonDegree = param.initDegree;
        poisonParticleInstance = BattleController.Instance.gameObjectPool.Spawn(poisonParticlePrefab, target.transform.position + Vector3.up * 0.2f, null);
        poisonDamageIntervalTimer = poisonDamageInterval;
        poisonSizeDecreaseSpeed = 1f / this.Duration;
        stackLevel = 1;

        if(target_Effectable != null)
        {
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        if (this.fixedDamage > 0)
        {
            baseDotDamage = fixedDamage;
            dotDamage.damage = baseDotDamage;
        }
        else
        {
            dotDamageParam.elementMultiplier = poisonDamageMultiplier;
            if (sender != null)
            {
                dotDamage = DamageCalculator.Calculate(sender, targetCharacter, 1f, sender.MyGameObject, dotDamageParam);
            }
            else
            {
                dotDamage = CalculatedDamageData.One;
            }
            // Calculated damage is at least 1 per tick, and that value becomes the base AddStack
            // scales.
            dotDamage.damage = Mathf.Max(dotDamage.damage, defaultDotDamage);
            baseDotDamage = dotDamage.damage;
        }   
    }

    public override void Update() {
        if(!isActive)
        {
            return;
        }
        base.Update();
        if (poisonDegree > 0f) {
            poisonDegree -= poisonSizeDecreaseSpeed * Time.deltaTime;
            if (poisonParticleInstance != null)
                poisonParticleInstance.transform.position = target.transform.position;
        }
        else if (poisonDegree < 0f) {
            poisonDegree = 0f;
            Die();
        }

        //when do damage
        if (poisonDamageIntervalTimer < 0f) {
            // Damage lands on the frame after the timer drops below zero, and then the timer
            // restarts at one second.
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => x.OnApplyDamage(dotDamage, true));
            poisonDamageIntervalTimer = poisonDamageInterval;
        }
        else if (poisonDamageIntervalTimer > 0f) {
            poisonDamageIntervalTimer -= Time.deltaTime;
        }
    }

    public override void Die() {
        // Cleanup runs only while the effect is active.
        if(!isActive)
        {
            return;
        }
        this.fixedDamage = 0;
        this.baseDotDamage = defaultDotDamage;
        if (target_Effectable != null)
        {
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }
        if (poisonParticleInstance != null) {
            BattleController.Instance.gameObjectPool.AddObjectToPool(poisonParticleInstance);
            poisonParticleInstance = null;
        }
        poisonDegree = 0f;
        poisonDamageIntervalTimer = 0f;
        base.Die();
    }

    /// <summary>
    /// Works only while the effect is active and stackable. Each call refills the degree to 1 and,
    /// below the cap of 10, adds a stack: with a base of 10, stack 3 gives (int)(10 * 1.6) = 16 and
    /// stack 10 gives 37.
    /// </summary>
    public override void AddStack(int level = 1) {
        if (!isStackable || !isActive)
            return;
        poisonDegree = 1f;
        if (stackLevel < this.MaxStackLevel)
        {
            stackLevel = stackLevel + 1;
            dotDamage.damage = (int)(baseDotDamage * (1 + 0.3f * (stackLevel - 1)));
        }
    }
}
