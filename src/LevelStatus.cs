/// <summary>
/// Progress of one level point. unFinished is the default value, which SectionDoor reads as a level
/// already reached behind its door; new entries are added as locked.
/// </summary>
public enum LevelStatus
{
    unFinished,
    hasFinished,
    justUnlocked,
    locked
}
