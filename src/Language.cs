/// <summary>
/// Text languages; saved by number in the player's meta info, so new values go at the end.
/// </summary>
public enum Language
{
    enUS,
    zhCN,
    zhTW,
    ja,
    fr,
    de,
    ptPT,
    ru,
    es,
    th,
    jaJPMachine
}
