/// <summary>
/// The grades a finished battle got on each rated aspect, A best to E worst.
/// </summary>
public class StarRatingCollectiveData
{
    public enum Rating
    {
        A,
        B,
        C,
        D,
        E
    }

    public Rating rating_duration = Rating.E;
    public Rating rating_damageTaken = Rating.E;
    public Rating rating_deadTimes = Rating.E;
    public Rating rating_combo = Rating.E;
    public Rating rating_ballDrop = Rating.E;
    public Rating rating_directHit = Rating.E;
}
