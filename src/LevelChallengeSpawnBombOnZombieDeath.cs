/*
 * Gives zombies a chance to release a suicide bomb when they disappear. StartTracking subscribes
 * to the disappear event. The handler rolls the chance, checks that a regular zombie left while
 * others remain, and spawns a SuicideBomb from ZombiePool with that zombie's tier and element. It
 * then activates the bomb, aims it at the ship and launches it. StopTracking unsubscribes, and
 * GetCondition shows the chance as a percentage.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeSpawnBombOnZombieDeath : LevelChallengeMod
{
    #region Private fields

    /// <summary>
    /// 0.2 means about one in five disappearances and is shown as 20.
    /// </summary>
    float chance = 0.2f;

    #endregion Private fields

    #region Constructor

    public LevelChallengeSpawnBombOnZombieDeath() : base()
    {
        type = Type.spawnBombOnZombieDeath;
    }

    #endregion Constructor

    #region Public methods

    public override string GetCondition()
    {
        try
        {
            return string.Format(m_textData.description, chance * 100);
        }
        catch
        {
            return base.GetCondition();
        }
    }

    public override void StartTracking()
    {
        base.StartTracking();
        DamagableLogic.OnDamagableObjectDisappear += DamagableLogic_OnDamagableObjectDisappear;
    }

    public override void StopTracking()
    {
        base.StopTracking();
        DamagableLogic.OnDamagableObjectDisappear -= DamagableLogic_OnDamagableObjectDisappear;
    }

    #endregion Public methods

    #region Private methods

    private void DamagableLogic_OnDamagableObjectDisappear(DamagableLogic damagable)
    {
        // The roll comes first, so most events exit before any type checks.
        bool spawnBomb = Random.Range(0f, 1f) < chance;
        if (!spawnBomb)
        {
            return;
        }
        // More than one zombie must still be alive in the stage.
        if (damagable is DamagableZombieLogic && SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count > 1)
        {
            DamagableZombieLogic zombie = (DamagableZombieLogic)damagable;
            // SuicideBomb zombies never spawn bombs, so bombs cannot chain.
            if (zombie.GetClassInstance() is Zombie && zombie.GetClassInstance().Name != "SuicideBomb")
            {
                // Defaults used when the zombie lacks IEvolvable or IElemental: tier 1 and fire.
                int spawnTier = 1;
                var element = ElementType.Fire;
                IEvolvable evolvable = zombie.GetComponent<IEvolvable>();
                IElemental elemental = zombie.GetComponent<IElemental>();
                if (elemental != null)
                {
                    element = elemental.GetElement();
                }
                if (evolvable != null)
                {
                    spawnTier = evolvable.Tier;
                }
                // Spawned one unit above the zombie, facing the ship, under the zombie's parent.
                GameObject suicideBomb = Singleton<ZombiePool>.Instance.Spawn("SuicideBomb",
                    zombie.transform.position + Vector3.up,
                    Quaternion.LookRotation(SingleInstance<BattleController>.Instance.ShipStim.transform.position - zombie.transform.position, Vector3.up),
                    zombie.transform.parent,
                    1f,
                    spawnTier,
                    element);
                if (suicideBomb != null)
                {
                    // The bomb is switched on and given the ship as its target through event
                    // interfaces before the push.
                    ExecuteEvents.Execute<IActive>(suicideBomb.gameObject, null, (x, y) => x.SetActive(true));
                    ExecuteEvents.Execute<IAttackable>(suicideBomb.gameObject, null, (x, y) => x.SetAttackTarget(SingleInstance<BattleController>.Instance.ShipStim));
                    // Acceleration mode ignores mass. The force vector is (0, 100, 100), pointing
                    // forward and up at 45 degrees.
                    suicideBomb.GetComponent<Rigidbody>().AddForce((Vector3.forward + Vector3.up) * 100, ForceMode.Acceleration);
                }
            }
        }
    }

    #endregion Private methods
}
