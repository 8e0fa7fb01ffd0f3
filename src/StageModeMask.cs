/// <summary>
/// Flags of what a stage coordinate point allows; tested with a bitwise and.
/// </summary>
[System.Flags]
public enum StageModeMask
{
    enemyCanAttack = 1
}
