/*
 * Runs a statue prop that charges from ball hits and then fires a timed area effect. Each hit in
 * OnBallHit raises currentHits and rotates the shield from its low point toward its high point.
 * The hit that reaches hitsNeededToTrigger runs rotateShieldBack, which calls beginDamage and
 * swings the shield back down. In death-only mode the effect starts from OnDeath instead. Both
 * paths set counter and repeat tick, which hits everything in radius until counter reaches zero.
 * counter also gates new hits and sets how long suckObject holds each target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class StatueShieldLogic : MonoBehaviour, IBallHit, IElemental {
    [Range(1, 5)]
    public int hitsNeededToTrigger;
    /// <summary>
    /// Number of hits charged so far. It is reset to 0 when the trigger fires and on every frame of
    /// the swing back.
    /// </summary>
    private int currentHits = 0;

    public ParticleSystem fx_ready;
    public ParticleSystem fx_effect;

    [Header("Animation")]
    public Transform shieldAnimationLowPoint;
    public Transform shieldAnimationHighPoint;
    public Transform shieldTransform;

    [Header("Effects")]
    public BattleEffectName additionalEffect;
    public ElementType elementType;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;
    public LayerMask damagableLayer;
    public float radius;
    [HideInInspector]
    public float counter;
    private Collider[] colliderInRange;

    [Header("Special Effects")]
    public bool appliesForce;
    public bool FXActivatesOnDeathOnly;
    public bool knocksZombieDown;
    public float knockdownDuration;

    [Header("Screen Shake")]
    public bool appliesShake;
    public float shakeDuration;

    [Header("SFX")]
    public AudioSource m_Audio;
    public AudioSource s_Audio;
    public AudioClip sfx_charge;
    public AudioClip sfx_triggered;

    private bool isRotating = false;
    private bool isRotatingBack = false;

    private float curTimer;
    private float timeDest;

    private Quaternion tempStartRotation;
    private Quaternion destinationRotation;

    public float rotationSpeed = 0.5f;

    public float ticksPerSecond = 1;
    public float duration = 5;

    public bool debugShowGizmos = true;

    public float forceStrength = 5000;

    public float infiniteMassTime = 1;

    private PropChangeColorLogic propChangeColor;

    float freezeDuration;

    float durationBonus;

    private void Awake()
    {
        // Research upgrades: freezeDuration adds a frozen effect on the last tick, and
        // durationBonus lengthens both the effect and the swing back.
        freezeDuration = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_shield, upgradeType.statue_shield_freeze);
        durationBonus = Singleton<ResearchPool>.Instance.getFloat(researchType.prop_statue_shield, upgradeType.statue_shield_duration);
        propChangeColor = this.GetComponentInChildren<PropChangeColorLogic>();
    }

    // Use this for initialization
    void Start () {
        colliderInRange = new Collider[50];
        // With currentHits at 0 this sets the shield to the low point; Max(1, …) avoids a zero
        // divisor when one hit is enough.
        this.shieldTransform.rotation = Quaternion.Lerp(this.shieldAnimationLowPoint.rotation, this.shieldAnimationHighPoint.rotation, (float)this.currentHits / Mathf.Max(1, this.hitsNeededToTrigger - 1));
    }

    #region Firing Logic
    void OnEnable() {
        // In death-only mode the statue listens to the static death event, so it must unsubscribe
        // in OnDisable to stop receiving callbacks.
        if (FXActivatesOnDeathOnly) {
            DamagableLogic.OnDamagableObjectDie += OnDeath;
        }
    }

    void OnDisable() {
        if (FXActivatesOnDeathOnly) {
            DamagableLogic.OnDamagableObjectDie -= OnDeath;
        }
    }

    void OnDeath(DamagableLogic sender) {
        // The event is raised for every damageable object, so only this statue's own death starts
        // the effect.
        if (sender == this.gameObject.GetComponent<DamagableLogic>()) {
            if (this.fx_effect != null) {
                this.fx_effect.gameObject.SetActive(true);
                // Unparenting lets the effect keep playing after the statue's object goes away.
                this.fx_effect.gameObject.transform.SetParent(null);
            }
            // Example: duration 5, bonus 0, 1 tick per second gives counter 5, so tick runs at 0,
            // 1, 2, 3 and 4 seconds.
            this.counter = (duration + durationBonus) * this.ticksPerSecond;
            if (this.ticksPerSecond <= 0) {
                this.ticksPerSecond = 1;
            }
            InvokeRepeating("tick", 0, 1 / this.ticksPerSecond);
            if (appliesShake)
                Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(shakeDuration);
        }
    }


    public void beginDamage() {
        // In death-only mode this path does nothing, and ball triggers only run the shield
        // animation and sounds.
        if (!FXActivatesOnDeathOnly) {
            if (this.fx_effect != null) {
                this.fx_effect.Clear();
                this.fx_effect.Play();
            }
            if (this.fx_ready != null) {
                this.fx_ready.Stop();
            }
            this.counter = (this.duration + durationBonus) * this.ticksPerSecond;
            if (this.ticksPerSecond <= 0) {
                this.ticksPerSecond = 1;
            }
            if (appliesShake)
                Camera.main.GetComponent<CameraShakeLanvirel>().invokeShake(shakeDuration);

            propChangeColor.ShowNormalState();

            // Each trigger adds 1 to the saved progress of the statue-shield research entry.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(rdata => rdata.rType == researchType.prop_statue_shield).increaseAmount(1, Singleton<ResearchPool>.Instance.getConditionUpgradeArray(researchType.prop_statue_shield));

            InvokeRepeating("tick", 0, 1 / this.ticksPerSecond);
        }
    }


    void tick() {
        // The buffer holds 50 colliders, so any more inside the radius are not handled this tick.
        int numColFound = Physics.OverlapSphereNonAlloc(transform.position, radius, colliderInRange, damagableLayer);
        for (int i = 0; i < numColFound; i++) {

            var col = colliderInRange[i];

            // These two kinds are skipped completely, so they get no force, effect or damage from
            // this loop.
            if(col.GetComponent<ZombieTroy>() != null || col.GetComponent<TombLogic>() != null) {
                continue;
            }

            if (appliesForce) {
                Vector3 dir = col.transform.position - transform.position;
                dir.Normalize();
                var rigid = col.GetComponent<Rigidbody>();
                // Each tick pushes every collider outward from the statue with an impulse and also
                // starts a hold coroutine for it.
                StartCoroutine(suckObject(col.gameObject));
                if (rigid != null) {
                    rigid.AddForce(dir * forceStrength, ForceMode.Impulse);
                }
            }

            if (knocksZombieDown) {
                ExecuteEvents.Execute<IFaintable>(col.gameObject, null, (x, y) => x.FallDown(knockdownDuration, true, true, FallDownAnimWay.random));
            }

            if (ExecuteEvents.CanHandleEvent<IEffectable>(col.gameObject)) {

                // The last tick (counter 1) gives a frozen effect when the freeze upgrade is above
                // 0; any other tick uses additionalEffect unless it is none.
                if (additionalEffect != BattleEffectName.none || (counter == 1 && freezeDuration > 0)) {
                    BattleEffect effect;
                    var param = this.effectParam;

                    // The frozen effect uses the research duration and a starting degree of 100
                    // instead of effectParam's values.
                    if (freezeDuration > 0 && counter == 1) {
                        effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.frozen, null);
                        param.duration = freezeDuration;
                        param.initDegree = 100;
                    } else {
                        effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, null);
                    }
                    if (effect != null) {
                        effect.param = param;
                        ExecuteEvents.Execute<IEffectable>(col.gameObject, null, (x, y) => x.Add(effect, false));
                    }
                }
            }

            if (ExecuteEvents.CanHandleEvent<IGroundSurface>(col.gameObject)) {
                ExecuteEvents.Execute<IGroundSurface>(col.gameObject, null, (x, y) => x.OnAffectedByExplosion(gameObject));
            }

            if (col.GetComponent<ZombieTroy>() != null) {
                ExecuteEvents.Execute<IOnAppyDamage>(col.gameObject, null, (x, y) => x.OnApplyDamage(defaultDamageData, true));
            }
        }
        // The counter drops after the targets are handled, so on the last tick it still reads 1
        // inside the loop.
        this.counter--;
        if (this.counter <= 0) {
            CancelInvoke("tick");
        }
    }

    IEnumerator suckObject(GameObject other) {
        // Targets already fainted or of the excluded kind are left alone.
        if (other.GetComponent<IFaintable>().InFaint || other.GetComponent<ZombieTroy>() != null) {
            yield break;
        } else {
            var normalMass = other.GetComponent<Rigidbody>().mass;
            // LookRotation of the vector from the statue to the target turns the target to face
            // away from the statue.
            other.transform.rotation = Quaternion.LookRotation(other.transform.position - transform.position);
            // The very large mass is kept for at most infiniteMassTime seconds, and the original
            // mass is saved to be restored at the end.
            other.GetComponent<Rigidbody>().mass = 10000000;
            // Faint time is the effect's remaining seconds: counter 4 at 1 tick per second gives 4
            // seconds.
            ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.EnterFaint(this.counter / this.ticksPerSecond));

            ExecuteEvents.Execute<IEquipmentOwner>(other, null, (x, y) => x.UnequipAll());

            if (ExecuteEvents.CanHandleEvent<CharacterAnim>(other)) {
                if (other.GetComponentInChildren<Animator>() != null) {
                    other.GetComponentInChildren<Animator>().SetBool("trigIdle", false);
                    other.GetComponentInChildren<Animator>().SetBool("trigUnfaint", false);
                }
                other.GetComponent<ZombieAnimLogic>().OnAnimExplosion();
            }

            // Waits for the shorter of infiniteMassTime and the remaining effect time. Example: 1
            // s against 4 s waits 1 s.
            if (infiniteMassTime < this.counter / this.ticksPerSecond) {
                yield return new WaitForSeconds(infiniteMassTime);
            } else {
                yield return new WaitForSeconds(this.counter / this.ticksPerSecond);
            }
            other.GetComponent<Rigidbody>().mass = 500;
            // Keeps the target facing away from the statue each frame until the effect's counter
            // runs out.
            while (this.counter > 0) {
                other.transform.rotation = Quaternion.LookRotation(other.transform.position - transform.position);
                yield return null;
            }
            // Undoes the hold in reverse: the target leaves faint, re-equips, goes idle and gets
            // its saved mass back.
            ExecuteEvents.Execute<IFaintable>(other, null, (x, y) => x.ExitFaint());

            ExecuteEvents.Execute<IEquipmentOwner>(other, null, (x, y) => x.EquipAll());

            ExecuteEvents.Execute<CharacterAnim>(other, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal));

            other.GetComponent<Rigidbody>().mass = normalMass;
        }
    }

    public void OnTriggered() {
        this.beginDamage();
    }
    #endregion

    #region Sequence Logic
    IEnumerator rotateShield() {
        this.isRotating = true;
        this.curTimer = 0;
        this.timeDest = rotationSpeed;
        this.tempStartRotation = this.shieldTransform.rotation;
        // Target fraction is currentHits/(hitsNeededToTrigger−1). With 3 hits needed, hit 1 goes
        // halfway and hit 2 reaches the high point.
        this.destinationRotation = Quaternion.Lerp(this.shieldAnimationLowPoint.rotation, this.shieldAnimationHighPoint.rotation, (float)this.currentHits / (this.hitsNeededToTrigger - 1));
        while(this.curTimer < this.timeDest) {
            this.curTimer += Time.deltaTime;
            // The turn runs for timeDest seconds. OnBallHit may raise curTimer and timeDest while
            // the loop runs.
            this.shieldTransform.rotation = Quaternion.Slerp(this.tempStartRotation, this.destinationRotation, this.curTimer / this.timeDest);
            yield return null;
        }
        this.isRotating = false;
        this.shieldTransform.rotation = this.destinationRotation;
    }

	IEnumerator rotateShieldBack(float rduration)
	{
		isRotatingBack = true;
		// Waits for any charge rotation to finish so the swing back starts from where it ended.
		while (this.isRotating)
		{
			yield return null;
		}

        AudioManager.PlayAudio(this.s_Audio, this.sfx_triggered, true);

        // Fires the effect before the swing, so counter is already above 0 and OnBallHit ignores
        // balls during it.
        OnTriggered();

		var maxDuration = rduration;
		// rduration/maxDuration falls from 1 to 0, so the shield moves from the high point down to
		// the low point over the effect's duration.
		while (rduration > 0)
		{
			rduration -= Time.deltaTime;
			this.shieldTransform.rotation = Quaternion.Lerp(
				this.shieldAnimationLowPoint.rotation,
				this.shieldAnimationHighPoint.rotation,
				rduration / maxDuration
			);
			this.currentHits = 0;

			yield return null;
		}
		this.isRotatingBack = false;

        AudioManager.Stop(this.s_Audio);
        // Audio stops and the prop changes color only when the swing back ends.
        propChangeColor.ShowActivateState();
	}

    public void OnBallHit(Collider ball, Vector3 position) {
        // Balls are ignored while an effect is counting down, and during a swing back they do not
        // charge.
        if (this.counter > 0) {
            return;
        }
        if (!this.isRotatingBack) {
            this.currentHits += 1;
            if (this.currentHits >= this.hitsNeededToTrigger) {
                this.currentHits = 0;
                // The swing back lasts duration plus the research bonus, the same seconds the tick
                // effect runs at one tick per second.
                StartCoroutine(rotateShieldBack(this.duration + durationBonus));
            } else {
                AudioManager.PlayAudio(this.m_Audio, this.sfx_charge, false);

                // During a rotation, both timer values move forward by rotationSpeed so progress
                // jumps toward the new target. Example: 0.2/0.5 becomes 0.7/1.0, which is 70%
                // instead of 40%.
                if (this.isRotating) {
                    if (this.currentHits < this.hitsNeededToTrigger) {
                        this.curTimer += rotationSpeed;
                        this.timeDest += rotationSpeed;
                    }
                    this.destinationRotation = Quaternion.Lerp(this.shieldAnimationLowPoint.rotation, this.shieldAnimationHighPoint.rotation, (float)this.currentHits / (this.hitsNeededToTrigger - 1));
                } else {
                    this.curTimer = rotationSpeed;
                    this.tempStartRotation = this.shieldTransform.rotation;
                    this.destinationRotation = Quaternion.Lerp(this.shieldAnimationLowPoint.rotation, this.shieldAnimationHighPoint.rotation, (float)this.currentHits / (this.hitsNeededToTrigger - 1));
                    StartCoroutine(rotateShield());
                }
            }
        }
        // The ready effect plays when one more hit will trigger. Example: 3 hits needed and 2
        // charged gives 2+1 ≥ 3.
        if (this.currentHits + 1 >= this.hitsNeededToTrigger) {
            this.fx_ready.Play();
        } else {
            this.fx_ready.Stop();
        }
    }

    #endregion

    #region Interface Impl

    public ElementType GetElement() {
        return this.elementType;
    }

    public void SetElement(ElementType element) {
        this.elementType = element;
    }

    #endregion

    #region Debug
    void OnDrawGizmos() {
        if (this.debugShowGizmos) {
            // The radius preview is drawn only in edit mode, not while playing.
            if (!Application.isPlaying) {
                Gizmos.color = new Color(1f, 0f, 0f, 0.25f);
                Gizmos.DrawSphere(transform.position, this.radius);
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(transform.position, this.radius);
            }

        }
    }
    #endregion
}
