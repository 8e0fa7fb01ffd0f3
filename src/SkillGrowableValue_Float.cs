/// <summary>
/// A skill value that starts at baseValue when the skill reaches level and grows by growth each
/// level after it; below that level it is 0 (the feature is not unlocked yet).
/// </summary>
[System.Serializable]
public class SkillGrowableValue_Float
{
    public int level = 1;
    public float baseValue;
    public float growth;

    public float finalValue(int skillLevel)
    {
        if (skillLevel < level)
            return 0;
        return baseValue + growth * (skillLevel - level);
    }
}
