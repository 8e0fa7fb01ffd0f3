/*
 * Revival pickup that flies to the hero HP bar. On arrival it revives the first dead hero in the
 * sequence at reviveHealthRatio. If no hero is dead, it heals every hero by its amount instead. It
 * then returns to the pool.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CollectiveReviveHeart : CollectiveItem
{
    public float reviveHealthRatio = 0.3f;
    Vector3 pos;

    /// <summary>
    /// Only drops with an explicit amount do anything; the overload that generates an amount is
    /// suppressed.
    /// </summary>
    public override void OnDrop()
    {
        //do nothing
    }
    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);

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

        // The target is stored in pos. easeOutQuad and a final scale of 0.2 give a decelerating
        // shrink into the HP bar.
        pos = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.hpBarTransform.position, UIMappingMode.HeroIcon);
        moveAnim.MoveTo(pos, flyDuration, EaseType.easeOutQuad, null, OnDestinationReached);
        scaleAnim.ScaleTo(Vector3.one * 0.2f, flyDuration, EaseType.easeOutQuad);
    }

    public override void OnDestinationReached(GameObject go)
    {
        base.OnDestinationReached(go);

        bool revive = false;
        foreach (Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
        {

            if (hero.MyGameObject.GetComponent<IHealth>().IsDead)
            {
                ExecuteEvents.Execute<IRevive>(hero.MyGameObject, null, (x, y) => x.Revive(reviveHealthRatio));
                revive = true;
                // The break limits each heart to one revive, even when several heroes are dead.
                break;
            }
        }

        if(!revive)
        {
            // Reached only when no hero is dead, so every hero receives the full amount.
            foreach(Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
            {
                ExecuteEvents.Execute<IHealth>(hero.MyGameObject, null, (x, y) => x.OnHealed(amount));
            }
        }
        
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }
}
