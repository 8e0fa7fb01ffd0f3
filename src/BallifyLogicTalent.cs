/*
 * Subscribes this ballify variant to ball-hit, ball-out-of-bounds and flipper-hit events, and can
 * hand one object with a stack count to the inherited changeZombies coroutine.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class BallifyLogicTalent : BallifyLogic
{
	void OnEnable()
	{
        PinballPhysicalLogic.OnBallHitObject += ballHitObject;
		PinballGameLogic.OnBallifyBallOutOfBounds += onBallOutOfBounds;
		FlipperPhysicalLogic.OnFlipperHitBall += flipperHitBall;
	}

    public void changeZombie(GameObject obj, int stacks)
    {
		// Replaces the whole list, so only this object and its stacks are processed by the
		// coroutine.
		zombiesExorcised = new List<objectStacks>();
		zombiesExorcised.Add(new objectStacks(obj, stacks));


        StartCoroutine(changeZombies());
    }
}
