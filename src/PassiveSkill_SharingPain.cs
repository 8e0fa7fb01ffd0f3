/*
 * Raises the damage passed through DamagableShip.beforeApplyDamageToHero and redirects it to the
 * living hero best able to survive it. It hooks that event while enabled and edits both the damage
 * and the target hero's GameObject through ref parameters. From level 5, a hit that lands on the
 * current hero and reaches the ship's current HP is split across the living heroes in proportion
 * to their HP. The other heroes' shares are applied to them directly and capped so they survive,
 * and the current hero's share is passed back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PassiveSkill_SharingPain : PassiveSkill
{
    [Header("Lvl5+ Sharing Fatal Damage")]
    public bool shareFatalDamage = false;
    public float baseExtraDamageMultiplier = 0.35f;
    public float extraDamageReduction = -0.03f;
    /// <summary>
    /// Shrinks per level because extraDamageReduction is negative: level 1 gives +35%, and level 5
    /// gives 0.35 + 4 × (−0.03) = 0.23. At level 5, 100 damage becomes (int)(100 × 1.23) = 123.
    /// </summary>
    private float ExtraDamageMultiplier
    {
        get { return baseExtraDamageMultiplier + (level - 1) * extraDamageReduction; }
    }
    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            if (level >= 5)
                shareFatalDamage = true;
        }
    }

    void OnEnable()
    {
        DamagableShip.beforeApplyDamageToHero += BeforeApplyDamageToHero;
    }

    void OnDisable()
    {
        DamagableShip.beforeApplyDamageToHero -= BeforeApplyDamageToHero;
    }

    private void BeforeApplyDamageToHero(DamagableShip ship, ref CalculatedDamageData damageData, ref GameObject heroGo)
    {
        // The boost is applied first, so every later comparison and split uses the raised damage.
        damageData.damage = (int)(damageData.damage * (1f + ExtraDamageMultiplier));

        int hpSum = 0;
        
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count < 0)
            return;
        Hero hero = null;
        foreach (Hero heros in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            if (heros.MyHealth.IsDead)
                continue;

            // hpSum counts only living heroes and is the denominator for every proportional share
            // below.
            hpSum += heros.MyHealth.CurrentHP;

            // Picks the living hero with the most HP among those who would survive the hit. If no
            // hero qualifies, the current hero takes it.
            if (damageData.damage < heros.MyHealth.CurrentHP)
            {
                if (hero == null)
                {
                    hero = heros;
                }
                else
                {
                    if (heros.MyHealth.CurrentHP > hero.MyHealth.CurrentHP)
                        hero = heros;
                }              
            }
        }
        Hero currentHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;
        if (hero == null)
            hero = currentHero;

        heroGo = hero.MyGameObject;

        // Splitting happens only when the current hero is the chosen target and the damage reaches
        // the ship's current HP.
        if(shareFatalDamage && hero == currentHero)
            if(damageData.damage >= ship.CurrentHP)
            {
                int orgDamage = damageData.damage;
                bool isKill = false;

                foreach (Hero heros in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                {
                    if (heros == currentHero)
                    {
                        // Example for the current hero's share: with HPs of 60 (current), 30 and
                        // 10 and 200 damage, the share is 60 / 100 × 200 = 120 ≥ 60. Its full
                        // remaining HP is then dealt and nothing is shared.
                        orgDamage = (int)((float)heros.MyHealth.CurrentHP / hpSum * damageData.damage);
                        if (orgDamage >= heros.MyHealth.CurrentHP || heros.MyHealth.CurrentHP <= 1)
                            isKill = true;
                    }
                }

                if(isKill)
                {
                    damageData.damage = currentHero.MyHealth.CurrentHP;
                }
                else
                {
                    // Example with the same HPs, 50 damage and a ship HP of 40: the other heroes
                    // take 15 and 5, each capped at HP − 1, and the current hero's 30 becomes the
                    // damage passed back.
                    foreach (Hero heros in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
                    {
                        if (heros.MyHealth.IsDead)
                            continue;

                        int tempDamage = (int)((float)heros.MyHealth.CurrentHP / hpSum * damageData.damage);
                        if (heros != Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
                        {
                            tempDamage = Mathf.Min(tempDamage, heros.MyHealth.CurrentHP-1);
                            var newDamageData = damageData;
                            newDamageData.damage = tempDamage;
                            ExecuteEvents.Execute<IOnAppyDamage>(heros.MyGameObject, null, (x, y) => x.OnApplyDamage(newDamageData));
                        }
                        else
                        {
                            orgDamage = tempDamage;
                            if (heros.MyHealth.CurrentHP <= 1)
                                orgDamage = 1;
                        }
                    }
                    damageData.damage = orgDamage;
                }
            }
    }
}
