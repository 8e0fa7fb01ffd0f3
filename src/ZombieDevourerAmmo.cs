/// <summary>
/// A projectile the devourer spits; all of them die with the devourer.
/// </summary>
public class ZombieDevourerAmmo : GenericAmmo
{
}
