/*
 * Shrinks balls while the effect lasts. It adds one shared radius modifier to each registered ball
 * and reapplies that ball's physics. Start sets the modifier's value from the effect's initial
 * degree, so all balls share the same value, whether they were added before or after. Die removes
 * the modifier from every ball that still exists and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleEffectDimish : BattleEffect
{
    private AttributeModifier ballRadiusMod;
    /// <summary>
    /// This default only seeds the modifier in the constructor; Start overwrites the value with
    /// param.initDegree.
    /// </summary>
    public float radiusModValue = 0.8f;
    public List<PinballPhysicalLogic> affectedBalls;

    public BattleEffectDimish(Character _sender) : base()
    {
        attribute.name = BattleEffectName.dimish;
        genes = BattleEffectGenre.debuff;

        sender = _sender;
        isStackable = true;

        ballRadiusMod = new AttributeModifier(radiusModValue, AttributeModifierAlgorithmType.Equal);
        affectedBalls = new List<PinballPhysicalLogic>(4);
    }

    public void AddBall(PinballPhysicalLogic pinballPhysic)
    {
        // The Contains check keeps a ball from getting the modifier twice, so the single removal
        // per ball in Die fully undoes it.
        if (!affectedBalls.Contains(pinballPhysic))
        {
            affectedBalls.Add(pinballPhysic);
            pinballPhysic.RadiusAttribute.AddModifier(ballRadiusMod);
            pinballPhysic.ApplyBallPhysicalAttributes(true);
        }
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        timer = Duration;
        ballRadiusMod.value = param.initDegree;
        for (int i = 0; i < affectedBalls.Count; ++i)
        {
            if (affectedBalls[i] != null)
            {
                affectedBalls[i].RadiusAttribute.AddModifier(ballRadiusMod);
                affectedBalls[i].ApplyBallPhysicalAttributes(true);
            }
        }
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0;
            Die();
        }
    }

    public override void Die()
    {
        if (!isActive)
        {
            return;
        }

        for (int i = 0; i < affectedBalls.Count; ++i)
        {
            // Balls destroyed in the meantime compare equal to null in Unity and are skipped.
            if (affectedBalls[i] != null)
            {
                affectedBalls[i].RadiusAttribute.RemoveModifier(ballRadiusMod);
                affectedBalls[i].ApplyBallPhysicalAttributes(true);
            }
        }
        affectedBalls.Clear();

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (target == null)
        {
            Die();
            return;
        }

        // A restack resets a running timer to the full Duration; a stack arriving after the
        // countdown has ended is ignored.
        if (timer > 0)
        {
            timer = Duration;
        }
    }
}
