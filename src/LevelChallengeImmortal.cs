/*
 * Gives each zombie one reprieve from a lethal hit. A zombie about to die is instead left at 1 HP,
 * made invulnerable for two seconds, put in a faint and cleared of effects not sent by a zombie.
 * zombieList records which zombies have used the reprieve. An entry is removed when that zombie
 * dies, so a reused object can get the reprieve again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeImmortal : LevelChallengeMod
{
	[UnameLocalization("run for", "2")]
	//Immortal x seconds
	private const int duration = 2;

	private List<GameObject> zombieList;

	public LevelChallengeImmortal() : base()
	{
		this.type = LevelChallenge.Type.immortal;
	}

	public override string GetCondition()
	{
		string result;
		try
		{
			result = string.Format(base.m_textData.description, LevelChallengeImmortal.duration);
		}
		catch
		{
			result = base.GetCondition();
		}
		return result;
	}

	public override void StartTracking()
	{
		base.StartTracking();
		this.zombieList = new List<GameObject>(30);
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Add(new DamagableZombieLogic.OnZombieDamagedDelegate(this.DamagableZombieLogic_BeforeZombieDamaged));
		DamagableLogic.OnDamagableObjectDie += this.DamagableLogic_OnDamagableObjectDie;
	}

	public override void StopTracking()
	{
		base.StopTracking();
		// A new delegate with the same target and method compares equal, so Remove finds the one
		// added in StartTracking.
		DamagableZombieLogic.beforeZombieDamagedCallbackList.Remove(new DamagableZombieLogic.OnZombieDamagedDelegate(this.DamagableZombieLogic_BeforeZombieDamaged));
		DamagableLogic.OnDamagableObjectDie -= this.DamagableLogic_OnDamagableObjectDie;
	}

	private void DamagableZombieLogic_BeforeZombieDamaged(DamagableZombieLogic zombie, CalculatedDamageData damageData)
	{
		// Example: with CurrentHP 40, damage 40 triggers this and 39 does not. Names containing
		// SuicideBomb, in any letter case, are excluded.
		if (!this.zombieList.Contains(zombie.gameObject) && damageData.damage >= zombie.CurrentHP && !CustomMethods.ContainsString(zombie.name, "SuicideBomb", StringComparison.OrdinalIgnoreCase))
		{
			this.zombieList.Add(zombie.gameObject);
			zombie.EnterInvulnerable(LevelChallengeImmortal.duration);
			zombie.CurrentHP = 1;
			ExecuteEvents.Execute<IFaintable>(zombie.gameObject, null, delegate(IFaintable x, BaseEventData y)
			{
				x.EnterFaint(1);
			});
			ExecuteEvents.Execute<IEffectable>(zombie.gameObject, null, delegate(IEffectable x, BaseEventData y)
			{
				// Removes effects that have no sender or whose sender is not a Zombie.
				x.KillAll((BattleEffect be) => be.Sender == null || be.Sender as Zombie == null);
			});
		}
	}

	private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
	{
		// Only deaths of objects on the enemy layer clear entries.
		if (CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer))
		{
			this.zombieList.Remove(sender.gameObject);
		}
	}
}
