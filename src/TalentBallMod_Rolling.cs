/*
 * Base for rolling-ball talents: it holds glow colors and a rolling-count modifier for subclasses
 * and offers empty roll-over and knock-down hooks they can override.
 */
using UnityEngine;
using UnityEngine.EventSystems;


public class TalentBallMod_Rolling : TalentBallMod
{
	protected Color initGlowColor = Color.white;
	protected Color overrideGlowColor = Color.white;
	protected int maxRollingNumModifier;

	public virtual void RollOverFaintTarget(BallModifier_Rolling ballMod, GameObject target)
	{
	}

	public virtual void AfterKnockDownTarget(BallModifier_Rolling ballMod, GameObject target)
	{
	}

	public override void Die(BallModifier ballMod)
	{
		base.Die(ballMod);
	}
}
