/// <summary>
/// Researchable props, one per member, plus the ship's default launcher.
/// </summary>
public enum researchType
{
    prop_crate,
    prop_crate_explosive,
    prop_barrel,
    prop_axe,
    prop_bell,
    prop_poisoncloud,
    prop_statue_shield,
    ship_launcher_default
}
