public enum LevelMode
{
    normal,
    adventure,
    story,
    stage,
    survival,
    weekly
}
