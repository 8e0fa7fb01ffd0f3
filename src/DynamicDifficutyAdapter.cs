/*
 * Pairs each LevelDifficulty with an EnemyType by index across two parallel arrays, which are
 * filled with defaults when either is read while null. Lookups take the first matching difficulty
 * and fall back to Zombie_Male when nothing matches or the enemy array is shorter.
 */
using UnityEngine;
using System;

public class DynamicDifficutyAdapter : MonoBehaviour {
	public LevelDifficulty[] difficulties;
	public EnemyType[] enemies;

	/// <summary>
	/// Reading either property while its array is null calls Init, which rebuilds both arrays
	/// together.
	/// </summary>
	public LevelDifficulty[] Difficulties{
		get{ 
			if (difficulties == null)
				Init ();
			return difficulties;
		}
	}
	public EnemyType[] Enemies{
		get{
			if (enemies == null)
				Init ();
			return enemies;
		}
	}
	public int Count{get{ return Difficulties.Length;}}

	public void Init(){
		difficulties = new LevelDifficulty[2]{
			LevelDifficulty.normal,
			LevelDifficulty.elite
		};
		enemies = new EnemyType[2]{
			EnemyType.Zombie_Male,
			EnemyType.Zombie_Male
		};

	}
	public void Add(){
	}
	public EnemyType GetDifficultyEnemyPair(LevelDifficulty difficulty){
		for (int i = 0; i < Count; i++) {
			if (difficulty == Difficulties [i]) {
				try {
					return Enemies[i]; 
				}catch(IndexOutOfRangeException){
					return EnemyType.Zombie_Male;
				}
			}
		}
		return EnemyType.Zombie_Male;
	}
	/// <summary>
	/// Only the first matching slot is written; a missing difficulty or a too-short enemy array
	/// leaves everything unchanged.
	/// </summary>
	public void SetDifficultyEnemyPair(LevelDifficulty difficulty,EnemyType enemyType){
		for (int i = 0; i < Count; i++) {
			if (difficulty == Difficulties [i]) {
				try {
					Enemies[i] = enemyType;
				}
				catch (IndexOutOfRangeException){
				}
				break;
			}
		}
	}
	public void SetDifficultyEnemyPair(DynamicDifficultyPair pair){
		SetDifficultyEnemyPair (pair.difficulty, pair.enemyType);
	}
	public void Delete(int id){
	}
}
