/*
 * Bomb that explodes when an active instance touches a collider on triggerExplosionLayer, then
 * goes back to the battle object pool or is destroyed, depending on useObjectPool.
 */
using UnityEngine;
#pragma warning disable 618 // disable obsolete warning

public class DropBomb : GenericBomb
{
    public LayerMask triggerExplosionLayer;

    void OnTriggerEnter(Collider col)
    {
        // Contacts while inactive are ignored, so a pooled or unarmed bomb cannot go off.
        if (!isActive)
            return;

        if (CustomMethods.HasLayer(col.gameObject, triggerExplosionLayer.value))
        {
            Explode(explosionData);
            if (useObjectPool) {
                BattleController.Instance.gameObjectPool.AddObjectToPool(this.gameObject);
            } else {
                Destroy(gameObject);
            }
        }
    }
}
