/// <summary>
/// Clown animation logic that follows the finished evolve animation with a fancy dance.
/// </summary>
public class HeroClownAnimLogic : HeroAnimLogic
{
    /// <summary>
    /// Fires when evolve anim finishes
    /// </summary>
    public override void OnAnimEvovleFinished()
    {
        base.OnAnimEvovleFinished();
        OnAnimDance(DanceType.fancy);
    }
}
