using UnityEngine;

/// <summary>
/// Adds damageBonus to every ball hit on an enemy in this battle.
/// </summary>
[System.Serializable]
public class PrebattleItemAttackBuff : PrebattleItem
{
    public static int damageBonus;

    public int bonus = 10;

    public PrebattleItemAttackBuff()
    {
        currency = ItemType.gold;
        price = 500;
    }

    public override void runBooster()
    {
        damageBonus = bonus;
    }

    public override void reset()
    {
        base.reset();
        damageBonus = 0;
    }

    /// <summary>
    /// The boost flash on the hit target.
    /// </summary>
    public static void spawnFX(GameObject target)
    {
        GameObject fx = GlobalGameAssetManager.LoadAndInstantiate(GlobalGameAssetManager.GetResourcePath("Particle_HeroBoost_1", PrefabsGenre.Particles));
        if (fx != null)
        {
            fx.transform.position = target.transform.position;
        }
    }
}
