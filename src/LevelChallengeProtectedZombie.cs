/*
 * Attaches a shield mask to every second eligible zombie as it activates. StartTracking loads the
 * mask prefab and subscribes to zombie activation. The handler filters and counts zombies, spawns
 * the prefab from the battle's object pool, attaches it to the zombie and gives its IShield two
 * stacks. StopTracking clears the prefab and unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeProtectedZombie : LevelChallengeMod
{
    #region Private fields
    const int threshold = 2;
    /// <summary>
    /// Not reset in StartTracking, so the count carries over if tracking restarts.
    /// </summary>
    int index;
    /// <summary>
    /// Stacks passed to IShield.AddStack on each new mask.
    /// </summary>
    const int protectionStack = 2;
    const string prefab_path = "Prefabs/Particles/Particle_IceMageProtectMask";
    GameObject prefab;

    #endregion Private fields

    #region Constructor

    public LevelChallengeProtectedZombie() : base()
    {
        type = Type.protectedZombie;
    }

    #endregion Constructor

    #region Public methods
    public override void StartTracking()
    {
        base.StartTracking();
        prefab = Resources.Load<GameObject>(prefab_path);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        prefab = null;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #endregion Public methods

    #region Private methods

    void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        // Suicide bombers, bosses and anything off the enemy layer return before the counter
        // moves.
        if (zombie.ZombieInstance.Name.Contains("SuicideBomb") || zombie.isBoss ||
            !(zombie.gameObject.HasLayer(GlobalSettings.enemyLayer)))
        {
            return;
        }

        index++;
        if (index >= threshold)
        {
            index = 0;
            try
            {
                GameObject go = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(prefab,
                    zombie.transform.position, Quaternion.identity, SingleInstance<BattleController>.Instance.CurrentStage.transform);
                // Reparenting with worldPositionStays false and then resetting scale and local
                // position puts the mask at the zombie's origin at unit scale, whatever the stage
                // transform was.
                go.transform.SetParent(zombie.transform, false);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                IShield m = go.GetComponent<IShield>();
                m.AddStack(protectionStack);
            }
            catch
            {
                // A missing prefab or IShield ends up here. The counter was already reset, so that
                // zombie still uses up the cycle.
                Debug.LogFormat("Failed to add mask to target zombie");
            }
        }
    }
    #endregion Private methods

}
