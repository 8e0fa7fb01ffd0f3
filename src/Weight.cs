/// <summary>
/// A chance that changes with luck: a roll passes when below currentValue; each failure raises the
/// chance by valueMod_fail and a success sets it back to its base.
/// </summary>
[System.Serializable]
public class Weight
{
    public int baseValue;
    public int currentValue;
    public int valueMod_fail;

    public bool CompareValue(int roll)
    {
        return roll < currentValue;
    }

    public void OnSuccess()
    {
        currentValue = baseValue;
    }

    public void OnFail()
    {
        currentValue += valueMod_fail;
    }
}
