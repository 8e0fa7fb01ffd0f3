/*
 * Energy pickup. Dropping adds its amount to the player's potential energy and plays the drop
 * animation. Picking up rolls a new amount, then flies the item to the HUD energy bar while
 * shrinking it. Arrival credits the energy and returns the object to the battle pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectiveEnergy : CollectiveItem
{
    public float finalScale = 0.5f;
    
    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);
        // The instant path credits energy without first adding potential energy.
        if(disappearInstantly) 
        {
            OnDestinationReached(gameObject);
            return;
        }

        GlobalGameController.Instance.CurrentPlayer.PotentialEnergy += amount;

        if (anim != null)
        {
            anim.Play("OnDrop");
        }
    }

    public override void OnPickup()
    {
        base.OnPickup();
        if (disappearInstantly)
        {
            OnDestinationReached(gameObject);
            return;
        }

        OnAnimationCompleted();
    }


    public override void OnAnimationCompleted()
    {
        
        base.OnAnimationCompleted();
        if (disappearAfterAnimation)
        {
            OnDestinationReached(gameObject);
            return;
        }

        // The target is the energy bar's screen position mapped into world space. The move tween
        // calls OnDestinationReached on arrival, and scaling runs over the same flyDuration.
        var v = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.energyBarTransform.position, UIMappingMode.Engergy);
        moveAnim.MoveTo(v, flyDuration, EaseType.none, null, OnDestinationReached);
        scaleAnim.ScaleTo(Vector3.one * finalScale, flyDuration, EaseType.none);
    }

    public override void OnDestinationReached(GameObject go)
    {
        base.OnDestinationReached(go);

        GlobalGameController.Instance.CurrentPlayer.AddEnergy(amount);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
