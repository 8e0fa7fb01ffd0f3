/*
 * Turns the pinball into a ball that picks up zombies and props it hits. Each one sits as the
 * child of a free attachment point, and while the ball rolls on the ground every attachment raises
 * its density and lowers its z-axis force multiplier. The attachment points' children are the only
 * record of what is attached; both AttachedObjectAmount and the release and damage loops read
 * them. FixedUpdate counts the horizontal distance rolled and, at each threshold, damages attached
 * objects close to the ground under the ball. If nothing new attaches for maxAttachmentDuration,
 * everything is released and pauseKatamariMode blocks attaching for pauseAbilityDuration.
 * UpdatePhysicAttributes pushes the current count into the ball's modifiers, and the landing and
 * retrieval events add or remove them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Katamari : BallModifier {
    [Header("BallModifier Katamari")]
    public int baseMaxAttachmentAmount = 4;
    public int maxAttachmentAmountIncrement = 1;
    /// <summary>
    /// Upper bound, by skill level, on an enemy's MaxHP for it to be attachable;
    /// minAttachmentHealth below is the lower bound.
    /// </summary>
    public SkillGrowableValue_Int maxAttachmentHealth;
    public int minAttachmentHealth = 10;
    public float maxAttachmentDuration = 20f;
    public float pauseAbilityDuration = 20f;
    /// <summary>
    /// Horizontal distance the ball must roll on the ground before one damage pulse hits the
    /// attached objects.
    /// </summary>
    public float damageZombieDistanceTreshold = 5f;
    /// <summary>
    /// Compared against a squared distance, so the effective reach is about 0.71 units for the
    /// default 0.5.
    /// </summary>
    public float damageZombieDistanceToHitPosition = 0.5f;
    public float baseDamageMultiplier = 0.2f;
    public float baseDamageIncrement = 0.05f;
    public Transform[] attachmentPoints;
    public float attackPerAttachment = 5;
    public float radiusMod = 1.75f;
    public float densityMod = 10f;
    public float densityIncrementPerAttachment = 5;
    public float gravityMultiplier = 1f;
    /// <summary>
    /// Negative, so each attachment lowers the z-axis force: 4 attachments give 1 - 0.4 = 0.6.
    /// UpdatePhysicAttributes clamps the result at 0.1, which is reached from 9 attachments on.
    /// </summary>
    public float gravityMultiplierIncrementPerAttachment = -0.1f;
    public GameObject fx_rolling_prefab;
    public GameObject ui_timer_prefab;
    public Vector3 ui_timer_posOffset;
    public float attachmentScale = 0.5f;
    public Color ui_timer_activeColor = Color.green;
    public Color ui_timer_inactiveColor = Color.white;

    [Header("Extra hit damage")]
    public float baseDamagePerAttachment=0.06f;
    public float damagePerAttachmentIncrement = 0.04f;

    private UIBar ui_timer_instance;

    /// <summary>
    /// True during the cooldown after a timeout release; HitTarget and the landing and retrieval
    /// handlers do nothing while it is set.
    /// </summary>
    private bool pauseKatamariMode;
    /// <summary>
    /// Reset on enable, on each attachment and when a pause ends; it drives both the timeout and
    /// the 0.2 second gap between attachments.
    /// </summary>
    private float lastAttachObjectTime;
    private float lastPauseAbilityTime;
    private AttributeModifier atkModifier;
    private AttributeModifier radiusModifier;
    private AttributeModifier densityModifier;
    /// <summary>
    /// One shared instance is added to each attached enemy's animator and removed on release, so
    /// the removal matches the same object.
    /// </summary>
    private AttributeModifier animSpeedModifier = new AttributeModifier(0, AttributeModifierAlgorithmType.Equal);
    /// <summary>
    /// Filled in SetOwner and reused for every rolling damage pulse.
    /// </summary>
    private CalculatedDamageData damageData;
    private float distanceCount;
    private Vector3 lastPosition;

    public int maxAttachmentAmount {
        get
        {
            // Level 1 gives 4 and level 3 gives 4 + 2 * 1 = 6; GetClosetAttachmentPoint refuses
            // new attachments once this many points are occupied.
            return baseMaxAttachmentAmount + (level - 1) * maxAttachmentAmountIncrement;
        }
    }
    private int AttachedObjectAmount {
        get
        {
            // Counts occupied points, not children, so a point with several children still counts
            // once.
            int attachedObjectCount = 0;
            for (int i = attachmentPoints.Length - 1; i >= 0; i--)
            {

                Transform point = attachmentPoints[i];
                
                if (point.childCount > 0)
                {
                    attachedObjectCount++;
                }
            }
            return attachedObjectCount;
        }
    }

    private float RollingDamageMultiplier {
        get
        {
            // Level 1 gives 0.2 and level 3 gives 0.2 + 2 * 0.05 = 0.3.
            return baseDamageMultiplier + (level - 1) * baseDamageIncrement;
        }
    }

    private float DamageMultiplierPerAttachment {
        get
        {
            // Zero below level 3. Level 3 gives 0.06 + 1 * 0.04 = 0.10 and level 4 gives 0.14.
            if (level < 3) return 0f;
            return baseDamagePerAttachment + (level - 2) * damagePerAttachmentIncrement;
        }
    }

    [Header("Audio")]
    public AudioClip audio_attachZombie;
    public AudioClip audio_detachZombie;
    public AudioClip audio_killZombie;
    public AudioClip audio_hurtZombie;

    protected override void Awake() {
        base.Awake();
        // Modifier instances are built once so that the same objects can later be found and
        // removed from the attributes.
        atkModifier = new AttributeModifier(attackPerAttachment, AttributeModifierAlgorithmType.Addition);
        radiusModifier = new AttributeModifier(radiusMod, AttributeModifierAlgorithmType.Equal);
        densityModifier = new AttributeModifier(densityMod, AttributeModifierAlgorithmType.Equal);
        // The timer bar exists only when both the prefab and the world UI singleton are present,
        // so every later use checks ui_timer_instance for null.
        if (ui_timer_prefab != null && SingleInstance<WorldUILogic>.Instance != null) {
            ui_timer_instance = Instantiate(ui_timer_prefab, SingleInstance<WorldUILogic>.Instance.transform).GetComponent<UIBar>();
        }
    }

    protected override void OnEnable() {
        base.OnEnable();
        // These events are static and shared by all balls, so the handlers compare the sender with
        // this ball's own logic.
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
        pinballGameLogic.delegateOnBallDisappeared += OnBallDisappeared;
        // Restarts the attachment timeout so time spent disabled cannot trigger an immediate
        // release.
        lastAttachObjectTime = Time.time;
        if (ui_timer_instance != null) {
            ui_timer_instance.gameObject.SetActive(true);
            ui_timer_instance.realFill.color = ui_timer_activeColor;
        }
    }

    protected override void OnDisable() {
        base.OnDisable();
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
        pinballGameLogic.delegateOnBallDisappeared -= OnBallDisappeared;
        // Strips the radius and density modifiers so the ball goes back to its normal physics when
        // this modifier is disabled.
        if (pinballPhysicLogic != null)
        {
            pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
            if (owner != null) owner.GetAttribute(AttributeType.Attack).RemoveModifier(atkModifier);
        }
        if (ui_timer_instance != null) {
            ui_timer_instance.gameObject.SetActive(false);
        }
    }

    void FixedUpdate() {
        if (ui_timer_instance != null) {
            // The timer bar is shown only while the ball is on the ground.
            if (!pinballPhysicLogic.IsOnGround) {
                if (ui_timer_instance.gameObject.activeSelf) {
                    ui_timer_instance.gameObject.SetActive(false);
                }
            } else {
                if (!ui_timer_instance.gameObject.activeSelf) {
                    ui_timer_instance.gameObject.SetActive(true);
                }
            }
            // The offset is scaled by the game object's x scale so the bar keeps the same place
            // beside the ball at any board scale.
            ui_timer_instance.transform.position = transform.position + ui_timer_posOffset * pinballGameLogic.transform.lossyScale.x;
        }
        if (pauseKatamariMode) {
            if (ui_timer_instance != null) {
                // During the pause the bar fills from 0 to 1, and the return below skips rolling
                // damage and the timeout check.
                ui_timer_instance.SetValue((Time.time - lastPauseAbilityTime) / pauseAbilityDuration);
            }
            if (Time.time - lastPauseAbilityTime > pauseAbilityDuration) {
                pauseKatamariMode = false;
                lastAttachObjectTime = Time.time;
                // With the flag already cleared, this re-adds the density and radius modifiers at
                // zero-attachment values if the ball is on the ground.
                UpdatePhysicAttributes(0);
                if (ui_timer_instance != null) {
                    ui_timer_instance.realFill.color = ui_timer_activeColor;
                }
            }
            return;
        }
        if (pinballPhysicLogic != null)
        {
            // Distance is only added while grounded, and lastPosition is updated every unpaused
            // frame, so airborne travel is never counted later.
            if (pinballPhysicLogic.IsOnGround) {
                float dis = CustomMethods.GetHorizontalDistance(lastPosition, transform.position);
                distanceCount += dis;
                // With a threshold of 5, rolling 5.3 units fires one pulse and resets the counter
                // to 0; the extra 0.3 is discarded.
                if (distanceCount > damageZombieDistanceTreshold) {
                    distanceCount = 0;
                    Vector3 hitPosition = transform.position;
                    // The hit point is on the ground, so only points near the bottom of the ball
                    // are within reach.
                    hitPosition.y = 0;
                    DamageAllAttachedZombies(hitPosition);
                }
            }
        }
        if (ui_timer_instance != null)
        {
            // The bar drains from 1 to 0 over maxAttachmentDuration since the last attachment.
            ui_timer_instance.SetValue(1 - (Time.time - lastAttachObjectTime) / maxAttachmentDuration);
        }
            if (Time.time - lastAttachObjectTime > maxAttachmentDuration) {
            lastAttachObjectTime = Time.time;
            lastPauseAbilityTime = Time.time;
            // The flag is set before the release so that the release's UpdatePhysicAttributes(0)
            // removes the radius and density modifiers rather than adding them.
            pauseKatamariMode = true;
            ReleaseAllAttachedZombies();
            if (ui_timer_instance != null) {
                ui_timer_instance.realFill.color = ui_timer_inactiveColor;
            }
        }
        lastPosition = transform.position;
    }

    private void ReleaseAllAttachedZombies() {
        // Releases only the first child of each occupied point and restores its collider, physics
        // and HP bar.
        for (int i = attachmentPoints.Length - 1; i >= 0; i--) {
            
            Transform point = attachmentPoints[i];

            if (point.childCount > 0)
            {

                Transform obj = point.GetChild(0);
                GameObject obj_gameObject = obj.gameObject;

                DamagableLogic damagableLogic = obj_gameObject.GetComponent<DamagableLogic>();
                if (damagableLogic != null) {
                    damagableLogic.useObjectrPool = false;
                    damagableLogic.showHPBar = true;
                }

                //cancel collider
                Collider coll = obj_gameObject.GetComponent<Collider>();
                if (coll != null)
                {
                    coll.enabled = true;
                }

                //cancel rigidbody
                Rigidbody rb = obj_gameObject.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = false;
                }

                obj_gameObject.transform.SetParent(null);
                // A random horizontal point within 1 unit of the ball, with z capped at 3 units
                // short of ShipStim's z.
                Vector3 releasePosition = CustomMethods.RandomHorizontalPointInsideUnit(transform.position, 1, 0);
                releasePosition.z = Mathf.Min(releasePosition.z, SingleInstance<BattleController>.Instance.ShipStim.transform.position.z - 3);
                obj_gameObject.transform.position = releasePosition;
                // Undoes the attachmentScale applied when the object was attached.
                obj.localScale = Vector3.one;

                // Enemies get back what HitTarget took away: the faint, EffectableObject, the
                // animator speed modifier and their scale.
                if (CustomMethods.HasLayer(obj_gameObject, GlobalSettings.enemyLayer))
                {

                    //cancel faint effect
                    ExecuteEvents.Execute<IFaintable>(obj_gameObject, null, (x, y) => x.ExitFaint());
                    obj_gameObject.GetComponent<EffectableObject>().enabled = true;
                    ExecuteEvents.Execute<CharacterAnimLogic>(obj_gameObject, null, (x, y) => x.RemoveAnimatorSpeedModifier(animSpeedModifier));

                    //reset size of zombie
                    ZombieLogic zombieLogic = obj_gameObject.GetComponent<ZombieLogic>();
                    if (zombieLogic != null)
                    {
                        zombieLogic.InitScale();
                    }
                }
            }
        }

        // Resets density and gravity to their zero-attachment values.
        UpdatePhysicAttributes(0);
    }

    private void DamageAllAttachedZombies(Vector3 hitPosition) {
        int damagedCount = 0;
        for (int i = attachmentPoints.Length - 1; i >= 0; i--)
        {

            Transform point = attachmentPoints[i];

            if (point.childCount > 0)
            {

                float distance = Vector3.SqrMagnitude(point.position - hitPosition);
                if (distance > damageZombieDistanceToHitPosition) continue;

                // Plays once for each object damaged in this pulse.
                playAudio(audio_hurtZombie);
                //deal damage
                ExecuteEvents.Execute<IOnAppyDamage>(point.GetChild(0).gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));
                damagedCount++;

                //release dead zombie
                IHealth healthLogic = point.GetChild(0).gameObject.GetComponent<IHealth>();
                // Unparenting a dead object frees its point, so the AttachedObjectAmount call
                // below no longer counts it.
                if (healthLogic != null && healthLogic.IsDead) {
                    playAudio(audio_killZombie);
                    point.GetChild(0).SetParent(null);
                }
            }
        }
        // One effect per pulse, not one per object, placed just above the ground.
        if (damagedCount > 0) {
            Vector3 explodePosition = hitPosition;
            explodePosition.y = 0.01f;
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_rolling_prefab, explodePosition);
        }
        UpdatePhysicAttributes(AttachedObjectAmount);
        // Radius 0.5 when at most 4 objects were damaged in this pulse, and 0.7 for 5 or more.
        pinballPhysicLogic.GetComponent<SphereCollider>().radius = damagedCount <= 4 ? 0.5f : 0.7f;
    }

    public override void SetOwner(Character _owner)
    {
        base.SetOwner(_owner);
        damageData.source = gameObject;
        // Damage is fixed when the owner is set: level 1 with Damage 100 gives (int)(0.2 * 100) =
        // 20. Later attribute changes show only after SetOwner is called again.
        damageData.damage = (int)(RollingDamageMultiplier * owner.GetAttribute(AttributeType.Damage).CurrentValue);
    }

    private void OnBallDisappeared(PinballGameLogic pinballGameLogic) {
        playAudio(audio_detachZombie);
        ReleaseAllAttachedZombies();
    }

    private void UpdatePhysicAttributes(int attachmentAmount) {
        // With 3 attachments, density is 10 + 3 * 5 = 25 and gravity is 1 + 3 * -0.1 = 0.7.
        float currentDensity = densityMod + attachmentAmount * densityIncrementPerAttachment;
        float currentGravityMultiplier = Mathf.Max(0.1f, gravityMultiplier + attachmentAmount * gravityMultiplierIncrementPerAttachment);
        densityModifier.SetValue(currentDensity);
        // The modifier's value is updated even in the air, so the next landing adds it with the
        // new density.
        if (pinballPhysicLogic.IsOnGround) {
            // During the pause the modifiers are removed so the ball rolls with its normal radius
            // and density.
            if (pauseKatamariMode)
            {
                pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
                pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            }
            else
            {
                pinballPhysicLogic.DensityAttribute.AddModifier(densityModifier);
                pinballPhysicLogic.RadiusAttribute.AddModifier(radiusModifier);
            }
            
            pinballPhysicLogic.zAxisFocreMultiplier = currentGravityMultiplier;
            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
        }

    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData data, GameObject target)
    {
        base.DecorateDamageToTarget(ref data, target);
        if (DamageMultiplierPerAttachment > 0)
        {
            // At level 3 with 3 attachments the multiplier is 0.10 * 3 = 0.3, so a baseDamage of
            // 50 adds (int)15 to the damage.
            float currentMultiplier = Mathf.Max(0, DamageMultiplierPerAttachment * AttachedObjectAmount);
            data.damage = data.damage + (int)(data.baseDamage * currentMultiplier);
        }
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        // Nothing attaches or pulses during the cooldown or while the modifier is paused.
        if (pauseKatamariMode || isPaused) return;

        // A direct shot fires a damage pulse centered on the target, separate from the rolling
        // pulses.
        if (pinballGameLogic.IsDirectShoot)
        {
            DamageAllAttachedZombies(target.transform.position);
        }
        if (CustomMethods.HasLayer(target, hitLayer.value) && Time.time - lastAttachObjectTime > 0.2f) {

            // A rigidbody on the target or its children is required; that same body is made
            // kinematic below.
            Rigidbody rb = target.GetComponentInChildren<Rigidbody>();
            if (rb == null)
            {
                return;
            }

            // The sound plays before any capacity, tag or health checks, so it also plays for hits
            // that are later rejected.
            playAudio(audio_attachZombie);
            // Null when the attachment limit is reached or no point is free.
            Transform point = GetClosetAttachmentPoint(target.transform.position);
            if (point == null) return;

            IHealth health;
            if (CustomMethods.HasLayer(target, GlobalSettings.enemyLayer)) {

                if (!target.CompareTag(GlobalSettings.tag_zombie)) {
                    return;
                }

                health = target.GetComponent<IHealth>();
                // MaxHP must lie between minAttachmentHealth and maxAttachmentHealth at the
                // current level.
                if (health.MaxHP > maxAttachmentHealth.finalValue(level) || health.MaxHP < minAttachmentHealth) {
                    return;
                }

                //start faint effect
                ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(999999));
                target.GetComponent<EffectableObject>().enabled = false;
                // Stop the routine of CrossFade when faint
                target.GetComponent<CharacterAnimLogic>().StopAllCoroutines();

                ExecuteEvents.Execute<CharacterAnimLogic>(target, null, (x, y) => x.AddAnimatorSpeedModifier(animSpeedModifier));
            } else {
                // Non-enemies must be tagged prop or neutral and must handle IOnAppyDamage so that
                // pulses can damage them.
                if (!target.CompareTag(GlobalSettings.tag_prop)&& !target.CompareTag(GlobalSettings.tag_neutral))
                {
                    return;
                }

                if (!ExecuteEvents.CanHandleEvent<IOnAppyDamage>(target)) {
                    return;
                }
            }

            DamagableLogic damagableLogic = target.GetComponent<DamagableLogic>();
            if (damagableLogic != null) {
                damagableLogic.useObjectrPool = false;
                damagableLogic.showHPBar = false;
                damagableLogic.HideHpBar();
                damagableLogic.disappearTime = 0;
            }
            Collider coll = target.GetComponent<Collider>();


            if (coll != null) {
                coll.enabled = false;
            }

            // Kinematic, collider off and parented with a zeroed local pose, so the object rides
            // on the point at attachmentScale size.
            rb.isKinematic = true;
            target.transform.SetParent(point);
            target.transform.localPosition = Vector3.zero;
            target.transform.localRotation = Quaternion.identity;
            target.transform.localScale = Vector3.one * attachmentScale;

            // Same count as AttachedObjectAmount, now including the object just attached.
            int attachedObjectCount = 0;
            for (int i = 0; i < attachmentPoints.Length; i++) {
                Transform o = attachmentPoints[i];
                if (o.childCount > 0)
                {
                    attachedObjectCount++;
                }
            }

            lastAttachObjectTime = Time.time;

            UpdatePhysicAttributes(attachedObjectCount);
        }
    }

    Transform GetClosetAttachmentPoint(Vector3 pos) {
        Transform closestPoint = null;
        // Sentinel larger than any expected squared distance, so the first free point always wins.
        float size = 999999;
        int amount = 0;
        for (int i = 0; i < attachmentPoints.Length; i++)
        {
            Transform o = attachmentPoints[i];
            
            if (o.childCount > 0)
            {
                amount++;
                // With a limit of 4, reaching the fourth occupied point returns null; with 3
                // occupied the loop finishes and returns the closest free point.
                if (amount >= maxAttachmentAmount) {
                    return null;
                }
                continue;
            }

            float s = Vector3.SqrMagnitude(o.position - pos);
            if (s < size)
            {
                closestPoint = o;
                size = s;
            }
        }
        return closestPoint;
    }

    /// <summary>
    /// Landing re-adds the modifiers and restarts the distance count. The z-axis multiplier is set
    /// to the base gravityMultiplier here, not the per-attachment value.
    /// </summary>
    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball) {
        if (pauseKatamariMode||isPaused) return;
        if (pinball == pinballPhysicLogic)
        {
            pinball.RadiusAttribute.AddModifier(radiusModifier);
            pinball.DensityAttribute.AddModifier(densityModifier);
            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
            pinballPhysicLogic.zAxisFocreMultiplier = gravityMultiplier;
            distanceCount = 0;
        }
    }

    /// <summary>
    /// During the pause the modifiers were already removed, so this handler does nothing.
    /// </summary>
    private void PinballGameLogic_OnBallRetrieved(PinballGameLogic pinballGame) {
        if (pauseKatamariMode) return;
        if (pinballGame == pinballGameLogic)
        {
            pinballPhysicLogic.RadiusAttribute.RemoveModifier(radiusModifier);
            pinballPhysicLogic.DensityAttribute.RemoveModifier(densityModifier);
            pinballPhysicLogic.ApplyBallPhysicalAttributes(true);
        }
    }

}
