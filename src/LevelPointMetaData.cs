/// <summary>
/// The economy of one level point: its star rating and rewards.
/// </summary>
[System.Serializable]
public class LevelPointMetaData
{
    public int id;
    public StarRatingDynamicParameters starRatingParameters = new StarRatingDynamicParameters();
}
