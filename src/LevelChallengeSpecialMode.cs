/// <summary>
/// Base for challenges that pass as long as the battle is not lost. StartTracking marks the
/// challenge running. StopTracking fails it if the battle ended without a win. Otherwise a running
/// state becomes success, because this CheckResult rejects only the failed state.
/// </summary>
public class LevelChallengeSpecialMode : LevelChallenge
{
	public LevelChallengeSpecialMode() : base()
	{
	}

	public override bool SetCondition(LevelChallengeData data)
	{
		base.SetCondition(data);
		// Returns true whatever the base call returns.
		return true;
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
			// With no arguments, a description that contains placeholders such as {0} makes
			// string.Format throw a FormatException.
			result = string.Format(this.m_textData.description, new object[0]);
		}
		return result;
	}

	public override void StartTracking()
	{
		this.state = LevelChallenge.State.running;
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
