/// <summary>
/// Describes one stimulation by its type, sender, element, priority and whether to show effects.
/// The constructor defaults priority to PRIORITY_EMPTY and showFx to true, and Empty has type None
/// and no sender.
/// </summary>
[System.Serializable]
public struct StimulationInfo {
    public const int PRIORITY_NO_ALERT = 2;
    public const int PRIORITY_EMPTY = 99;

    public StimulationType type;
    public IStimulator sender;
    public int priority;
    public ElementType elemenType;
    public bool showFx;

    public StimulationInfo(StimulationType _type, IStimulator _sender) {
        this.type = _type;
        this.sender = _sender;
        this.priority = PRIORITY_EMPTY;
        this.elemenType = ElementType.None;
        this.showFx = true;
    }

    public static StimulationInfo Empty = new StimulationInfo(StimulationType.None, null);
}
