/*
 * Rolling talent whose constructor keeps the serialized data and sets the glow override to violet
 * (0.3, 0.1, 1); Start leaves the work to the rolling base.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentBallMod_Rolling_RangerKiller : TalentBallMod_Rolling
{
    public TalentBallMod_Rolling_RangerKiller(Talent.SerializedData _data)
    {
        data = _data;
        // This is the same color the bomb-attract talent uses.
        overrideGlowColor = new Color(0.3f, 0.1f, 1f);
    }
    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);
        if (ballMod is BallModifier_Rolling)
        {
            try
            {
            }
            catch (System.NullReferenceException) { }
        }
    }
	public override void AfterKnockDownTarget (BallModifier_Rolling ballMod, GameObject target)
	{
		if (ExecuteEvents.CanHandleEvent<IAttackable>(target))
		{
			var attackable = target.GetComponent<BasicCharacterRangeAttack>();
			if (attackable != null)
			{
                
			}
		}
	}

}
