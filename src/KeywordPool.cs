using System.Collections.Generic;

/// <summary>
/// Named on/off switches that talents and challenges turn on while they run, read by the battle
/// effects they change. A keyword never set is off.
/// </summary>
public class KeywordPool : Singleton<KeywordPool>
{
    private Dictionary<string, bool> keywords = new Dictionary<string, bool>();

    protected KeywordPool() { }

    public bool IsKeywordTrue(string keyword)
    {
        bool value;
        return keywords.TryGetValue(keyword, out value) && value;
    }

    public void SetKeyword(string keyword, bool value)
    {
        keywords[keyword] = value;
    }
}
