/*
 * Clones the current hero's ball at rising combo counts. Each added combo is tested against the
 * current threshold. A hit clones the ball with a radius modifier and moves to the next threshold,
 * which stops at 24, until six clones are made. The end of a stage resets the threshold index and
 * the clone count.
 */
using System;
using UnityEngine;

public class LevelChallengeCloneWars : LevelChallengeSpecialMode
{
	// Combo hit every x => add ball x2
	[UnameLocalization("", "3/6/9/12/18/24")]
	private int maxAmount = 6;
	/// <summary>
	/// Trace: combos 3, 6, 9, 12, 18 and 24 each meet the threshold in turn and make clones one to
	/// six. After index 5 the threshold stays 24, and maxAmount blocks further clones.
	/// </summary>
	private int[] comboThreshold = new int[] { 3, 6, 9, 12, 18, 24 };
	private int clonedAmount = 0;
	private int curComboThresholdIndex = 0;
	private string thresholdsCondition = string.Empty;
	private AttributeModifier ballRadiusModifier;

	public LevelChallengeCloneWars() : base()
    {
		this.type = LevelChallenge.Type.cloneWars;
    }

	public override bool SetCondition(LevelChallengeData data)
    {
		base.SetCondition(data);

		this.ballRadiusModifier = new AttributeModifier(0.5f, AttributeModifierAlgorithmType.Equal);

		// Builds "3/6/9/12/18/24" for GetCondition, putting a slash after every value but the
		// last.
		for (int i = 0;i < comboThreshold.Length;i++){
			if (i == comboThreshold.Length - 1){
				thresholdsCondition += comboThreshold[i];
			}
            else{
				thresholdsCondition += string.Format("{0}/", comboThreshold[i]);
			}
		}

		return base.SetCondition(data);
    }

	public override string GetCondition()
    {
		string result;
        if (this.m_textData == null)
        {
			result = string.Empty;
        }else{
            try{
				// {0} takes the threshold list and {1} the clone cap; a description with bad
				// placeholders is shown unformatted.
				result = string.Format(m_textData.description, thresholdsCondition, maxAmount);
            }catch(FormatException){
				result = m_textData.description;
			}
        }
		return result;
    }

	public override void StartTracking()
    {
		// Sets the running state itself instead of calling base.StartTracking.
		this.state = State.running;
		curComboThresholdIndex = 0;
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
		BattleController.OnStageStart += BattleController_OnStageStart;
		BattleController.OnStageFinished += BattleController_OnStageFinished;
    }

	private void BattleController_OnStageFinished(int stageId)
	{
		curComboThresholdIndex = 0;
		clonedAmount = 0;
	}

	private void BattleController_OnStageStart(int stageId){
		// This handler only unsubscribes itself when stage 0 starts; it changes no counts.
		if(stageId == 0){
			BattleController.OnStageStart -= BattleController_OnStageStart;
		}
	}

	private void ComboManager_OnComboAdded(int curCombo){
		// The test uses the combo total modulo the threshold, so with threshold 6, combo 12 also
		// qualifies. If the hero has no ball, the count and index still advance but nothing is
		// cloned.
		if (curCombo % comboThreshold[curComboThresholdIndex] == 0 && clonedAmount < this.maxAmount){
			clonedAmount++;
			if (curComboThresholdIndex < comboThreshold.Length - 1)
            {
				curComboThresholdIndex++;
            }
				
			PinballGameLogic ball = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
			if (ball != null)
            {
				CloneBall(ball, ball.GetComponent<PinballPhysicalLogic>());
			}
		}
	}

	public override void StopTracking()
	{
		base.StopTracking();
		ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
		BattleController.OnStageFinished -= BattleController_OnStageFinished;
		BattleController.OnStageStart -= BattleController_OnStageStart;
	}
	private void CloneBall(PinballGameLogic pinballGameLogic, PinballPhysicalLogic pinballPhysic)
	{
			// The clone is flagged to deal out-of-bound damage as a clone and gets the 0.5 radius
			// modifier. The physics refresh and ground alignment then run on the source ball.
			PinballGameLogic pinballGameLogic2 = pinballGameLogic.CloneBall(false, false, false, false);
			pinballGameLogic2.dealOutOfBoundDamageAsClone = true;
			pinballGameLogic2.GetComponent<PinballPhysicalLogic>().RadiusAttribute.AddModifier(this.ballRadiusModifier);
			pinballPhysic.ApplyBallPhysicalAttributes(true);
			pinballPhysic.AdjustVerticalPositionOnGround();
	}
}
