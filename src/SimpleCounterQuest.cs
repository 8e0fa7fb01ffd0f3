/// <summary>
/// Counts one kind of game event.
/// </summary>
[System.Serializable]
public class SimpleCounterQuest : Quest
{
    /// <summary>
    /// Each member's name becomes part of the quest's condition key.
    /// </summary>
    public enum countType
    {
        UseGacha,
        Clutch,
        PatientZero,
        BallChangeCounter,
        BallFireCounter,
        BallRetrieveCounter,
        BallNegativeImpact,
        BallWhiff,
        ElementalSuperiority,
        ElementalInferiority,
        ElementalNeutrality,
        KilledByFlipper,
        KillBystander
    }

    public countType myType;

    protected override string ConditionKey
    {
        // Enum concatenation uses the member name, so myType BallWhiff yields
        // quest_SimpleCounterQuest_BallWhiff.
        get { return "quest_SimpleCounterQuest_" + myType; }
    }
}
