/// <summary>
/// Odd feats with the currencies: lucky digits (all digits the same) or running out of them.
/// </summary>
[System.Serializable]
public class SpecialUniqueQuest : Quest
{
    public enum countType
    {
        LuckyDigitOneCurrency,
        LuckyDigitAllCurrencies,
        BankruptOneCurrency,
        BankruptAllCurrencies
    }

    public countType myType;

    /// <summary>
    /// Returns 1 when the number has at least minDigits digits and all of them are the same, e.g.
    /// "7777" with 4, and 0 otherwise.
    /// </summary>
    public static int checkLuckyCondition(string number, int minDigits)
    {
        if (string.IsNullOrEmpty(number) || number.Length < minDigits)
        {
            return 0;
        }
        for (int i = 1; i < number.Length; i++)
        {
            if (number[i] != number[0])
            {
                return 0;
            }
        }
        return 1;
    }

    protected override string ConditionKey
    {
        get { return "quest_SpecialUniqueQuest_" + myType; }
    }
}
