/*
 * Energy item that also moves the current skill's last-use time back by cdReductionAmount on
 * arrival. Its OnDrop overloads and OnPickup skip the base class, so amount is never regenerated,
 * picking is not blocked and onCollected is not raised.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollectiveManadrainEnergy : CollectiveItem
{
    public float finalScale = 0.5f;
    public float cdReductionAmount;

    public override void OnDrop(){
        //Do nothing
    }

    public override void OnDrop(int _amount)
    {
        if(disappearInstantly) 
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
        if (disappearInstantly)
        {
            OnDestinationReached(gameObject);
            return;
        }

        OnAnimationCompleted();
    }

    public override void OnDestinationReached(GameObject go)
    {
        base.OnDestinationReached(go);

        GlobalGameController.Instance.CurrentPlayer.AddEnergy(amount);
        // Moving the timestamp earlier by 2 makes 2 more seconds appear to have passed since the
        // skill was used.
        GlobalGameController.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill.LastUseSkillTime -= cdReductionAmount;
        
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
