/*
 * Deals fever-mode impact to whatever a fever ball's trigger touches, and spins the ball while it
 * is active. BallModifier.EnterFever creates it and calls SetOwner, which sets its damage from the
 * owner's Damage attribute and spawns a ground-level wind effect. OnEnable recomputes that damage
 * whenever the trigger is switched back on, while OnDisable and OnDestroy hide or destroy the
 * unparented wind effect. On contact, non-character objects in the hit layer take the fever
 * damage. Dead enemies are launched and later removed through OnFallOnGround, living ones are
 * knocked down, and ground surfaces are deactivated.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;

/// Fever mode trigger, do the impact damge to zombie
/// It is nessesary to add this to fever ball
/// (Since some ball needs to check in fever mode is or not, just do it here)
[RequireComponent(typeof(SphereCollider), typeof(Rigidbody))]
public class BallModifierFeverModeTrigger : MonoBehaviour, IHasOwner<BallModifier>
{
	/// <summary>
	/// Lower bound on impact damage, and also the damage used until an owner is assigned.
	/// </summary>
	public int feverModeMinAttackDamage = 600;
    public LayerMask hitLayer;
    public GameObject fx_feverMode_wind_prefab;
    public GameObject particle_zombie_flyingTail_prefab;

    #region private fields
    private BallModifier ballMod;

    private GameObject fx_feverMode_wind_instance;
    private Vector3 fx_wind_position;

    private const float feverModeExplosionForce = 12000f;
    private const float feverModeExplosionTorque = 12000f;
    private const float feverModeRotateSpeed = -800f; // need to rotate zombies to release explosion
    private const int feverModePropDamageMultiplier = 20; // damage to balls(props passing thru zombies)
    /// <summary>
    /// Base launch acceleration for dead enemies, scaled between half and one and a half times this
    /// value by the ball's speed.
    /// </summary>
    private const float feverModeBallHitForce = 2000f;
    private const float feverModeBallHitTorque = 2000f;
    private const float feverModeAttackMultiplier = 10f; // Resize Damage caused by the Voidic Ball.
    /// <summary>
    /// A single damage record shared by all hits; its value is refreshed only in Awake, OnEnable
    /// and SetOwner.
    /// </summary>
    private CalculatedDamageData feverModeDamage = new CalculatedDamageData();

    #endregion

    void Awake()
    {
        feverModeDamage.damage = feverModeMinAttackDamage;
    }

    void OnEnable()
    {
        // Fever Mode Damage is linked to Owner's Damage, as well as min. attack.
        if(ballMod != null) {
            // Damage attribute times 10, truncated, then raised to the minimum. For example, 45.7
            // gives 457 and therefore 600, while 80 gives 800.
            feverModeDamage.damage = (int)(ballMod.GetOwner().GetAttribute(AttributeType.Damage).CurrentValue * feverModeAttackMultiplier);
            feverModeDamage.damage = Mathf.Max(feverModeMinAttackDamage, feverModeDamage.damage);
        }

        if(fx_feverMode_wind_instance != null) {
            fx_feverMode_wind_instance.SetActive(true);
        }
    }

    void OnDisable()
    {
        if(fx_feverMode_wind_instance != null) {
            fx_feverMode_wind_instance.SetActive(false);
        }
    }

    void OnDestroy()
    {
        if(fx_feverMode_wind_instance != null) {
            Destroy(fx_feverMode_wind_instance);
        }
    }

    #region public interface
    /// BallModifierFeverModeTrigger 在 ballMod 裡創後，調用初始化
    public void SetOwner(BallModifier _owner)
    {
        ballMod = _owner;
        // Fever Mode Damage is linked to Owner's Damage, as well as min. attack.
        feverModeDamage.damage = (int)(ballMod.GetOwner().GetAttribute(AttributeType.Damage).CurrentValue * feverModeAttackMultiplier);
        feverModeDamage.damage = Mathf.Max(feverModeMinAttackDamage, feverModeDamage.damage);
        // Created only once and not parented, at the trigger's position with height zeroed, so
        // OnDisable and OnDestroy have to show, hide or destroy it explicitly.
        if(fx_feverMode_wind_prefab != null && fx_feverMode_wind_instance == null) {
            var fx_pos = transform.position;
            fx_pos.y = 0;
            this.fx_feverMode_wind_instance = Instantiate(fx_feverMode_wind_prefab, fx_pos, fx_feverMode_wind_prefab.transform.rotation);
        }
    }

    public BallModifier GetOwner()
    {
        return ballMod;
    }

    #endregion
    void Update()
    {
        // Rotates the ball, which is the owner's parent, about the vertical axis at -800 degrees
        // per second regardless of frame rate.
        if(ballMod != null) {
            // rotate ball
            ballMod.transform.parent.Rotate(Vector3.up * feverModeRotateSpeed * Time.deltaTime);

            if(fx_feverMode_wind_instance != null) {
                // Keeps the wind effect directly under the ball on the ground plane.
                fx_wind_position = ballMod.transform.position;
                fx_wind_position.y = 0;
                fx_feverMode_wind_instance.transform.position = fx_wind_position;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        // Contacts before SetOwner are ignored, since the damage and the ball's physics come from
        // the owner.
        if(ballMod == null) { return; }
        var theGameObject = other.gameObject;

        if(other.gameObject.HasLayer(hitLayer.value)) {
            // Damage is applied before the death check below, so an enemy killed by this hit can
            // already count as dead in the launch branch.
            if(!theGameObject.HasLayer(GlobalSettings.characterLayer)) {
                // **** important feature in ball Ball modifiers
                ExecuteEvents.Execute<IOnAppyDamage>(theGameObject, null, (x, y) => { x.OnApplyDamage(feverModeDamage, true); });
            }

            if(theGameObject.HasLayer(GlobalSettings.enemyLayer)) {
                IHealth healthComponent = theGameObject.GetComponent<IHealth>();

                if(healthComponent != null) {
                    if(healthComponent.IsDead) {
                        ExecuteEvents.Execute<IFaintable>(theGameObject, null, (x, y) => { x.BlowIntoAir(11f, false, OnFallOnGround); });

                        Rigidbody rigidbody = theGameObject.GetComponent<Rigidbody>();
                        if(rigidbody != null) {
                            // Horizontal direction from the ball's last recorded position to the
                            // enemy, turned by -80 degrees about the vertical axis. Setting y to 1
                            // after normalizing makes the upward part equal to the horizontal
                            // part, giving a 45 degree launch.
                            Vector3 direction = theGameObject.transform.position - ballMod.MyBallPhysic.LastestPastFrame;
                            direction.y = 0f;
                            direction = direction.normalized;
                            direction = Quaternion.AngleAxis(-80f, Vector3.up) * direction;
                            direction.y = 1f;

                            float force = feverModeBallHitForce;
                            // Lerp clamps the speed ratio to 0..1. A ball at 5 out of a maximum of
                            // 10 gives 2000, and one at or above its maximum gives 3000. The
                            // Acceleration mode ignores the enemy's mass.
                            float ratio = ballMod.MyBallPhysic.MyRigidBody.velocity.magnitude / ballMod.MyBallPhysic.currentMaxSpeed;
                            force = Mathf.Lerp(0.5f * force, 1.5f * force, ratio);

                            rigidbody.AddForce(direction * force, ForceMode.Acceleration);
                            rigidbody.AddRelativeTorque(theGameObject.transform.forward * feverModeBallHitTorque, ForceMode.Acceleration);

                            // The trail is spawned as a child of the enemy, so it follows the
                            // flight.
                            if(particle_zombie_flyingTail_prefab != null) {
                                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_zombie_flyingTail_prefab,
                                 theGameObject.transform.position, Quaternion.identity, theGameObject.transform);
                            }
                        }
                    } else {
                        // Living enemies are knocked down for 3 seconds instead of being launched.
                        ExecuteEvents.Execute<IFaintable>(theGameObject, null, (x, y) => { x.FallDown(3f, false, true, FallDownAnimWay.random); });
                    }
                }
            } else if(theGameObject.HasLayer(GlobalSettings.groundSurfaceLayer)) {
                // Ground surfaces in the hit layer are switched off through IActive.
                ExecuteEvents.Execute<IActive>(theGameObject, null, (x, y) => { x.SetActive(false); });
            }
        } else { return; }
    }

    void OnFallOnGround(GameObject target, CharacterPhysics characterPhysic)
    {
        // Launched enemies that are still active when they land are killed and then removed;
        // inactive ones are skipped.
        if(target != null && target.activeSelf) {
            ExecuteEvents.Execute<IDeath>(target, null, (x, y) => { x.OnDeath(0, true); });
            ExecuteEvents.Execute<IDeath>(target, null, (x, y) => { x.OnDisappear(); });
        }
    }
}
