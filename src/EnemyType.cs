/// <summary>
/// Enemy kinds; Zombie_Male is the only value defined here.
/// </summary>
public enum EnemyType
{
    Zombie_Male
}
