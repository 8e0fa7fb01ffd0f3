/// <summary>
/// How the chance of a survival-mode spawn moves: it starts at initWeght, changes after each
/// success or failure and stays within minWeight..maxWeight, from phase minPhase on.
/// </summary>
[System.Serializable]
public class SurvivalModeSpawnerAttribute
{
    public float initWeght;
    public float minWeight;
    public float maxWeight = 100f;
    public float weightChangeOnSuccess;
    public float weightChangeOnFailure;
    public int minPhase;
}
