/*
 * Generic reward pickup holding a Reward whose amount follows the item's amount. Dropping plays
 * OnDrop and picking up plays OnPick; the flight to the reward panel starts from
 * OnAnimationCompleted. Arrival credits the reward, scaling survival gold, and returns the object
 * to the pool. The serialized amount is restored on disable, so pooled copies start from it.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectiveReward : CollectiveItem
{
    public Reward reward;
    int initRewardAmount;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Captured on each enable. OnDrop and OnPickup overwrite amount, so OnDisable writes this
        // value back.
        initRewardAmount = amount;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        amount = initRewardAmount;
    }

    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);
        reward.amount = _amount;

        if (disappearInstantly)
        {
            OnDestinationReached(gameObject);
            return;
        }

        if (anim != null)
        {
            anim.Play("OnDrop");
        }
    }

    public override void OnPickup()
    {
        base.OnPickup();
        // base.OnPickup has just rolled amount, so the reward takes the new value.
        reward.amount = amount;
        if (disappearInstantly)
        {
            OnDestinationReached(gameObject);
            return;
        }

        if (anim != null)
        {
            anim.Play("OnPick");
        }
    }

    public override void OnAnimationCompleted()
    {
        base.OnAnimationCompleted();
        if (disappearAfterAnimation)
        {
            OnDestinationReached(gameObject);
            return;
        }

        var v = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.rewardPanelTransform.position, UIMappingMode.None);
        moveAnim.MoveTo(v, flyDuration, EaseType.easeOutQuad, null, OnDestinationReached);
        scaleAnim.ScaleTo(Vector3.one * 0.2f, flyDuration, EaseType.easeOutQuad);
    }

    public override void OnDestinationReached(GameObject go)
    {
        base.OnDestinationReached(go);
        Reward reward1 = reward;
        if(SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival)
        {
           if(reward.myRewardType == ItemType.gold)
           {
                // Uses the pickable multiplier, for example 10 × 1.2 × difficulty 2 = 24.
                reward1.amount = Mathf.RoundToInt(reward1.amount *
                    GlobalGameController.Instance.CurrentGlobalSetting.survivalModePickableCoinAmountMultiplier
                    * (SingleInstance<BattleController>.Instance.CurrentStage as SurvivalModeStageController).SqrtLevelDifficultyToBasicDifficulty);
            }
        }
        GlobalGameController.Instance.CurrentPlayer.PickRewardInBattle(reward1);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
