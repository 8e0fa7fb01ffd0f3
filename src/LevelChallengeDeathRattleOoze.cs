/*
 * Drops a slowing ooze ground object at the death spot of every third qualifying enemy.
 * StartTracking resets the counter, loads the prefab and subscribes to the death event only if
 * loading succeeded. The handler passes the dying object to DeathRattle, which filters it, counts
 * it and spawns from the battle's object pool. StopTracking clears the prefab and unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class LevelChallengeDeathRattleOoze : LevelChallengeMod
{
    #region Private fields
    /// <summary>
    /// Number of qualifying deaths per ooze; the third spawns one and resets the count.
    /// </summary>
    const int threshold = 3;
    int index;
    /// <summary>
    /// Passed to SetTime on the spawned surface object.
    /// </summary>
    const int ooze_duration = 20;
    const string prefab_path = "Prefabs/Items/item_ooze_slow";
    GameObject prefab;
    #endregion Private fields

    #region Constructor

    public LevelChallengeDeathRattleOoze() : base()
    {
        type = Type.deathrattleooze;
    }

    #endregion Constructor

    #region Public methods
    public override void StartTracking()
    {
        base.StartTracking();
        index = 0;
        prefab = Resources.Load<GameObject>(prefab_path);
        if (prefab == null)
        {
            // Without the prefab no handler is attached, so the challenge has no effect.
            return;
        }
        DamagableLogic.OnDamagableObjectDie += DamagableLogic_OnDamagableObjectDie;

    }

    public override void StopTracking()
    {
        base.StopTracking();
        prefab = null;
        DamagableLogic.OnDamagableObjectDie -= DamagableLogic_OnDamagableObjectDie;
    }
    #endregion Public methods

    #region Private methods

    private void DeathRattle(GameObject target)
    {
        // Only objects on the enemy layer that are not tagged tag_enemy advance the counter.
        if (target == null || !target.HasLayer(GlobalSettings.enemyLayer) || target.CompareTag(GlobalSettings.tag_enemy))
        {
            return;
        }

        index++;
        if (index >= threshold)
        {
            index = 0;
            Vector3 pos = target.transform.position;
            // y is forced to 0, so the ooze is placed at ground level below the dying object
            // rather than at its height.
            pos.y = 0;
            try
            {
                GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab, pos);
                GroundSurfaceObject m = go.GetComponent<GroundSurfaceObject>();
                m.SetTime(ooze_duration);
            }
            catch
            {
                // A failed spawn or a missing GroundSurfaceObject is logged. The counter was
                // already reset, so that death still uses up the cycle.
                Debug.LogErrorFormat("Failed to spawn a ooze instance.");
            }
        }
    }

    private void DamagableLogic_OnDamagableObjectDie(DamagableLogic sender)
    {
        DeathRattle(sender.gameObject);
    }
    #endregion Private methods
}
