/*
 * Dance-skill talents adjust a dance battle effect or the skill's balls. DecorateDanceEffect is
 * the hook through which a talent writes its settings onto a BattleEffectDance; the suck-to-center
 * talent copies its force and interval there. While the skill runs, the three-balls talent
 * shortens the skill duration with a multiplying modifier. Once the caster's ball lands, it drops
 * every other hero's ball over the stage center so all of them play at once. End restores the
 * balls' retrieval rules and clears away the extra balls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TalentSkill_Dance : TalentSkill
{
    public TalentSkill_Dance()
    {
    }

    public virtual void DecorateDanceEffect(BattleEffectDance battleEffectDance)
    {
        
    }
}


public class TalentSkill_Dance_SuckToCenter : TalentSkill_Dance
{
    public float suckForce = 1000000f;
    public float suckInterval = 0.5f;

    public TalentSkill_Dance_SuckToCenter(Talent.SerializedData _data)
    {
        this.data = _data;

        // Falls back to the defaults when a parameter does not parse: force 1000000 and interval
        // 0.5.
        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out suckForce))
        {
            this.suckForce = 1000000f;
        }

        if (!float.TryParse(this.data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out suckInterval))
        {
            this.suckInterval = 0.5f;
        }
    }

    public override void DecorateDanceEffect(BattleEffectDance battleEffectDance)
    {
        base.DecorateDanceEffect(battleEffectDance);

        battleEffectDance.canBeSuckedToCenter = true;
        battleEffectDance.suckForce = this.suckForce;
        battleEffectDance.suckInterval = this.suckInterval;
    }
}

public class TalentSkill_Dance_ThreeBalls : TalentSkill_Dance
{
    float durationMultiplier = 0.7f;
    AttributeModifier durationMod;
    Coroutine summonCoroutine;

    public TalentSkill_Dance_ThreeBalls(Talent.SerializedData _data)
    {
        this.data = _data;
        if (!float.TryParse(this.data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.durationMultiplier)) this.durationMultiplier = 0.7f;
        this.durationMod = new AttributeModifier(durationMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    public override string GetDescription()
    {
        try
        {
            // The description shows the reduction as a percentage, e.g. a multiplier of 0.7 gives
            // 30.
            return string.Format(base.GetDescription(), (1f - this.durationMultiplier) * 100);
        }
        catch (FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(UltimateSkill skill)
    {
        base.Start(skill);
        skill.DurationAttribute.AddModifier(durationMod);

        // The coroutine runs on the BattleController and is keyed to the skill owner's ball.
        this.summonCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SummonThreeBallsCoroutine(skill.GetOwner()));
    }

    public override void End(UltimateSkill skill)
    {
        base.End(skill);
        skill.DurationAttribute.RemoveModifier(durationMod);
        if (this.summonCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(this.summonCoroutine);
            this.summonCoroutine = null;
        }

        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero hero = heroSequence.heros[i];

            PinballGameLogic pinballGameLogic = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
            // Turns back on the rules the summon switched off. It then hides every ball except the
            // current hero's, which is retrieved instead.
            pinballGameLogic.retrieveWhenOutOfBound = true;
            pinballGameLogic.disappearWhenSwithHero = true;
            if (pinballGameLogic != heroSequence.CurrentHeroLogic.MyBall)
            {
                pinballGameLogic.OnDisappear();
            }
            else
            {
                SingleInstance<BattleController>.Instance.RetrieveBall(pinballGameLogic, true, true);
            }
        }
    }

    IEnumerator SummonThreeBallsCoroutine(Character sender)
    {
        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;

        PinballGameLogic myPinballGameLogic = sender.MyGameObject.GetComponent<HeroLogic>().MyBall;
        PinballPhysicalLogic myPinballPhysicLogic = myPinballGameLogic.GetComponent<PinballPhysicalLogic>();

        yield return new WaitUntil(() =>
        {
            // Waits until the caster's ball touches the ground before the extra balls appear.
            return myPinballPhysicLogic.IsOnGround;
        });

        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero hero = heroSequence.heros[i];

            PinballGameLogic pinballGameLogic = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
            // Every ball is detached, and out-of-bounds retrieval and switch-hero disappearance
            // are turned off, so all balls stay in play until End.
            pinballGameLogic.transform.SetParent(null);
            pinballGameLogic.retrieveWhenOutOfBound = false;
            pinballGameLogic.disappearWhenSwithHero = false;

            if (hero != sender)
            {
                GameObject pinball = pinballGameLogic.gameObject;
                pinball.SetActive(true);
                // Each extra ball starts 12 units above the stage center, offset 2 units in a
                // random direction, so each one starts at a different point.
                pinball.transform.localPosition = SingleInstance<BattleController>.Instance.CurrentStage.StageCenter + Vector3.up * 12f + UnityEngine.Random.onUnitSphere * 2f;
                PinballPhysicalLogic pinballPhysicalLogic = pinball.GetComponent<PinballPhysicalLogic>();
                
                pinballPhysicalLogic.OnShoot();
                // Velocity is zeroed after OnShoot, so the ball starts from rest.
                pinballPhysicalLogic.MyRigidBody.velocity = Vector3.zero;
            }
        }

        // The caster's ball becomes the main ball once the others are in play.
        SingleInstance<BattleController>.Instance.MainBall = myPinballGameLogic;
    }
}
