/*
 * Lowers the current hero's crit chance every eight seconds while the challenge runs. A coroutine
 * on BattleController keeps a growing penalty for each hero ID. When that hero's crit chance is
 * above zero, it applies the penalty through one shared modifier and queues a red CRIT- note on
 * the hero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelChallengeLowCrit : LevelChallengeMod
{
	//Crit chance -1% every x seconds
	[UnameLocalization("", "8")]
	private const int interval = 8;

	private AttributeModifier critChanceModifier;
	private BattleInfo battleInfo;

	/// <summary>
	/// Maps hero ID to the next penalty for that hero; cleared each time the coroutine starts.
	/// </summary>
	private Dictionary<int, float> attributeChangeRecords;

	public LevelChallengeLowCrit() : base()
	{
		this.type = LevelChallenge.Type.lowCrit;

		this.critChanceModifier = new AttributeModifier(-0.01f, AttributeModifierAlgorithmType.Addition);
		this.battleInfo = new BattleInfo("CRIT-", Color.red, 55f);
	}

	public override string GetCondition()
	{
		string result;
		try
		{
			result = string.Format(base.m_textData.description, LevelChallengeLowCrit.interval);
		}
		catch
		{
			result = base.GetCondition();
		}
		return result;
	}

	public override void StartTracking(){
		base.StartTracking();

		SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
	}

	public override void StopTracking(){
		base.StopTracking();
    }

	IEnumerator MainCoroutine(){
		if (attributeChangeRecords == null)
		{
			attributeChangeRecords = new Dictionary<int, float>(3);
		}

		attributeChangeRecords.Clear();
		critChanceModifier.value = -0.01f;

        WaitForSeconds waitForNextTick = new WaitForSeconds(LevelChallengeLowCrit.interval);

		HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
		// State is checked only before each wait, so one more tick can run after tracking stops.
		while (state == State.running)
		{
			yield return waitForNextTick;

			try{
				Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero;
				float tempRecord = 0f;
				// Trace for one hero: the first tick sets the modifier to -0.01 and stores -0.02;
				// the next tick sets it to -0.02 and stores -0.03.
				if (!attributeChangeRecords.TryGetValue(hero.ID, out tempRecord)){
					tempRecord = -0.01f;
                    attributeChangeRecords.Add(hero.ID, tempRecord);
				}
				critChanceModifier.value = tempRecord;

				CustomAttribute attr = hero.GetAttribute(CustomAttribute.Type.critChance);
                // A hero at zero or less crit chance gets no modifier and no note, and its stored
                // penalty does not grow.
                if(attr.CurrentValue > 0){
					attr.AddModifier(critChanceModifier);
					attributeChangeRecords[hero.ID] -= 0.01f;
					heroSequence.CurrentHero.MyGameObject.GetComponent<InfoQueue>().Enqueue(this.battleInfo);
				}

			}catch{
                // Any failure in a tick, such as a missing hero or component, is logged and the
                // loop keeps going.
                Debug.LogErrorFormat("Failed to pop battle info for challenge {0}", this.type);
            }
        }
	}
}
