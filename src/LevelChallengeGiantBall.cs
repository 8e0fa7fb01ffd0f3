/*
 * Periodically rolls heavy pinballs into the stage, growing from one ball per wave to three.
 * StartTracking launches MainCoroutine on the BattleController. Each pass may first wait for the
 * survival-mode phase, then spawns the current number of balls from PinballPool, grows the count
 * and waits the interval. The loop reads the inherited state to decide when to stop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeGiantBall : LevelChallengeMod
{
    #region Private fields

    /// <summary>
    /// Counts waves since the ball count last increased.
    /// </summary>
    int increaseAmountCounter;

    /// <summary>
    /// Seconds between waves, used for the cached WaitForSeconds.
    /// </summary>
    int interval = 60;
    int amount = 1;
    int maxAmount = 3;

    #endregion Private fields

    #region Constructor

    public LevelChallengeGiantBall() : base()
    {
        type = Type.giantBall;
    }

    #endregion Constructor

    #region Public methods

    public override void StartTracking()
    {
        base.StartTracking();

        // No handle is stored. The loop ends itself once state is no longer running, checked once
        // per wave and again after the survival mode wait.
        SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine());
    }

    #endregion Public methods

    #region Private methods

    IEnumerator MainCoroutine()
    {
        // Created once and reused on every pass, since interval does not change.
        WaitForSeconds waitForNextTick = new WaitForSeconds(interval);
        BattleController batleController = SingleInstance<BattleController>.Instance;

        while (state == State.running)
        {
            if (batleController.CurrentDynamicLevelGenerationData.levelMode == LevelMode.survival)
            {
                SurvivalModeStageController stageController = (SurvivalModeStageController)batleController.CurrentStage;
                // In survival mode this holds until the stage phase passes its period while the
                // battle is in stage and not in a bonus level. The wait can be long, hence the
                // state check right after it.
                yield return new WaitUntil(() => { return stageController.CurrentPhase > stageController.period && batleController.CurrentBattleState == BattleController.State.inStage && !batleController.InBonusLevel; });
                if (state != State.running)
                {
                    yield break;
                }
            }
            // spawn balls
            SpawnPinballParam param = new SpawnPinballParam()
            {
                name = "heavyZ",
                owner = null,
                onGround = false
            };
            for (int i = 0; i < amount; i++)
            {
                // The base point is 20 units behind the stage origin, and each ball gets its own
                // random horizontal offset from it.
                Vector3 position = SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20;
                position = position.RandomHorizontalPointInsideUnit(2, 20);
                param.position = position;
                Singleton<PinballPool>.Instance.Spawn(param);
            }
            // increase amount of ball
            increaseAmountCounter++;
            // Trace: waves 1 and 2 spawn one ball, waves 3 and 4 spawn two, and wave 5 onward
            // spawns three. The counter keeps rising once amount reaches maxAmount but no longer
            // changes anything.
            if (amount < maxAmount && increaseAmountCounter >= 2)
            {
                increaseAmountCounter = 0;
                amount++;
            }
            yield return waitForNextTick;
        }
    }

    #endregion Private methods

}
