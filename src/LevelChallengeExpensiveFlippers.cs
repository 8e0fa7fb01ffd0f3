/*
 * Makes flipper use cost energy. While tracking, every flipper contact with a ball and every
 * flipper hit on a zombie takes 1 energy from the current player. StartTracking and StopTracking
 * add and remove the two static handlers alongside the base behaviour.
 */
using UnityEngine; 

public class LevelChallengeExpensiveFlippers : LevelChallengeMod
{
    public LevelChallengeExpensiveFlippers()
    {
        type = Type.expensiveFlippers;
    }

    public override void StartTracking()
    {
        base.StartTracking();

        FlipperPhysicalLogic.OnFlipperHitBall += FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie += AfterFlipperHitZombie;
    }

    public override void StopTracking()
    {
        base.StopTracking();

        FlipperPhysicalLogic.OnFlipperHitBall -= FlipperPhysicalLogic_OnFlipperHitBall;
        FlipperGameLogic.afterFlipperHitZombie -= AfterFlipperHitZombie;
    }

    void CostEnergy()
    {
        Singleton<GlobalGameController>.Instance.CurrentPlayer.LoseEnergy(1);
    }

    private void FlipperPhysicalLogic_OnFlipperHitBall(FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot)
    {
        CostEnergy();
    }
    
    private void AfterFlipperHitZombie(FlipperGameLogic flipper, GameObject zombie, CalculatedDamageData damageData)
    {
        CostEnergy();
    }
}
