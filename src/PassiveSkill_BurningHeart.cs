/*
 * From battle start, lowers every hero's current and maximum health by a level-scaled fraction,
 * unless a onePunchMan challenge is present. It also cuts damage the ship takes from fire-element
 * zombies and shows an aura on the ship. The Level setter precomputes the health loss, fire
 * reduction and per-burning-zombie mana values that the handlers read. Mana regeneration and the
 * ignite damage both scale with the number of alive zombies carrying the burn effect. The
 * registered flag limits the ship damage hook and the aura to a single setup per enable.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_BurningHeart : PassiveSkill
{
    [Header("Level 1-5")]
    public GameObject auraVfxPrefab;
    public float baseHealthPercentLost;
    public float healthPercentLostPerLevel;
    public float baseFireDamageReduction;
    public float fireDamageReductionPerLevel;

    [Header("Level 3-5")]
    public float baseManaRegenPerBurningZombie;
    public float manaRegenPerBurningZombiePerLevel;
    public float calculateManaRegenEveryXSeconds;
    public CharacterAttributeModifier attributeModifierData;

    protected AttributeModifier attributeModifier;

    [Header("Level 5")]
    public float comboRequiredToIgnite;
    public float igniteDuration;
    public float damageScalePerBurningZombie;

    protected float calculatedHealthPercentLost;
    protected float calculatedFireDamageReduction;
    protected float calculatedManaRegenPerBurningZombie;

    protected float calculatedDamagePer5Combo
    {
        get
        {
            // The value follows the current hero's HighLevelMagic at the moment it is read. A
            // scale of 0.5 with magic 200 gives 100 per burning zombie.
            return damageScalePerBurningZombie * GlobalGameController.Instance.CurrentPlayer.CurrentHero.Attribute_HighLevelMagic.CurrentValue;
        }
    }

    protected virtual float ModifierValue { get { return this.calculateManaRegen(); } }

    protected GameObject auraInstance;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;

            // Using value − 1 makes level 1 use the base amounts; mana regen counts from level 3
            // instead and stays 0 below it. For example, a base of 0.1 with 0.05 per level gives
            // 0.2 health lost at level 3.
            calculatedHealthPercentLost = baseHealthPercentLost + (healthPercentLostPerLevel * (value - 1));
            calculatedFireDamageReduction = baseFireDamageReduction + (fireDamageReductionPerLevel * (value - 1));
            if (Level >= 3)
            {
                calculatedManaRegenPerBurningZombie = baseManaRegenPerBurningZombie + (manaRegenPerBurningZombiePerLevel * (value - 3));
            }
            else
            {
                calculatedManaRegenPerBurningZombie = 0;
            }
        }
    }
    private void OnEnable()
    {
        // The ship damage handler is hooked through onBattleBegan, when the battle begins or here
        // if it has already begun.
        BattleController.OnBattleBegan += onBattleBegan;
        if (BattleController.Instance != null && BattleController.Instance.IsBattleBegan)
            onBattleBegan();
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        StartCoroutine(DelayStart());
    }
    private void OnDisable()
    {
        BattleController.OnBattleBegan -= onBattleBegan;
        DamagableShip.beforeSufferDamage -= beforeShipSufferDamage;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        // Clearing registered lets the next enable hook the ship handler and create the aura
        // again.
        registered = false;
        if (auraInstance != null)
        {
            Destroy(auraInstance);
            auraInstance = null;
        }
    }

    bool registered;
    protected virtual IEnumerator DelayStart()
    {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);
        yield return new WaitUntil(() => BattleController.Instance.challenges != null);
        // The wait on challenges guarantees the list exists before FindIndex searches it.
        if (BattleController.Instance.challenges.FindIndex(lc => lc.type == LevelChallenge.Type.onePunchMan) < 0)
        {
            HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
            for (int i = 0; i < heroSequence.heros.Count; i++)
            {
                Hero h = heroSequence.heros[i];
                // Both the max HP multiplier and the current HP are reduced; with 0.2 lost, an HP
                // attribute of 1000 leaves the hero at 800.
                h.MyGameObject.GetComponent<DamagableHeroLogic>().maxHpMultiplier = 1 - calculatedHealthPercentLost;
                h.MyGameObject.GetComponent<IHealth>().CurrentHP = (int)(h.GetAttribute((int)CharacterAttributeName.HP).CurrentValue * (1 - calculatedHealthPercentLost));
            }
        }
    }
    protected IEnumerator calculateManaRegenRoutine()
    {
        yield return new WaitUntil(() => BattleController.Instance.IsBattleBegan);
        // The timer starts full, so the first application comes one interval after the battle
        // begins and then repeats every interval.
        float timer = calculateManaRegenEveryXSeconds;
        while (true)
        {
            if (timer <= 0)
            {
                timer = calculateManaRegenEveryXSeconds;
                applyManaRegen();
            }
            timer -= Time.deltaTime;
            yield return null;
        }
    }
    void applyManaRegen()
    {
        HeroSequence heroSequence = GlobalGameController.Instance.CurrentPlayer.heroSequence;
        // ModifierValue is read once per pass, so the burning zombies are counted once for all
        // heroes.
        float modValue = ModifierValue;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero h = heroSequence.heros[i];
            attributeModifier.value = modValue;
            h.GetAttribute((int)attributeModifierData.attributeName).AddModifier(attributeModifier);
        }
    }
    float calculateManaRegen()
    {
        // Below level 3 nothing is counted. Otherwise 3 burning zombies at 2 each give 6. As a
        // side effect, modDuration on the shared data is set to the interval.
        if (Level < 3)
            return 0;

        int numOfBurningZombie = 0;
        foreach (var zombie in BattleController.Instance.CurrentStage.alivedZombies)
        {
            if (zombie.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.burn))
            {
                numOfBurningZombie++;
            }
        }
        attributeModifierData.modDuration = calculateManaRegenEveryXSeconds;
        return numOfBurningZombie * calculatedManaRegenPerBurningZombie;
    }
    void igniteZombie()
    {
        //Look For zombie to ignite
        GameObject zombieToIgnite = BattleController.Instance.CurrentStage.alivedZombies[Random.Range(0, BattleController.Instance.CurrentStage.alivedZombies.Count)];

        //Burn Effect
        BattleEffect effect = BattleEffectPool.Instance.Get(BattleEffectName.burn, owner);
        effect.param.duration = igniteDuration;
        effect.param.initDegree = 1f;

        if (effect != null)
        {
            ExecuteEvents.Execute<IEffectable>(zombieToIgnite, null, (x, y) => x.Add(effect, false));
        }
        //Damage
        CalculatedDamageData damageData = new CalculatedDamageData();

        int numOfBurningZombie = 0;
        foreach (var zombie in BattleController.Instance.CurrentStage.alivedZombies)
        {
            if (zombie.GetComponent<EffectableObject>().ContainsEffect(BattleEffectName.burn))
            {
                numOfBurningZombie++;
            }
        }
        // Burning zombies are counted after the burn is sent, and the damage is truncated to int;
        // for example, 100 per zombie with 3 burning gives 300.
        damageData.damage = (int)(calculatedDamagePer5Combo * numOfBurningZombie);
        damageData.source = GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject;
        ExecuteEvents.Execute<IOnAppyDamage>(zombieToIgnite, null, (x, y) => x.OnApplyDamage(damageData, true));
    }
    void onBattleBegan()
    {
        // The guard prevents a second hook and a second aura when both the event and the direct
        // call in OnEnable fire.
        if (!registered)
        {
            DamagableShip.beforeSufferDamage += beforeShipSufferDamage;
            registered = true;

            auraInstance = Instantiate(auraVfxPrefab);
            auraInstance.transform.SetParent(BattleController.Instance.Ship.transform);
            auraInstance.transform.localPosition = Vector3.zero;
        }
    }
    void ComboManager_OnComboAdded(int curCombo)
    {
    }
    void beforeShipSufferDamage(DamagableShip ship, ref CalculatedDamageData damageData)
    {
        if (damageData.damage > 0)
        {
            ZombieLogic zombieLogic = damageData.source.GetComponent<ZombieLogic>();

            if (zombieLogic != null && zombieLogic.ZombieInstance.Element == ElementType.Fire)
            {
                // Damage is reduced by the fraction and clamped at 0: 120 damage with a 0.25
                // reduction becomes 90, and a reduction above 1 gives 0. The ref parameter carries
                // the change back to the ship.
                damageData.damage = (int)Mathf.Clamp(damageData.damage - (damageData.damage * calculatedFireDamageReduction), 0, 100000000f);
            }
        }
    }
}
