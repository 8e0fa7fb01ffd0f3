/// <summary>
/// One line of a chat: who says it, on which side, how fast it is typed (0 or less: the default
/// pace) and how hard the box shakes; manualSkip waits for a tap before the next line.
/// </summary>
[System.Serializable]
public class SingleDialogData
{
    public CharacterAvatar speaker;
    public string content;
    public LeftRight leftRight;
    public bool manualSkip;
    public float speechRate;
    public Extent shake;
}
