/// <summary>
/// Makes zombies light and loose. While tracking, the controller overrides zombie rigidbody mass to
/// 0.1 and unlocks horizontal position constraints. Each activated zombie also gets a
/// KnockDownOnBounce component unless it already has one. StopTracking sets the mass override back
/// to -1, relocks the constraints and stops adding components.
/// </summary>
public class LevelChallengeEmptyShell : LevelChallengeSpecialMode
{
    public LevelChallengeEmptyShell()
    {
        type = Type.emptyShell;
    }

    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleController>.Instance.overrideZombieRigidbodyMass = 0.1f;
        SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints = true;

        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        SingleInstance<BattleController>.Instance.overrideZombieRigidbodyMass = -1f;
        SingleInstance<BattleController>.Instance.unlockZombieHorizontalPositionConstraints = false;

        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        var knockDown = zombie.gameObject.GetComponent<KnockDownOnBounce>();
        if (knockDown == null)
            zombie.gameObject.AddComponent<KnockDownOnBounce>();
    }
}
