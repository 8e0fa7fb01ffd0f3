/*
 * Changes the game's base time scale for the battle to the factor given in param1. It extends
 * LevelChallenge directly but repeats the special-mode outcome rules. A battle that ends without a
 * win fails the challenge, and any other stop turns a running state into success.
 */
using System;

public class LevelChallengeTimeScale : LevelChallenge
{
	/// <summary>
	/// Holds 1 only until SetCondition stores the parsed factor or 2.
	/// </summary>
	private float baseTimeScale = 1f;

	public LevelChallengeTimeScale() : base()
	{
		this.type = LevelChallenge.Type.timeScale;
	}

	public override string GetCondition()
	{
		string result;
		if (this.m_textData == null)
		{
			result = string.Empty;
		}
        else
        {
            try
            {
                // Shown as a percentage, so 1.5 becomes 150.
                result = string.Format(this.m_textData.description, baseTimeScale * 100f);
            }
            catch (FormatException)
            {
                result = this.m_textData.description;
            }
        }
		return result;
    }

	public override bool SetCondition(LevelChallengeData data)
	{
		base.SetCondition(data);
		// Any parsed value is kept as is, including zero or a negative number; only unparseable
		// text falls back to 2.
		if (!float.TryParse(data.param1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.baseTimeScale))
		{
			this.baseTimeScale = 2f;
		}

		return true;
	}

	public override void StartTracking()
	{
		this.state = LevelChallenge.State.running;
		// Written to the slow-motion utility's base multiplier.
		SingleInstance<PinballUtility>.Instance.slowMotion.baseTimeScaleMultiplier = baseTimeScale;
	}

	public override void StopTracking()
	{
		if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.battleOver && SingleInstance<BattleController>.Instance.CurrentBattleResult != BattleController.Result.win)
		{
			this.state = LevelChallenge.State.failed;
		}
		else if (this.state == LevelChallenge.State.running)
		{
			if (this.CheckResult())
			{
				this.Succeed();
			}
			else
			{
				this.Fail();
			}
		}
	}

	public override string GetProgressInfo()
	{
		string result;
		if (this.state == LevelChallenge.State.completedOnce)
		{
			result = string.Empty;
		}
		else if (this.state == LevelChallenge.State.running)
		{
			result = this.generalText_Running;
		}
		else if (this.state == LevelChallenge.State.success)
		{
			result = this.generalText_Success;
		}
		else if (this.state == LevelChallenge.State.failed)
		{
			result = this.generalText_Failed;
		}
		else
		{
			result = string.Empty;
		}
		return result;
	}

	protected override bool CheckResult()
	{
		return this.state != LevelChallenge.State.failed;
	}
}
