/// <summary>
/// Base of the static data a Character loads (HeroData, ZombieData).
/// </summary>
[System.Serializable]
public abstract class CharacterData
{
}
