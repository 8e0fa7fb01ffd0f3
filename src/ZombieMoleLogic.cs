/// <summary>
/// A zombie that travels underground and announces each time it comes out.
/// </summary>
public class ZombieMoleLogic : ZombieLogic
{
    public static event System.Action<ZombieMoleLogic> OnMoleExitUnderground;

    public override void CrawlOntoGround(System.Action<ZombieLogic> onOutOfGround)
    {
        base.CrawlOntoGround(zombie =>
        {
            if (onOutOfGround != null)
                onOutOfGround(zombie);
            if (OnMoleExitUnderground != null)
                OnMoleExitUnderground(this);
        });
    }
}
