/// <summary>
/// A reward given by an event claim, and whether it was drawn at random.
/// </summary>
public class combinedReward
{
    public Reward myReward;
    public bool random;

    public combinedReward(Reward reward, bool isRandom)
    {
        myReward = reward;
        random = isRandom;
    }
}
