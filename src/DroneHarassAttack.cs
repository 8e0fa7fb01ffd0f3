/*
 * Drives a drone that, once given an enemy, hops around it in alternating near and far moves and
 * applies damageData on a fixed tick until a time limit runs out, then goes back to circling the
 * ball. setTarget starts the attack and resets its timers, FixedUpdate advances the movement, the
 * damage tick and the time limit, and erraticMovement picks each new offset from the enemy.
 * SetTier has to run first, because it sets the damage, the tick rate, the time limit and whether
 * the enemy loses one point of defence while it is harassed. In fever mode the drone also damages
 * other enemies it brushes against.
 */
using UnityEngine.EventSystems;
using UnityEngine;

using System;

public class DroneHarassAttack : Drone {

    public LayerMask attackableLayer;
    /// <summary>
    /// While this is non-null the drone is attacking; FixedUpdate clears it on expiry, on the
    /// enemy's death or when the enemy is deactivated, and that is what lets setTarget accept a new
    /// enemy.
    /// </summary>
    public GameObject target;
    public Transform ballTransform;
    /// <summary>
    /// Offset from the target's position that the drone lerps toward; erraticMovement rewrites it
    /// each time attackTimer drops below zero.
    /// </summary>
    Vector3 destination;
    Vector3 cDestination;
    public float verticalOffset;
    public float lerpSpeed;
    CalculatedDamageData damageData;
    public float attackPauseTime;
    public float attackPositionVariance;
    private float attackTimer;
    private float maxAttackTimer;
    public float secondsPerTick;
    public float damageDelay;
    private float damageTimer;

    public int droneNumber;

    public bool canFever;

    bool defenseReduction;
    AttributeModifier defModifier;
    

    public void setTarget(GameObject obj)
    {
        // Ignored while a target is already held, so a second call cannot redirect the drone
        // mid-attack.
        if (target == null)
        {
            target = obj;
            attacking = true;

            attackTimer = 0;
            // The first hit lands after damageDelay rather than at once; later hits use
            // secondsPerTick.
            damageTimer = damageDelay;

            // maxAttackTime defaults to 8 seconds and SetTier replaces it with tier parameter 2.
            maxAttackTimer = maxAttackTime;

            // The modifier adds -1 to def, and it is taken off again when the time limit ends
            // below.
            if (defenseReduction && target.GetComponent<ZombieLogic>() != null)
            {
                target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(AttributeName.def).AddModifier(defModifier);
                InfoQueue queue = target.GetComponent<InfoQueue>();
                // The floating text is queued only when nothing else is waiting, so repeated
                // harassment does not stack messages.
                if (queue != null && queue.queue.Count == 0)
                {
                    queue.Enqueue(new BattleInfo(String.Format(Singleton<TextDatabase>.Instance.uielementData.reduceDefense, 1), UIStatic.UI_color_positive));
                }
            }
        }
    }

    float maxAttackTime = 8f;
    bool attacking = true;
    bool upper = true;

    public void FixedUpdate()
    {
        if(target!=null && target.activeSelf)
        {
            // Counts down the total harassment time; at zero the defence modifier is removed and
            // the target released.
            if(maxAttackTimer>0)
            {
                maxAttackTimer -= Time.deltaTime;
            }
            else
            {
                if (defenseReduction && target.GetComponent<ZombieLogic>() != null)
                {
                    target.GetComponent<ZombieLogic>().ZombieInstance.GetAttribute(AttributeName.def).RemoveModifier(defModifier);
                }
                target = null;
                return;
            }

            // Eases toward the chosen offset instead of snapping, so each new destination produces
            // a visible swoop.
            transform.position = Vector3.Lerp(transform.position, target.transform.position + destination, lerpSpeed * Time.deltaTime);

            if (attackTimer < 0)
            {
                //randomly choose new destination around the enemy
                erraticMovement();

                // A target whose HP has reached zero is released at the next change of movement,
                // not at once.
                if (ExecuteEvents.CanHandleEvent<IHealth>(target))
                {
                    if (target.GetComponent<IHealth>().CurrentHP <= 0)
                    {
                        target = null;
                    }
                }
            }
            else
            {
                attackTimer -= Time.deltaTime;
            }

            // The damage tick runs apart from the movement: e.g. damageDelay 0.5 and
            // secondsPerTick 1 give hits at about 0.5s, 1.5s, 2.5s and so on.
            if (damageTimer <= 0)
            {
                if (target != null)
                    ExecuteEvents.Execute<IOnAppyDamage>(target.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
                damageTimer = secondsPerTick;
            }
            else
            {
                damageTimer -= Time.deltaTime;
            }
        }
        else
        {
            // With no live target the drone faces the ball and floats above it.
            target = null;

            if (ballTransform != null)
            {
                transform.rotation = Quaternion.LookRotation(ballTransform.position - transform.position);
                // Height is 1 + 0.25*droneNumber and the sideways sway is
                // 3*sin(time*(1+droneNumber)); e.g. drone 2 sits 1.5 above the ball and sways
                // three times as fast as drone 0, so several drones do not overlap.
                transform.position = Vector3.Lerp(transform.position, ballTransform.position + Vector3.up*(1f+0.25f*droneNumber) + transform.right*Mathf.Sin(Time.time*(1+droneNumber))*3, 2f * Time.deltaTime);
            }
            else
            {
                transform.position = Vector3.zero;
            }
        }
    }

    void erraticMovement()
    {
        // randomly choose new destination around the enemy
        Vector3 destSphere = UnityEngine.Random.onUnitSphere;
        // Alternates on each call: attacking hops use the full variance radius and the others half
        // of it, so the drone darts in close and back out.
        if (attacking)
        {
            if (canFever)
            {
                // In fever mode the attacking offset is flattened to the horizontal plane and
                // widened 2.5 times, which makes wider sweeps through nearby enemies.
                destSphere = new Vector3(UnityEngine.Random.Range(-1f,1f),0f, UnityEngine.Random.Range(-1f, 1f));
                destSphere.Normalize();

                destination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance*2.5f);
            }
            else
                destination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance);
        }
        else
            destination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance/2);
        attacking = !attacking;

        // The next hop comes after attackPauseTime scaled by 0.9 to 1.1, e.g. a 1s pause gives 0.9
        // to 1.1s.
        attackTimer = attackPauseTime * UnityEngine.Random.Range(0.9f, 1.1f);
    }

    void circularMovement()
    {
        //randomly choose new destination around the enemy
        Vector3 destSphere = UnityEngine.Random.onUnitSphere;

        if(upper)
        {
            destSphere = new Vector3(destSphere.x, Mathf.Abs(destSphere.y), destSphere.z);
        }
        else
        {
            destSphere = new Vector3(destSphere.x, -Mathf.Abs(destSphere.y), destSphere.z);
        }

        upper = !upper;


        if (attacking)
        {
            if (canFever)
            {
                destSphere = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));
                destSphere.Normalize();

                cDestination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance * 2.5f);
            }
            else
                cDestination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance);
        }
        else
            cDestination = (Vector3.up * verticalOffset) + (destSphere * attackPositionVariance / 2);
        // thus we switch between tiny and far radii
        attacking = !attacking;

        // attack at the time long variate around the attackPauseTime;
        attackTimer = attackPauseTime * UnityEngine.Random.Range(0.9f, 1.1f);

        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation((target.transform.position+cDestination) - transform.position), Time.deltaTime);
        destination = transform.forward;

    }

    float lastTriggerTime;
    protected void OnTriggerEnter(Collider other)
    {
        // A one-second throttle shared across all colliders; the time stamp is updated even when
        // the collider is not attackable.
        if (Time.time - lastTriggerTime > 1f)
        {
            lastTriggerTime = Time.time;
            if (CustomMethods.HasLayer((1 << other.gameObject.layer), attackableLayer.value))
            {
                // Touching its own target only plays the hit feedback and a 0.3s stagger; the
                // target's damage comes from the tick in FixedUpdate.
                if (target != null && other.gameObject == target.gameObject)
                {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, transform.position);
                    AudioManager.PlayAudio(m_Audio, sfx_hit);
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.3f, HitDegree.mid, HitAnimWay.normal, false));
                }
                else if(canFever && target!=null && other.gameObject != target.gameObject)
                {
                    // In fever mode any other attackable enemy hit while harassing also takes
                    // damageData and the stagger.
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(hitEffect, transform.position);
                    AudioManager.PlayAudio(m_Audio, sfx_hit);
                    ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(0.3f, HitDegree.mid, HitAnimWay.normal, false));
                    ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData));
                }
            }
        }
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);
        int paramInt = 1;
        // Tier parameter 0 sets the damage; if it does not parse as an integer, the previous
        // damage value stays.
        if (int.TryParse(powerup.getParamAttributeBetween(0, false), out paramInt))
        {
            Debug.LogFormat("Set damage to :{0}", paramInt);
            damageData.damage = paramInt;
        }

       Debug.LogFormat("Harass Damage is :{0}", damageData.damage);

        // float.TryParse sets the out value to 0 when parsing fails, so parameters 1 and 2 must
        // hold valid numbers.
        float.TryParse(powerup.getParamAttributeBetween(1, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out secondsPerTick);

        float.TryParse(powerup.getParamAttributeBetween(2, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out maxAttackTime);

        // Parameter 4 must be exactly the string True to turn on the defence reduction.
        defenseReduction = (powerup.GetCurrentTierAttribute.param4 == "True");
        if (defModifier.hashCode == 0)
            defModifier = new AttributeModifier(-1, AttributeModifierAlgorithmType.Addition);

    }
}
