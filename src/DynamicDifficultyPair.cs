/// <summary>
/// One difficulty with the enemy type used for it, as taken by SetDifficultyEnemyPair.
/// </summary>
public class DynamicDifficultyPair
{
	//difficulty pair monster for dynamic difficutly adjustment
	public LevelDifficulty difficulty;
	public EnemyType enemyType;

	public DynamicDifficultyPair ()
	{
	}
	public DynamicDifficultyPair(LevelDifficulty _difficulty,EnemyType _enemy){
		difficulty = _difficulty;
		enemyType = _enemy;
	}
}
