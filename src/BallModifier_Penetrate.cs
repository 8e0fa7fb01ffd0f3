/*
 * Lets the ball pass through enemies for a while after enough qualifying hits. While it is not
 * penetrating, each hit on a hitLayer target counts if the ball is on the ground and more than 8
 * units behind the current stage on z; when the count reaches penerateHitNum the ball switches to
 * a layer that ignores zombies and gets a tinted trail. Enemies it then passes through take
 * triggered damage with a flat elemental bonus, add combo and are knocked into hit recovery. From
 * level 2 the ball also dances on the ground for danceDuration, in a circle at levels 2 and 3 and
 * a figure eight from level 4. The mode ends once penerateTime has passed since entry, or when the
 * modifier is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Penetrate : BallModifier {
    private enum BallDanceType {
        none,
        circle,
        eight
    }

    [Header("Penetrate")]
    public Color overrideTailColor = new Color(0.6f, 0.1f, 0.6f, 1);
    public int penerateHitNum = 5;
    public float penerateTime = 4;
    public float baseElementDamageMultiplier = 0.5f;
    public float elementDamageIncrement = 0.1f;
    public AudioClip audio_enterPenetrate;
    public AudioClip[] audio_penetrate;
    public AudioClip[] audio_penetrate2;

    [Header("Dance")]
    public float danceDuration = 2f;

    [Header("Dance Circle")]
    public int spinSpeed = 720;
    public float spinRadius = 2.5f;

    [Header("Dance Eight")]
    public float eightPeriod = 0.5f;
    public float eightRadius = 2;
    public float eightCenterDistance = 2;

    /// <summary>
    /// Level 0 and 1 give no dance, 2 and 3 the circle, and 4 and above the figure eight.
    /// </summary>
    BallDanceType danceType {
        get {
            if(level < 2) {
                return BallDanceType.none;
            }
            else if(level < 4) {
                return BallDanceType.circle;
            }
            else {
                return BallDanceType.eight;
            }
        }
    }


    private int penerateHitCounter;
    private float lastPenerateTime;
    private float PenetrateTime {
        get {
            return penerateTime + Mathf.FloorToInt(level / 2);
        }
    }
    private bool isPenerating;
    private TrailRenderer trail;
    private Color initTrailColor;

    float ElementDamageMultiplier {
        get {
            return baseElementDamageMultiplier + (level - 1) * elementDamageIncrement;
        }
    }
    private int elementalDamage;

    float lastDanceTime;
    bool isDancing;
    Vector3 danceCenter;

    public override void SetOwner(Character _owner) {
        // The elemental bonus is cached as an int from the owner's physical attack here and again
        // in OnEnable, so later attack changes only apply after one of these runs.
        base.SetOwner(_owner);
        if(owner != null) {
            elementalDamage = (int)owner.GetAttribute(CharacterAttributeType.AttackElementPhysical).CurrentValue;
        }
    }

    protected override void Awake() {
        base.Awake();
        // The trail is looked up among the children of this object's parent, and its starting tint
        // is kept so ExitPenerateMode can restore it.
        trail = transform.parent.GetComponentInChildren<TrailRenderer>();
        initTrailColor = trail.material.GetColor("_TintColor");
    }

    protected override void OnEnable() {
        base.OnEnable();
        if (owner != null) {
            elementalDamage = (int)owner.GetAttribute(CharacterAttributeType.AttackElementPhysical).CurrentValue;
        }
        isDancing = false;
        PinballGameLogic.OnBallRetrieved += PinballGameLogic_OnBallRetrieved;
    }

    protected override void OnDisable() {
        base.OnDisable();

        ExitPenerateMode();
        PinballGameLogic.OnBallRetrieved -= PinballGameLogic_OnBallRetrieved;
    }

    protected override void Update() {
        base.Update();
        if (isPenerating) {
            if (isDancing) {
                // The dance ends danceDuration seconds after entry; both patterns only move the
                // ball while it is on the ground.
                if (Time.time - lastDanceTime < danceDuration) {
                    if(danceType == BallDanceType.circle) {
                        if (pinballPhysicLogic.IsOnGround) {
                            // Rotates around danceCenter at spinSpeed degrees per second, so 720
                            // gives two full turns per second.
                            pinballPhysicLogic.transform.RotateAround(danceCenter, Vector3.up, spinSpeed * Time.deltaTime);
                        }
                    }
                    else if(danceType == BallDanceType.eight) {
                        float time = Time.time - lastDanceTime;
                        float leftTime = time % eightPeriod;

                        // Loops alternate every eightPeriod seconds, with main set to 1 for the
                        // first loop and -1 for the next.
                        int main = CustomMethods.IsEven(Mathf.FloorToInt(time / eightPeriod)) ? 1 : -1;

                        Vector3 mainOffset = Vector3.right * main * eightRadius;

                        float oneSpinDegree = (leftTime / eightPeriod) * 360 * Mathf.Deg2Rad;
                        // Each loop is a circle of radius eightRadius centred eightRadius to the
                        // side. With main 1: at the loop's start the offsets are (r,0,0) and
                        // (-r,0,0), placing the ball on danceCenter; a quarter period later the
                        // angle is 90 degrees and it sits at (r,0,r); at half it reaches (2r,0,0).
                        // Each loop returns to danceCenter, where the next loop starts on the
                        // other side, tracing an eight.
                        Vector3 spinOffset = new Vector3( -eightRadius * Mathf.Cos(oneSpinDegree) * main, 0, eightRadius * Mathf.Sin(oneSpinDegree));

                        if (pinballPhysicLogic.IsOnGround) {
                            pinballPhysicLogic.transform.position = danceCenter + mainOffset + spinOffset;
                        }
                    }

                }
                else {
                    isDancing = false;
                    // Physics is only handed back while the ball is on the ground; otherwise it
                    // stays kinematic.
                    if(pinballPhysicLogic.MyRigidBody.isKinematic && pinballPhysicLogic.IsOnGround) {
                        pinballPhysicLogic.MyRigidBody.isKinematic = false;
                    }
                }
            }
            // Penetration lasts penerateTime seconds from EnterPenerateMode, whether or not the
            // ball is dancing.
            if(Time.time - lastPenerateTime > penerateTime) {
                ExitPenerateMode();
            }
        }
    }

    public override void HitTarget(GameObject target) {
        base.HitTarget(target);
        // Hits during penetration are not counted, so the counter only builds between penetrations
        // and is reset on exit.
        if(!isPenerating && CustomMethods.HasLayer(target, hitLayer.value) && pinballPhysicLogic.IsOnGround) {
            Vector3 stagePosition = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
            if ((stagePosition.z - base.transform.position.z) > 8) {
                penerateHitCounter++;
                // The check is for equality, so the mode is entered exactly once per fill of the
                // counter.
                if(penerateHitCounter == penerateHitNum) {
                    EnterPenerateMode();
                }
            }

        }
    }

    void EnterPenerateMode() {
        isPenerating = true;
        lastPenerateTime = Time.time;

        playAudio(audio_enterPenetrate);
        // Moving the ball to the ignore layer stops normal collisions with zombies; enemies are
        // then handled in OnTriggerEnter.
        pinballGameLogic.gameObject.layer = ingoreZombieBallLayer;
        Material material = trail.material;
        material.SetColor("_TintColor", overrideTailColor);
        trail.material = material;

        if (danceType != BallDanceType.none) {
            lastDanceTime = Time.time;
            if (danceType == BallDanceType.circle) {
                // For the circle the centre is spinRadius to the left or right at random, so the
                // ball orbits at that radius starting from where it is; the eight starts on the
                // ball's own position.
                danceCenter = base.transform.position + new Vector3(CustomMethods.RandomSignValue() * spinRadius, 0, 0);
            }
            else {
                danceCenter = base.transform.position;
            }

            // If the ball is airborne when penetration starts, no dance happens this time, though
            // lastDanceTime is still set.
            if (pinballPhysicLogic.IsOnGround) {
                pinballPhysicLogic.MyRigidBody.isKinematic = true;
                isDancing = true;
            }
        }
    }

    void ExitPenerateMode() {
        isPenerating = false;
        penerateHitCounter = 0;
        pinballGameLogic.gameObject.layer = ballLayer;

        // Checked because this also runs from OnDisable.
        if (trail != null) {
            Material material = trail.material;
            material.SetColor("_TintColor", initTrailColor);
            trail.material = material;
        }
    }

    public override void DecorateDamageToTarget(ref CalculatedDamageData damageData, GameObject target) {
        base.DecorateDamageToTarget(ref damageData, target);
        if (isPenerating) {
            // While penetrating every hit gets the cached elemental value added on top, e.g. 30
            // base damage with 12 cached becomes 42.
            damageData.damage += elementalDamage;
        }
    }

    private void OnTriggerEnter(Collider other) {
        if(isPenerating && CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer)) {
            playAudio(audio_penetrate);
            playAudio(audio_penetrate2);
            pinballGameLogic.ApplyDamageToTarget(other.gameObject);
            // Each enemy passed through uses up 2 from the direct shoot and adds 1 to the combo.
            pinballGameLogic.ConsumeDirectShoot(2);
            SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => {
                x.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal, false);

            });
        }
    }

    void PinballGameLogic_OnBallRetrieved(PinballGameLogic _pinball) {
        // Retrieving this modifier's own ball stops the dance, but penetration itself runs until
        // its timer expires.
        if(_pinball == pinballGameLogic) {
            isDancing = false;
        }
    }

}
