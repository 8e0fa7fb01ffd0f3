/*
 * Fires a cone of frost from the ball when a direct shot hits the hit layer, plus a ground ring
 * from Level 5. The Level setter precomputes the cone angle, range and chill duration, and
 * calculatedDamage adds damage from Level 3, scaled by the owner's Element attribute.
 * SpawnChillingImpact instantiates the prefabs, and setChillingImpactValues and
 * setImpactRadiusValues configure them with those values. A particle attachment on the ball turns
 * on when a flipper touches this ball and turns off on any hit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_ChillingImpact : BallModifier {

    #region callback

    [Header ("Level 1-5")]
    public chillingImpactRotationType rotationType;
    public GameObject ballAttachmentFX;
    public GameObject chillingImpactPrefab;

    public float baseAngle;
    public float anglePerLevel;
    public float baseRange;
    public float rangePerLevel;
    public float baseChillFreezeDur;
    public float chillFreezeDurPerLevel;

    public float chillParam = 0.7f;
    public bool freezeIfChilled;

    [Header ("Level 3-5")]
    public float baseDamageScale;
    public float damageScalePerLevel;

    [Header("Level 5")]
    public GameObject chillingImpactRadiusPrefab;
    public float impactRadius;

    protected float calculatedAngle;
    protected float calculatedRange;
    protected float calculatedChillFreezeDur;

    /// <summary>
    /// Zero below Level 3; e.g. baseDamageScale 1 and damageScalePerLevel 0.25 give 1.5 × the
    /// owner's current Element value at Level 5, truncated to an int when applied.
    /// </summary>
    protected float calculatedDamage { get { return Level >= 3 ? (baseDamageScale + damageScalePerLevel * (Level - 3)) * owner.GetAttribute (AttributeEnum.Element).CurrentValue : 0; } }

    #endregion
    #region awake

    GameObject ballAttachmentInstance;
    /// <summary>
    /// Emission module of the attachment; setting its rate switches the trail on (11) or off (0).
    /// </summary>
    private ParticleSystem.EmissionModule em;
    public AudioClip[] audio_impact;
    private Color iceBallTintColor = new Color(40 / 255f, 186 / 255f, 219 / 255f);
    EffectableObjectColorMod colorMod;
    private Vector3 fx_frozen_initScale;
    Vector3 rigidbodyVelocity;
    DamagableOnTouch_Angle dot_aInstance;
    #endregion
    #region OnEnable/OnDisable

    protected override void Awake () {
        base.Awake ();
        colorMod = new EffectableObjectColorMod ("BallModFreeze", false, Color.white, true, iceBallTintColor);
    }

    protected override void OnEnable () {
        base.OnEnable ();
        // A flipper touch re-arms the attachment; this is unsubscribed in OnDisable.
        FlipperPhysicalLogic.OnFlipperTouchBall += FlipperPhysicalLogic_OnFlipperTouchBall;
        ExecuteEvents.Execute<IChangeColorMod> (pinballGameLogic.gameObject, null, (x, y) => { x.PushColorChange (colorMod); });
    }

    protected override void OnDisable () {
        base.OnDisable ();
        FlipperPhysicalLogic.OnFlipperTouchBall -= FlipperPhysicalLogic_OnFlipperTouchBall;
        if (pinballGameLogic != null) {
            ExecuteEvents.Execute<IChangeColorMod> (pinballGameLogic.gameObject, null, (x, y) => { x.RemoveColorChange (colorMod.name); });
        }

    }
    #endregion

    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            // E.g. baseAngle 60 and anglePerLevel 10 give 80 degrees at Level 3; range and
            // duration grow the same way from Level 1.
            calculatedAngle = baseAngle + anglePerLevel * (value - 1);
            calculatedRange = baseRange + rangePerLevel * (value - 1);
            calculatedChillFreezeDur = baseChillFreezeDur + chillFreezeDurPerLevel * (value - 1);
        }
    }

    protected override void Update () {
        base.Update ();
        // Velocity is cached each frame only in ballDirection mode, so the cone uses the velocity
        // last sampled in Update rather than one read at hit time.
        if (rotationType == chillingImpactRotationType.ballDirection)
            rigidbodyVelocity = MyBallPhysic.MyRigidBody.velocity;

    }

    public void createBallAttachment () {
        if (ballAttachmentInstance == null) {
            ballAttachmentInstance = Instantiate (ballAttachmentFX);
            em = ballAttachmentInstance.GetComponent<ParticleSystem>().emission;
        }
        // Created once, then reparented to the current ball on every call with its local offset
        // and scale reset.
        ballAttachmentInstance.transform.SetParent (pinballGameLogic.transform);
        ballAttachmentInstance.transform.localPosition = Vector3.zero;
        ballAttachmentInstance.transform.localScale = Vector3.one;
    }

    public void enableBallAttachment () {
        // Creating the instance on demand makes sure em refers to a live particle system before
        // its rate is set.
        if (ballAttachmentInstance == null) {
            createBallAttachment ();
        }

        em.rateOverTime = 11f;
    }

    public void disableBallAttachment () {
        if (ballAttachmentInstance == null) {
            createBallAttachment ();
        }
        em.rateOverTime = 0;
    }

    public enum chillingImpactRotationType {
        ballDirection,
        ballToZombie
    }

    public override void HitTarget (GameObject target) {
        base.HitTarget (target);

        // Only direct shots into the hit layer spawn the cone; the attachment is switched off on
        // every hit regardless.
        if (CustomMethods.HasLayer (target, hitLayer) && pinballGameLogic.IsDirectShoot) {
            SpawnChillingImpact (target.transform.position);
            playAudio (audio_impact);
            if (dot_aInstance != null)
            {
                // dot_aInstance was just set by SpawnChillingImpact, so the new cone hits the
                // struck target directly, not only through its collider.
                dot_aInstance.applyToTarget (target);
            }
        }

        disableBallAttachment ();
    }

    void setChillingImpactValues (GameObject obj) {
        SphereCollider sC = obj.GetComponent<SphereCollider>();
        sC.radius = calculatedRange;
        DamagableOnTouch_Angle d_a = obj.GetComponent<DamagableOnTouch_Angle>();
        dot_aInstance = d_a;
        ParticleSystem.ShapeModule shape = obj.GetComponent<ParticleSystem>().shape;
        // The particle cone shape takes half the total angle; its length is one unit shorter than
        // the collider range.
        shape.angle = calculatedAngle / 2.0f;
        shape.length = calculatedRange - 1f;

        d_a.damagableLayerWhenTouching = hitLayer;
        d_a.angle = calculatedAngle + 30f; // add extra leniency
        d_a.spawnHitFX = true;

        d_a.additionalEffect = BattleEffectName.chill;
        d_a.effectParam.duration = calculatedChillFreezeDur;
        d_a.effectParam.initDegree = chillParam;
        d_a.freezeIfChilled = freezeIfChilled;

        // The cast truncates, and below Level 3 the damage set is 0.
        d_a.SetDamage ((int) calculatedDamage);
        d_a.SetOwner (owner);
    }

    void setImpactRadiusValues (GameObject obj) {
        SphereCollider sC = obj.GetComponent<SphereCollider>();
        sC.radius = impactRadius;
        DamagableOnTouch_Ext d_e = obj.GetComponent<DamagableOnTouch_Ext>();
        d_e.spawnHitFX = true;

        d_e.damagableLayerWhenTouching = hitLayer;
        d_e.additionalEffect = BattleEffectName.chill;
        d_e.effectParam.duration = calculatedChillFreezeDur;
        d_e.effectParam.initDegree = chillParam;
        d_e.freezeIfChilled = freezeIfChilled;

        d_e.SetDamage ((int) calculatedDamage);
        d_e.SetOwner (owner);
    }

    private void SpawnChillingImpact (Vector3 targetPosition) {
        // Heights are flattened to 0 so a ballToZombie cone points horizontally.
        Vector3 target = new Vector3 (targetPosition.x, 0f, targetPosition.z);
        Vector3 ball = new Vector3 (transform.position.x, 0f, transform.position.z);
        Quaternion rotation;

        if (rotationType == chillingImpactRotationType.ballToZombie) {
            rotation = Quaternion.LookRotation(target - ball, Vector3.up);
        }
        else {
            // ballDirection faces the cone along the cached rigidbody velocity.
            rotation = Quaternion.LookRotation(rigidbodyVelocity, Vector3.up);
        }

        var impact = Instantiate(chillingImpactPrefab, transform.position, rotation);
        setChillingImpactValues (impact);

        //adding chilling impact radius varaible is exclusive to lvl 5
        if (Level >= 5)
        {
            // The ring sits just above the ground at the ball's horizontal position, with
            // impactRadius as its collider radius.
            impact = Instantiate(chillingImpactRadiusPrefab);
            impact.transform.position = new Vector3(transform.position.x, 0.01f, transform.position.z);
            setImpactRadiusValues (impact);
        }

    }

    private void FlipperPhysicalLogic_OnFlipperTouchBall (FlipperPhysicalLogic sender, PinballPhysicalLogic ball, ShipItemSlot slot) {
        // Only touches on this modifier's own ball re-enable the attachment.
        if (ball != null && ball.gameObject == pinballGameLogic.gameObject) {
            enableBallAttachment ();
        }
    }
}
