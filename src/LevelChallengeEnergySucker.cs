/*
 * Attaches an energy sucker battle effect to every fourth eligible zombie that activates, starting
 * from a random point in the cycle. StartTracking seeds the counter and subscribes to activation.
 * AddEffectToZombie filters each zombie, counts it and pulls the effect from BattleEffectPool.
 * StopTracking unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeEnergySucker : LevelChallengeMod
{
    #region Private fields
    const int threshold = 4;
    int index;
    BattleEffect.BasicParam effect_param;
    #endregion Private fields

    #region Constructor

    public LevelChallengeEnergySucker() : base()
    {
        type = Type.energySucker;
        effect_param.initDegree = 1.0f;
        effect_param.duration = 600.0f;
    }

    #endregion Constructor

    #region Public methods

    public override void StartTracking()
    {
        base.StartTracking();

        // Integer Random.Range excludes its upper bound, so the seed is 0 to 4. Seeds 3 or 4 put
        // the effect on the first eligible zombie, while seed 0 delays it until the fourth.
        index = Random.Range(0, threshold + 1);
        ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;

    }

    public override void StopTracking()
    {
        base.StopTracking();
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }

    #endregion Public methods

    #region Private methods

    void AddEffectToZombie(ZombieLogic zombieLogic)
    {
        // Suicide bombers and zombies without IEffectable return before the counter moves.
        if (zombieLogic == null || zombieLogic.zombieName == "SuicideBomb")
        {
            return;
        }

        IEffectable effectable = zombieLogic.GetComponent<IEffectable>();
        if (effectable == null)
        {
            return;
        }

        index++;
        if (index >= threshold)
        {
            index = 0;
            BattleEffect energySucker = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.energySucker, effect_param, zombieLogic.ZombieInstance);
            effectable.Add(energySucker, false);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        AddEffectToZombie(zombieLogic);
    }

    #endregion Private methods

}
