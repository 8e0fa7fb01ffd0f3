/// <summary>
/// Upgrades to props, named by prop then effect, such as crate drops or axe spin.
/// </summary>
public enum upgradeType
{
    crate_drop,
    crate_splinters,
    crate_explosive_damage,
    crate_explosive_fire,
    barrel_gold,
    barrel_explosion,
    axe_damage,
    axe_spin,
    bell_giantbell,
    poisoncloud_durationdamage,
    poisoncloud_movementspeed,
    statue_shield_freeze,
    statue_shield_duration
}
