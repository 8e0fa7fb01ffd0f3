/*
 * Reward burst item. Setting the amount emits particles in proportion to it. Dropping credits a
 * Reward of rewardType at once. The item signals disappearance only after delayDisappearTime
 * seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CollectiveItemSpring : CollectiveItem
{
    public ItemType rewardType;
    public float delayDisappearTime = 2;
    public bool dynamicEmissionRatio = true;
    public float emisionRatio = 1.0f;
    ParticleSystem particle;
    public override void Awake()
    {
        base.Awake();
        particle = GetComponent<ParticleSystem>();
    }
    public override int currentAmount
    {
        get
        {
            return base.currentAmount;
        }
        set
        {
            base.currentAmount = value;
           
            if (particle != null && dynamicEmissionRatio)
            {
                // Example: amount 7 with ratio 0.5 emits 4 particles. The assignment in
                // base.OnDrop is what triggers this on drop.
                GetComponent<ParticleSystem>().Emit(Mathf.CeilToInt(currentAmount * emisionRatio));
            }
        }
    }

    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);
        Reward reward = new Reward(rewardType, currentAmount);
	      
        if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
        {
            if(reward.myRewardType == ItemType.gold)
            {
                // Survival gold scaling, for example 10 × multiplier 1.5 × difficulty 2 = 30,
                // rounded to an int.
                reward.amount = Mathf.RoundToInt(reward.amount 
                * GlobalGameController.Instance.CurrentGlobalSetting.survivalModeDroppableCoinAmountMultiplier
                * (SingleInstance<BattleController>.Instance.CurrentStage as SurvivalModeStageController).SqrtLevelDifficultyToBasicDifficulty);
            }
        }
        GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(reward);
        StartCoroutine(DelayedReachDestination());
    }

    IEnumerator  DelayedReachDestination()
    {
        yield return new WaitForSeconds(delayDisappearTime);

        // Only the base callback runs here; this class does not return itself to the pool.
        OnDestinationReached(gameObject);
    }
}
