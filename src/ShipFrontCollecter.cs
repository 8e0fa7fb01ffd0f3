/*
 * Makes the ship's front collider destroy or collect things between stages. A stage-advance event
 * starts a coroutine that enables the collider after activateDelay seconds. Entering the next
 * stage, or coming within 2 units on z of the current stage, disables it again. While it is
 * enabled, every collision or trigger contact goes through HitObject, which handles objects on the
 * chosen layers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ShipFrontCollecter : MonoBehaviour {
    public float activateDelay = 1f;
    public LayerMask layer;
    public GameObject explosionFxPrefab;

    CalculatedDamageData damageToObstacle;
    Collider m_Collider;
    bool isActivated;

    private void OnEnable() {
        BattleController.OnGoToNextStage += GameController_OnGoToNextLevel;
        BattleController.OnEnterNextStage += GameController_OnEnterNextLevel;
    }

    private void OnDisable() {
        BattleController.OnGoToNextStage -= GameController_OnGoToNextLevel;
        BattleController.OnEnterNextStage -= GameController_OnEnterNextLevel;
    }

    void Start() {
        // One damage value of 9999999 is built once and reused for every hit; the collider starts
        // disabled until the first stage advance.
        damageToObstacle = new CalculatedDamageData(9999999, Relation.none, false, gameObject);
        m_Collider = GetComponent<Collider>();
        Deactivate();
    }

    // Update is called once per frame
    void Update() {
        if (isActivated) {
            var onStagePos = SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
            // Only z is compared, so once the front is within 2 units of the current stage's
            // position it stops sweeping, whatever the x and y offset.
            if (Mathf.Abs(onStagePos.z - this.transform.position.z) < 2) {
                Deactivate();
            }
        }
    }

    void HitObject(GameObject obj) {
        // Objects outside the layer mask are ignored. A pickable one is collected, and a
        // damageable one also gets the huge damage plus a pooled explosion effect at its own
        // position.
        if (CustomMethods.HasLayer(obj, layer.value)) {
            if (ExecuteEvents.CanHandleEvent<IPickable>(obj)) {
                ExecuteEvents.Execute<IPickable>(obj, null, (x, y) => x.OnPickup());
            }
            if (ExecuteEvents.CanHandleEvent<IOnAppyDamage>(obj)) {
                ExecuteEvents.Execute<IOnAppyDamage>(obj, null, (x, y) => x.OnApplyDamage(damageToObstacle, true));

                if (explosionFxPrefab != null) {
                    SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionFxPrefab, obj.transform.position, explosionFxPrefab.transform.rotation, null);
                }
            }
        }
    }

    private void OnCollisionEnter(Collision other) {
        HitObject(other.gameObject);
    }

    private void OnTriggerEnter(Collider other) {
        HitObject(other.gameObject);
    }

    IEnumerator DelayedActivate() {
        yield return new WaitForSeconds(activateDelay);
        Activate();        
    }

    public void Activate() {
        m_Collider.enabled = true;
        isActivated = true;
    }

    public void Deactivate() {
        m_Collider.enabled = false;
        isActivated = false;
    }

    void GameController_OnEnterNextLevel(int curLevel) {
        Deactivate();
    }

    void GameController_OnGoToNextLevel(int curLevel) {
        // If the stage entry fires inside the delay window, Deactivate runs first and this
        // coroutine still turns the collider back on afterwards.
        StartCoroutine(DelayedActivate());
    }
}
