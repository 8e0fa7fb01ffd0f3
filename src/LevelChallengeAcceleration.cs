/*
 * Gives every second eligible zombie that becomes active an acceleration battle effect while the
 * challenge is tracking. StartTracking primes a counter and subscribes to zombie activation. Each
 * activation runs AddEffectToZombie, which filters the zombie, advances the counter and pulls the
 * effect from BattleEffectPool when the counter reaches threshold. StopTracking unsubscribes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeAcceleration : LevelChallengeMod
{
    #region Private fields
    /// <summary>
    /// Counter value at which the effect is applied; the counter then restarts at zero.
    /// </summary>
    const int threshold = 2;
    int index;
    BattleEffect.BasicParam effect_param;
    #endregion Private fields

    #region Constructor

    public LevelChallengeAcceleration() : base()
    {
        type = Type.acceleration;
        effect_param.initDegree = 2.0f;
        effect_param.duration = 600.0f;
    }

    #endregion Constructor

    #region Public methods

    public override void StartTracking()
    {
        base.StartTracking();
        // Starting at threshold makes the first eligible zombie qualify (2 becomes 3, which meets
        // 2). After the reset the counter needs two more, so eligible zombies 1, 3, 5 and so on
        // get the effect.
        index = threshold;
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
        // Suicide bombers and zombies without IEffectable return here, before the counter moves.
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
            BattleEffect accelerate = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.accelerate, effect_param, zombieLogic.ZombieInstance);
            effectable.Add(accelerate, false);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombieLogic)
    {
        AddEffectToZombie(zombieLogic);
    }

    #endregion Private methods

}
