/*
 * Applies a melee hit to anything that enters its trigger on the damageable layers and is not
 * tagged neutral. It computes damage with the current hero as attacker and sends both the damage
 * and a mid-strength hit recovery through Unity event handlers. Then, depending on onCollision, it
 * spawns a hit effect, destroys itself or embeds in the target, and it can finally push the target
 * horizontally.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EquippableSwordLogic : MonoBehaviour
{
    [Header("Damage")]
    public LayerMask damagableLayer;
    public DamageCalculator.Param damageParam;
    CalculatedDamageData damageData;

    [Header("On Collision")]
    public collisionType onCollision;
    public GameObject fx_hit;
    public GameObject fx_selfDestruction;
    public Vector3 fx_hit_offset;
    public bool fx_hit_stickInOther;

    [Header("Push")]
    public bool ifPush;
    public float pushForce;

    private void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, damagableLayer.value))
        {
            if (!other.gameObject.CompareTag(GlobalSettings.tag_neutral))
            {
                // _enemy stays null when the target has no character reference component; the
                // calculation still runs and receives null as the defender.
                Character _enemy = null;
                IAttributeContainerReference<Character> enemyReference = other.gameObject.GetComponent<IAttributeContainerReference<Character>>();
                if (enemyReference != null)
                {
                    _enemy = enemyReference.GetClassInstance();
                }

                damageData = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, _enemy, 1, gameObject, damageParam);
                ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null,
                    (x, y) => x.OnApplyDamage(damageData));

                ExecuteEvents.Execute<IFaintable>(other.gameObject, null,
                    (x, y) => x.EnterHitRecovery(1, HitDegree.mid, HitAnimWay.normal));

                // Hit effects spawn only in passThrough mode. With fx_hit_stickInOther they are
                // parented to the target and take this object's rotation; otherwise they stay
                // unparented with the prefab's own rotation.
                if (onCollision == collisionType.passThrough && fx_hit != null)
                {
                    if (fx_hit_stickInOther)
                    {
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position + fx_hit_offset, transform.rotation, other.transform);
                    }
                    else
                    {
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, other.transform.position + fx_hit_offset, fx_hit.transform.rotation, null);
                    }
                }

                if (onCollision == collisionType.destroySelf)
                {
                    if (fx_selfDestruction != null)
                    {
                        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_selfDestruction, transform.position, transform.rotation);
                    }

                    // Unity destroys the object at the end of the frame, so the push step below
                    // still runs for this hit.
                    Destroy(gameObject);
                }

                if (onCollision == collisionType.stickInOther)
                {
                    // Moves the sword one world unit toward the target's pivot before parenting it
                    // there. Removing the Rigidbody and disabling the BoxCollider stop further
                    // movement and trigger hits.
                    Vector3 direction = other.transform.position - transform.position;
                    direction.Normalize();
                    transform.position += direction;
                    transform.SetParent(other.transform);
                    GetComponent<Rigidbody>().velocity = Vector3.zero;
                    Destroy(GetComponent<Rigidbody>());
                    GetComponent<BoxCollider>().enabled = false;
                }

                if (ifPush && other.attachedRigidbody != null)
                {
                    Vector3 direction, forceSpot;
                    forceSpot = other.transform.position - transform.position;
                    // The vertical part is zeroed so the push is horizontal. For a sword at
                    // (0,0,0) and a target at (3,2,4) the direction is (0.6,0,0.8), scaled by
                    // pushForce.
                    forceSpot = new Vector3(forceSpot.x, 0, (other.transform.position - transform.position).z);
                    direction = forceSpot.normalized;
                    other.attachedRigidbody.AddForce(direction * pushForce);
                }
            }
        }
    }

    public enum collisionType
    {
        passThrough = 0,
        destroySelf,
        stickInOther,
    }
}
