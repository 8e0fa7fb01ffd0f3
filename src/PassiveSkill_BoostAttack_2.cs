/*
 * Grants stacking bonuses to the HighLevelAttack attribute of every hero in the current player's
 * sequence, plus a particle aura that grows with the stack count. A coroutine runs every frame,
 * advances a shared timer and adds a stack each time the timer reaches Interval. The hero-damaged
 * event resets that timer and removes or clears stacks. AddStack, RemoveStack and ClearStack keep
 * StackLevel, the single magicMod modifier and the aura in step.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Builds up attack stacks while no hero takes damage. From level 3 a hit costs one stack; below
/// that a hit clears them all.
/// </summary>
public class PassiveSkill_BoostAttack_2 : PassiveSkill
{
    public bool IsStackable { get; set; }
    public int StackLevel { get; set; }
    /// <summary>
    /// Integer division raises the cap by one every two levels. With baseMaxStack 5, levels 1–2
    /// give 5, levels 3–4 give 6 and level 5 gives 7. The setter writes baseMaxStack, so reading
    /// the property back returns the assigned value plus the level bonus.
    /// </summary>
    public int MaxStackLevel { get { return baseMaxStack + (level - 1) / 2; } set { baseMaxStack = value; } }
    public GameObject fx_aura_prefab;
    private ParticleSystem fx_aura_instance;

    public int baseInterval = 20;
    public int intervalReduction = -1;
    /// <summary>
    /// This is the number of seconds without damage needed per stack. intervalReduction is
    /// negative, so with the defaults level 1 waits 20 s and level 5 waits 20 − 4 = 16 s.
    /// </summary>
    int Interval { get { return baseInterval + intervalReduction * (level - 1); } }

    public int baseMagicModValue = 3;
    public float magicModValueIncrement = 1f;
    float MagicModValuePerStack { get { return baseMagicModValue + (level - 1) * magicModValueIncrement; } }

    [Header("Lvl3+ Lose 1 stack if damaged")]
    public bool loseOneStackIfDamaged;

    public int baseMaxStack = 5;

    AttributeModifier magicMod;
    float timer = 0;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 3)
            {
                loseOneStackIfDamaged = true;
            }
        }
    }

    void OnEnable()
    {
        StartCoroutine(CheckHeroDamagedCoroutine());
        DamagableHeroLogic.OnHeroDamaged += DamagableHeroLogic_OnHeroDamaged;
    }
    void OnDisable()
    {
        ClearStack();
        DamagableHeroLogic.OnHeroDamaged -= DamagableHeroLogic_OnHeroDamaged;
    }
    void Awake()
    {
        // The modifier is built once, with the per-stack value for the level at Awake. AddStack
        // and RemoveStack overwrite its value with the running total, so a later level change
        // shows up at the next stack change.
        magicMod = new AttributeModifier(MagicModValuePerStack, AttributeModifierAlgorithmType.Addition);
    }
    void DamagableHeroLogic_OnHeroDamaged(Hero arg1, CalculatedDamageData arg2)
    {
        // A second hit before the coroutine's next tick finds timer at 0 and changes nothing.
        // Resetting timer to 0 restarts the wait for the next stack.
        if (timer > 0)
        {
            if (loseOneStackIfDamaged)
            {
                RemoveStack();
            }
            else
            {
                ClearStack();
            }
        }

        timer = 0;
    }
    IEnumerator CheckHeroDamagedCoroutine()
    {
        // The predicate runs every frame and always returns false, so this WaitUntil never ends
        // and serves as a per-frame update loop.
        yield return new WaitUntil(() =>
        {
            if (timer < Interval)
            {
                timer = timer + Time.deltaTime;
            }
            else
            {
                AddStack();
                // The timer restarts just above zero, so a hit right after a new stack, before the
                // next tick, still passes the timer > 0 test in the damage handler.
                timer = 0.01f;
            }
            return false;
        });
    }

    public void AddStack(int level = 1)
    {
        if (StackLevel < MaxStackLevel)
        {
            StackLevel += 1;

            // The first stack creates the aura once, under the ship's heroStandPoint, and starts
            // it playing; later stacks only retune it.
            if (StackLevel == 1)
            {
                if (fx_aura_instance == null && fx_aura_prefab != null)
                {
                    GameObject fx_aura_instanceObject = Instantiate(fx_aura_prefab);
                    fx_aura_instanceObject.transform.SetParent(BattleController.Instance.Ship.heroStandPoint);
                    fx_aura_instanceObject.transform.localPosition = Vector3.zero;
                    fx_aura_instance = fx_aura_instanceObject.GetComponent<ParticleSystem>();
                }
                if (fx_aura_instance != null)
                {
                    fx_aura_instance.Play();
                }
            }
            if (fx_aura_instance != null)
            {
                ParticleSystem.EmissionModule emissionModule = fx_aura_instance.emission;
                ParticleSystem.MinMaxCurve curve = emissionModule.rate;
                // Emission rate and spin scale with the stack count; for example, 3 stacks give a
                // rate of 15 and a rotateSpeed of 270.
                curve.constantMax = StackLevel * 5;
                emissionModule.rate = curve;

                AutoRotate autoRotate = fx_aura_instance.GetComponent<AutoRotate>();
                if (autoRotate != null)
                {
                    autoRotate.rotateSpeed = StackLevel * 90;
                }
            }

            foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            {
                // The modifier holds the total, not one stack's share. At 5 per stack, 3 stacks
                // set it to 15 on every hero.
                magicMod.value = MagicModValuePerStack * StackLevel;
                h.GetAttribute(CharacterAttributeName.HighLevelAttack).AddModifier(magicMod);
            }
        }
    }
    public void RemoveStack(int level = 1)
    {
        if (StackLevel > 0)
        {
            StackLevel -= 1;

            if (StackLevel == 0)
            {
                if (fx_aura_instance != null)
                {
                    fx_aura_instance.Stop();
                }
            }

            if (fx_aura_instance != null)
            {
                ParticleSystem.EmissionModule emissionModule = fx_aura_instance.emission;
                ParticleSystem.MinMaxCurve curve = emissionModule.rate;
                curve.constantMax = StackLevel * 5;
                emissionModule.rate = curve;

                AutoRotate autoRotate = fx_aura_instance.GetComponent<AutoRotate>();
                if (autoRotate != null)
                {
                    autoRotate.rotateSpeed = StackLevel * 90;
                }
            }
            foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            {
                magicMod.value = MagicModValuePerStack * StackLevel;
                // At zero stacks the modifier is removed rather than left in place with value 0.
                if (StackLevel > 0)
                {
                    h.GetAttribute(CharacterAttributeName.HighLevelAttack).AddModifier(magicMod);
                }
                else
                {
                    h.GetAttribute(CharacterAttributeName.HighLevelAttack).RemoveModifier(magicMod);
                }

            }
        }
    }
    public void ClearStack()
    {
        // Drops all stacks at once and removes magicMod from each non-null hero. It runs on a hit
        // below level 3 and when the component is disabled.
        StackLevel = 0;
        foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (h != null)
            {
                h.GetAttribute(CharacterAttributeName.HighLevelAttack).RemoveModifier(magicMod);
            }
            if (fx_aura_instance != null)
            {
                fx_aura_instance.Stop();
            }
        }
    }

}
