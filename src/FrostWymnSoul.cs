/*
 * Moves a soul to a target, parks it there and can later launch it away. SetTarget waits waitTime,
 * then each frame eases the soul toward the target on the horizontal plane until it is close
 * enough. It then parents the soul under the target's first child and raises the static
 * onReachTarget event. Emit detaches the soul, moves it for one second and returns it to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrostWymnSoul : MonoBehaviour
{
    public delegate void OnReachTarget(FrostWymnSoul soul);
    public static event OnReachTarget onReachTarget;

    public float waitTime = 1;
    public float smooth = 3;
    public float stopDistance = 0.8f;

    public void SetTarget(GameObject target)
    {
        StartCoroutine(FollowTarget(target));
    }

    IEnumerator FollowTarget(GameObject target)
    {
        yield return new WaitForSeconds(waitTime);
        yield return new WaitUntil(() =>
        {
            if (target == null || !target.activeSelf)
            {
                // If the target is destroyed or inactive, the soul returns straight to the pool.
                SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
                return true;
            }
            var sqrDis = CustomMethods.GetSquaredHorizontalDistance(transform.position, target.transform.position);
            // A squared distance is compared to stopDistance as is, so 0.8 stops the soul within
            // about 0.89 units.
            if (sqrDis < stopDistance)
            {
                transform.SetParent(target.transform.GetChild(0));
                transform.localPosition = Random.onUnitSphere * stopDistance;
                if (onReachTarget != null)
                    onReachTarget(this);
                return true;
            }
            var pos = target.transform.position;
            pos.y = transform.position.y;
            transform.position = Vector3.Lerp(transform.position, pos, smooth * Time.deltaTime);
            return false;
        });
    }

    public IEnumerator Emit(Vector3 dir, float speed)
    {
        transform.SetParent(null);

        float timer = 1;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                transform.Translate(dir * speed * Time.deltaTime, Space.World);
                return false;
            }
            return true;
        });

        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
