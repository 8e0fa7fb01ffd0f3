/*
 * Sends damage to this object's own IOnAppyDamage handlers, not to what it touched, whenever a
 * collision involves something on damagableLayer. damageToSelf is read only once, in Awake.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnTouchLayerLogic : MonoBehaviour {

    [Header ("Damage")]
    public LayerMask damagableLayer;
    public bool dealDamage;

    CalculatedDamageData calculatedDamageData;

    public int damageToSelf = 9999999;

    private void Awake () {
        calculatedDamageData = new CalculatedDamageData (damageToSelf, Relation.none, false);
    }

    public void OnCollisionEnter (Collision col) {

        if (col.gameObject.HasLayer (damagableLayer.value)) {
            ExecuteEvents.Execute<IOnAppyDamage> (gameObject, null, (x, y) => x.OnApplyDamage (calculatedDamageData));
        }
    }
}
