/*
 * Turns a zombie into a temporary high-HP tank that hurts itself every second and is killed when
 * its time runs out. Start sets the Hp attribute to at least 30000 with an Equal modifier, fills
 * current HP to the new maximum, and sizes the self damage so that the whole maximum is spread
 * over the duration. Update applies that damage about once a second and sends OnDeath once the
 * timer passes zero. Any failure while changing HP is logged and ends the effect. SetSize reads
 * target, so it needs Start to have run first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectTank : BattleEffect {

    /// <summary>
    /// Lowest HP value the tank's Hp modifier may be set to.
    /// </summary>
    const int MIN_HP_MODIFIER = 30000;

    float sizeMultiplier = 1.3f;

    CalculatedDamageData selfDamageData;
    int selfDamage_interval = 1;    //per second
    float selfDamage_lastTime;

    IHealth targetHealth;

    AttributeModifier hpModifier;

    public BattleEffectTank(Character _sender) {
        attribute.name = BattleEffectName.tank;
        attribute.element = ElementType.None;

        this.sender = _sender;
        genes = BattleEffectGenre.none;
        durationFade = false;
        canBePurged = false;
        isStackable = false;
        dieOnTargetDeath = false;

        hpModifier = new AttributeModifier(MIN_HP_MODIFIER, AttributeModifierAlgorithmType.Equal);
    }

    /// <summary>
    /// Rejects a null zombie, bosses, the SuicideBomb type, and zombies that have no IHealth.
    /// </summary>
    public static bool CanAddTankEffectToTarget(ZombieLogic zombieLogic) {
        if(zombieLogic == null) {
            return false;
        }
        if(zombieLogic.isBoss || zombieLogic.zombieName == "SuicideBomb") {
            return false;
        }
        IHealth target = zombieLogic.GetComponent<IHealth>();
        if (target == null) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scales from the zombie's initial scale rather than its current one, so repeated calls do not
    /// stack up; with no ZombieLogic it starts from (1,1,1). For example, 1.3 on an initial scale
    /// of 2 gives 2.6.
    /// </summary>
    public void SetSize(float _sizeMultiplier) {
        //set size
        Vector3 initScale = Vector3.one;
        ZombieLogic zl = target.GetComponent<ZombieLogic>();
        if(zl != null) {
            initScale = zl.getInitScale();
        }
        target.transform.localScale = initScale * _sizeMultiplier;
    }

    public override void Start(GameObject _target) {
        base.Start(_target);
        if (!isActive) {
            Die();
            return;
        }

        if (param.duration <= 0) {
            Debug.LogError("fTime <= 0");
            Die();
            return;
        }

        timer = Duration;
        selfDamage_lastTime = Time.time;

        //add hp to the target
        try {

            targetHealth = target.GetComponent<IHealth>();

            IAttributeContainerReference<Character> charRef = target.GetComponent<IAttributeContainerReference<Character>>();
            Character targetChar = charRef.GetClassInstance();

            CustomAttribute targetAttrHp = targetChar.GetAttribute(CharacterAttributeName.Hp);

            // For example, a MaxHP of 5000 with initDegree 2 gives 10000, which the floor raises
            // to 30000; a MaxHP of 20000 with degree 2 gives 40000.
            int maxHp = Mathf.CeilToInt(targetHealth.MaxHP * param.initDegree);
            maxHp = Mathf.Max(maxHp, MIN_HP_MODIFIER);

            hpModifier.value = maxHp;

            targetAttrHp.AddModifier(hpModifier);

            // The health component's maximum is copied from the attribute after the modifier is
            // added, and current HP is then filled up to it.
            targetHealth.MaxHP = targetAttrHp.CurrentIntValue;
            // The self damage per tick is MaxHP divided by Duration; for example, 30000 over 10
            // seconds gives 3000 each second.
            targetHealth.CurrentHP = targetHealth.MaxHP;

            //set damage of self damage
            selfDamageData.damage = Mathf.RoundToInt(targetHealth.MaxHP / Duration);

        } catch {
            // Any exception in the block, such as a missing component, is logged with the target's
            // name, and the effect dies.
            Debug.LogErrorFormat("Failed to modify the hp of target {0} in battle effect tank", target.name);
            Die();
        }
        
        
    }

    public override void Update() {

        if (!isActive) {
            return;
        }

        //self damage
        if(Time.time - selfDamage_lastTime > selfDamage_interval) {
            // Uses Time.time, so a tick fires on the first frame more than 1 second after the last
            // one, and the clock resets to that frame's time.
            selfDamage_lastTime = Time.time;
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) => { x.OnApplyDamage(selfDamageData, true); });
        }

        if (timer > 0f) {
            timer -= Time.deltaTime;
        } else if (timer < 0f) {
            timer = 0f;
            // A timer below zero kills the target through IDeath before the effect itself dies.
            ExecuteEvents.Execute<IDeath>(target, null, (x, y) => { x.OnDeath(0, true); });
            Die();
            return;
        }
    }

    /// <summary>
    /// The base cleanup runs first, and then the cached health reference is cleared.
    /// </summary>
    public override void Die() {
        base.Die();
        targetHealth = null;
    }
}
