/// <summary>
/// A chance that grows with bad luck: a roll passes when below currentValue plus the bonus of
/// the failures since the last success; each failure adds valueMod_fail, a success clears it.
/// </summary>
[System.Serializable]
public class Weight
{
    public int currentValue;
    public int valueMod_fail;

    private int failBonus;

    public bool CompareValue(int roll)
    {
        return roll < currentValue + failBonus;
    }

    public void OnSuccess()
    {
        failBonus = 0;
    }

    public void OnFail()
    {
        failBonus += valueMod_fail;
    }
}
