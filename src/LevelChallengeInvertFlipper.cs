/// <summary>
/// Marks the challenge running through the base class and sets both flippers of the battle ship to
/// inverted when tracking starts.
/// </summary>
public class LevelChallengeInvertFlipper : LevelChallengeSpecialMode
{
	public LevelChallengeInvertFlipper() : base()
	{
		this.type = LevelChallenge.Type.invertFlipper;
	}

	public override void StartTracking()
	{
		base.StartTracking();
		//Flippers are inverted
		SingleInstance<BattleController>.Instance.Ship.leftFlipper.inverted = true;
		SingleInstance<BattleController>.Instance.Ship.rightFlipper.inverted = true;
	}
}
