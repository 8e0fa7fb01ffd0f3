/*
 * Runs an ultimate skill that, for a level-based duration, moves the hero's pinball onto the
 * "IgnoreZombiePinball" layer, raises its z-axis force multiplier and keeps a FrostWymn effect on
 * the ball. When the timer runs out, Explode fires a ring of pooled projectiles whose element
 * multiplier grows with the effect's HitEnemyCount. Casting again while active adds Duration to
 * the remaining timer instead of restarting. CastSkillOver restores the ball's layer and
 * multiplier and hides the effect. While enabled, the skill listens to the static
 * FrostWymnSoul.onReachTarget event to refresh the hit count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//Frost Wymn Shadow
//Snare the player after a short duration of latency, along with being frozen. Frozen zombies can't be 
//affected by the Player's Critical effect.
//After the duration ends, a Wymn Soul is launched and
//sweeps towards the zombies furthest from the Player.
//The more total number of frozen enemies by Frozen Effect and Wymn Shadow
//Skill, the more damage the Wymn Soul will deal.
//The number of zombie pinball snared.
public class UltimateSkill_FrostWymnShadow : UltimateSkill {
    public GameObject fx_wymn_prefab;
    private FrostWymn fx_wymn_instance;

    [Header("FrostWymnShadow")]
    public float baseFrozen_EffectDuration = 8;
    public float frozenEffect_DurationIncrement = 2;

    /// <summary>
    /// Layer index looked up once in Awake.
    /// </summary>
    private int ignoreZombieLayer;
    /// <summary>
    /// Ball layer saved at cast start so CastSkillOver can put it back.
    /// </summary>
    private int initLayer;

    public float overrideZAxisFocreMultiplier = 1.5f;

    public int baseDuration = 8;
    public int durationIncrement = 2;

    PinballGameLogic pinball;

    /// <summary>
    /// Copied from the effect's HitEnemyCount; it scales DamageMultiplier and resets to 0 on each
    /// fresh cast.
    /// </summary>
    int frozenEnemyAmount = 0;
    public int baseBulletAmount = 7;
    public int bulletAmountIncrement = 2;

    public float baseDamageMultiplier = 1.0f;
    public float baseDamageMultiplierIncrement = 0.3f;

    public float baseExtraDamageMultiplier = 0.05f;
    public float extraDamageMultiplierIncrement = 0.02f;

    public GameObject ammo_wymnSoul;
    public float ammo_wymnSoulFlySpeed = 10;

    int BulletAmount {
        get {
            // Defaults give 7 at level 1 and 11 at level 3.
            return baseBulletAmount + (level - 1) * bulletAmountIncrement;
        }
    }

    float DamageMultiplier {
        get {
            // Both the base and per-level terms grow with frozen enemies; defaults at level 3 with
            // 10 frozen give 1.0 + 0.5 + 2 * (0.3 + 0.2) = 2.5.
            return baseDamageMultiplier + baseExtraDamageMultiplier * frozenEnemyAmount + (level - 1) * (baseDamageMultiplierIncrement + extraDamageMultiplierIncrement * frozenEnemyAmount);
        }
    }

    //8+2*(Lv-1)
    float FrozenEffectDuration {
        get {
            // Passed to FrostWymn.Init only when the effect is first created; later casts
            // reactivate the same instance without calling Init again.
            return baseFrozen_EffectDuration + (level - 1) * frozenEffect_DurationIncrement; ;
        }
    }

    public override int Level {
        get { return base.Level; }
        set {
            base.Level = value;
            // Defaults give 8 at level 1 and 12 at level 3.
            duration = baseDuration + (level - 1) * durationIncrement;
        }
    }

    private void Awake() {
        ignoreZombieLayer = LayerMask.NameToLayer("IgnoreZombiePinball");
    }

    /// <summary>
    /// Subscribe and unsubscribe are paired with enable and disable, because the event is static.
    /// </summary>
    private void OnEnable() {
        FrostWymnSoul.onReachTarget += FrostWymnSoul_onReachTarget;
    }

    private void FrostWymnSoul_onReachTarget(FrostWymnSoul soul) {
        // Hits reported while the skill is not active are ignored.
        if(isActive) {
            frozenEnemyAmount = fx_wymn_instance.HitEnemyCount;
        }
    }

    private void OnDisable() {
        FrostWymnSoul.onReachTarget -= FrostWymnSoul_onReachTarget;
    }

    /// <summary>
    /// A fresh cast resets the hit count, saves the ball's layer and switches it to the ignore
    /// layer before the effect is created or reactivated.
    /// </summary>
    public override void CastSkillBegan(GameObject target, Vector3 position) {
        if(!isActive) {
            base.CastSkillBegan(target, position);

            frozenEnemyAmount = 0;
            pinball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            initLayer = pinball.gameObject.layer;

            pinball.gameObject.layer = ignoreZombieLayer;

            pinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = overrideZAxisFocreMultiplier;

            int frost = owner.GetAttribute(HeroAttributeName.frost).CurrentIntValue;

            if(fx_wymn_instance == null) {
                GameObject go = Instantiate(fx_wymn_prefab, pinball.transform.position, fx_wymn_prefab.transform.rotation);
                fx_wymn_instance = go.GetComponent<FrostWymn>();
                fx_wymn_instance.GetComponent<FrostWymn>().Init(owner, FrozenEffectDuration, frost);
            } else {
                fx_wymn_instance.gameObject.SetActive(true);
            }
        } else {
            // A recast while active extends the current run by a full Duration.
            timer += Duration;
        }
    }

    protected override IEnumerator SkillCoroutine() {
        // The timer counts down by frame delta while the effect is moved onto the ball every
        // frame; a recast adding to timer delays the exit.
        timer = Duration;

        yield return new WaitUntil(() => {
            if(timer > 0) {
                timer -= Time.deltaTime;

                if(fx_wymn_instance != null && pinball != null) {
                    fx_wymn_instance.transform.position = pinball.transform.position;
                }

                return false;
            } else {
                return true;
            }
        });

        //stop bounce and explode wymn
        frozenEnemyAmount = fx_wymn_instance.HitEnemyCount;

        Explode();

        yield return new WaitForSeconds(0.5f);

        CastSkillOver();
    }

    /// <summary>
    /// The isActive guard keeps the restore from running twice; the multiplier is set back to 1.
    /// </summary>
    public override void CastSkillOver() {
        if(isActive) {
            base.CastSkillOver();

            if(pinball != null) {
                pinball.gameObject.layer = initLayer;
                pinball.GetComponent<PinballPhysicalLogic>().zAxisFocreMultiplier = 1;
            }

            if(fx_wymn_instance != null)
                fx_wymn_instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A grounded ball is frozen as kinematic with zero velocity while the effect explodes and the
    /// projectiles spawn, then released.
    /// </summary>
    private void Explode() {
        PinballGameLogic pinball = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
        var pbPLogic = pinball.GetComponent<PinballPhysicalLogic>();

        if(pbPLogic.IsOnGround) {
            pbPLogic.MyRigidBody.isKinematic = true;
            pbPLogic.MyRigidBody.velocity = Vector3.zero;
        }

        if(fx_wymn_instance != null && pinball != null) {
            fx_wymn_instance.transform.position = pinball.transform.position;
            fx_wymn_instance.Explode();
        }

        // Integer division: 11 projectiles give 32 degrees and center 5, so i runs from -5 to 5
        // and headings span -160 to 160 degrees.
        float angle = (360 / BulletAmount);
        int center = BulletAmount / 2;
        for(int i = -center; i < BulletAmount - center; i++) {

            var forward = Quaternion.Euler(0, i * angle, 0) * Vector3.forward;
            Vector3 pos = pinball.transform.position;
            pos.y = 1.2f;

            // Projectiles come from the battle pool at the ball's position with the height fixed
            // at 1.2.
            GameObject projectile = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(ammo_wymnSoul, pos);

            forward.y = 0;
            forward.Normalize();

            GenericAmmo soul = projectile.GetComponent<GenericAmmo>();
            soul.SetOwner(owner);
            // Each projectile is sent 40 units along its flattened heading at
            // ammo_wymnSoulFlySpeed.
            soul.MoveTo(projectile.transform.position + forward * 40, ammo_wymnSoulFlySpeed, 10);

            soul.damageParam.elementMultiplier = DamageMultiplier;

        }

        if(pbPLogic.IsOnGround) {
            pbPLogic.MyRigidBody.isKinematic = false;
        }
    }
}
