/*
 * Tracking creates three modifiers and applies the same instances to every hero in the sequence.
 * They are an Equal modifier of 1 on the max HP multiplier, a linear multiplication of 30 on base
 * attack damage, and +0.5 crit chance.
 */
using System;

public class LevelChallengeOnePunchMan : LevelChallengeSpecialMode
{
	private int attackModValue = 30;
	private float critChanceModValue = 0.5f;

	public LevelChallengeOnePunchMan() : base()
	{
		this.type = LevelChallenge.Type.onePunchMan;
	}

	public override void StartTracking()
	{
		base.StartTracking();

		var m1 = new AttributeModifier(1f, AttributeModifierAlgorithmType.Equal);
		var m2 = new AttributeModifier(this.attackModValue, AttributeModifierAlgorithmType.LinearMultiplication);
		var m3 = new AttributeModifier(this.critChanceModValue, AttributeModifierAlgorithmType.Addition);
		foreach (Hero hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
		{
			hero.GetAttribute(CustomAttribute.Type.maxHPMultiplier).AddModifier(m1);
			hero.GetAttribute(CustomAttribute.Type.baseAttackDamageMultiplier).AddModifier(m2);
			hero.GetAttribute(CustomAttribute.Type.critChance).AddModifier(m3);
			// The (int) cast truncates, so a value of 1.9 would give a MaxHP of 1.
			hero.MyGameObject.GetComponent<IHealth>().MaxHP = (int)hero.GetAttribute(CustomAttribute.Type.maxHPMultiplier).CurrentValue;
		}
	}
}
