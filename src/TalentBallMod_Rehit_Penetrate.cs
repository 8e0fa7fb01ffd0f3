/*
 * Counts a rehit ball's hits and, when the count reaches a set number, puts the ball into a timed
 * piercing mode. In that mode the ball moves to the IgnoreZombiePinball layer, a child sub-trigger
 * is turned on, its trail is tinted, and every damage roll gains the owner's elemental value.
 * Start must run before any hit, because it caches the trail, the trail's first tint and the
 * elemental value. Update ends the mode when the time runs out, and Die puts back the layer, the
 * trigger and the tint.
 */
using UnityEngine;

public class TalentBallMod_Rehit_Penetrate : TalentBallMod_Rehit
{
    private LayerMask ballLayer;
    private LayerMask ingoreZombieBallLayer;

    private int penerateHitNum = 4;
    private float penerateTime = 2;
    private int penerateHitCounter;
    private float lastPenerateTime;
    private bool isPenerating;

    private TrailRenderer trail;

    public Color overrideTailColor = new Color(0.6f,0.1f,0.6f);
    private Color initTrailColor;

    private int elementalDamage;

    public TalentBallMod_Rehit_Penetrate(Talent.SerializedData _data)
    {
        data = _data;
        ballLayer = LayerMask.NameToLayer("Pinball");
        ingoreZombieBallLayer = LayerMask.NameToLayer("IgnoreZombiePinball");

        // A parameter that is not a number keeps the field defaults of 4 hits and 2 seconds.
        if (!int.TryParse(_data.param_1, out penerateHitNum)) penerateHitNum = 4;
        if (!float.TryParse(_data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out penerateTime)) penerateTime = 2;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), penerateHitNum, penerateTime);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void HitTarget(GameObject target, BallModifier_Rehit ballMod)
    {
        // While the ball is piercing, hits skip the base handling and are not counted, so the
        // counter stays at the value that started the mode.
        if (isPenerating) { return; }
        base.HitTarget(target, ballMod);
        penerateHitCounter++;

        // The check is equality, not greater-or-equal: with param_1 "4" the fourth hit starts the
        // mode, and ExitPenerateMode sets the counter back to 0 for the next cycle.
        if (penerateHitCounter == penerateHitNum)
        {
            EnterPenerateMode(ballMod);
        }
    }
    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);

        trail = ballMod.MyBall.GetComponentInChildren<TrailRenderer>();
        // The first tint is read before any override so that exit can put it back.
        initTrailColor = trail.material.GetColor("_TintColor");
        // The elemental value is read once and truncated, e.g. 12.7 becomes 12, so later changes
        // to the attribute are not seen.
        elementalDamage = (int)ballMod.GetOwner().GetAttribute(CharacterAttributeName.Elemental).CurrentValue;
    }

    public override void Update(BallModifier ballMod)
    {
        base.Update(ballMod);

        if (isPenerating & Time.time - lastPenerateTime > penerateTime)
        {
            ExitPenerateMode((BallModifier_Rehit)ballMod);
        }
    }

    private void EnterPenerateMode(BallModifier_Rehit ballMod)
    {
        isPenerating = true;
        lastPenerateTime = Time.time;
        ballMod.MyBall.gameObject.layer = ingoreZombieBallLayer;
        // The true argument lets GetComponentInChildren find the sub-trigger even while it is
        // inactive.
        ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(true);

        // Renderer.material returns this renderer's own material instance, so the tint change
        // affects only this ball's trail.
        var material = trail.material;
        material.SetColor("_TintColor", overrideTailColor);
        trail.material = material;
    }

    private void ExitPenerateMode(BallModifier_Rehit ballMod)
    {
        isPenerating = false;
        penerateHitCounter = 0;
        if (ballMod != null && ballMod.MyBall != null)
        {
            ballMod.MyBall.gameObject.layer = ballLayer;
            ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(false);
        }
        if (trail != null)
        {
            var material = trail.material;
            material.SetColor("_TintColor", initTrailColor);
            trail.material = material;
        }
    }

    public override void Die(BallModifier ballMod)
    {
        if (ballMod == null) { return; }
        base.Die(ballMod);

        if (ballMod !=null && ballMod.MyBall != null)
        {
            ballMod.MyBall.gameObject.layer = ballLayer;
            ballMod.MyBall.GetComponentInChildren<GenericSubTrigger>(true).gameObject.SetActive(false);
        }
        // ExitPenerateMode runs even when the ball is not piercing, so death always sets the hit
        // counter back to 0.
        if (ballMod is BallModifier_Rehit)
        {
            ExitPenerateMode((ballMod as BallModifier_Rehit));
        }
    }

    public override void DecorateDamage(BallModifier_Rehit ballMod, ref CalculatedDamageData damageData, Transform target)
    {
        base.DecorateDamage(ballMod, ref damageData, target);
        if (isPenerating)
        {
            // For example, a 30-damage hit with elemental 12 deals 42 while the ball is piercing.
            damageData.damage += elementalDamage;
        }
    }
}
