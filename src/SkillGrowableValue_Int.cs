/// <summary>
/// A skill value that starts at baseValue when the skill reaches level and grows by growth each
/// level after it; below that level it is 0 (the feature is not unlocked yet).
/// </summary>
[System.Serializable]
public class SkillGrowableValue_Int
{
    public int level = 1;
    public int baseValue;
    public int growth;

    public int finalValue(int skillLevel)
    {
        if (skillLevel < level)
            return 0;
        return baseValue + growth * (skillLevel - level);
    }
}
