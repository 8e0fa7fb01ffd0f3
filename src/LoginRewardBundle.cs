/// <summary>
/// The login reward lists by the player's best survival score: the last entry whose threshold
/// the score meets applies, so entries go by rising threshold.
/// </summary>
[System.Serializable]
public class LoginRewardBundle
{
    public Tier[] list = new Tier[0];

    [System.Serializable]
    public class Tier
    {
        public int threshold;
        public QuestReward loginRewardList = new QuestReward();
    }
}
