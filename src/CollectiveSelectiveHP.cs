/*
 * A pickup that flies to a hero's spot on the battle UI after it is dropped or collected, then
 * heals on arrival. It heals every hero, the current hero, or the living hero with the lowest HP
 * below max. OnDrop and OnPickup either finish at once when disappearInstantly is set or lead into
 * OnAnimationCompleted. That method picks the target with FindHealTarget, stores its world
 * position in pos and tweens the item there. OnDestinationReached then sends OnHealed through
 * IHealth and returns the object to the battle pool. lowestHPHero is shared by the search and the
 * heal, so the hero chosen at flight start is the one healed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectiveSelectiveHP : CollectiveItem 
{
    public enum healType{
        healAll,
        healCurrent,
        healLowest
    }
    public healType typeOfHeal;
    Vector3 pos;
    Hero lowestHPHero;

    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);

        // Skips the drop animation, so the heal happens right away.
        if (disappearInstantly)
        {
            FindHealTarget();
            OnDestinationReached(gameObject);
            return;
        }

        if(anim != null)
            anim.Play("OnDrop");
    }

    public override void OnPickup()
    {
        base.OnPickup();

        if(disappearInstantly)
        {
            FindHealTarget();
            OnDestinationReached(gameObject);
            return;
        } 

        OnAnimationCompleted();
    }

    /// <summary>
    /// healAll and healCurrent both aim at the HP bar, while healLowest aims at the chosen hero's
    /// icon.
    /// </summary>
    void FindHealTarget()
    {
        if (typeOfHeal == healType.healAll || typeOfHeal == healType.healCurrent)
        {
             pos = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.hpBarTransform.position, UIMappingMode.HeroIcon);
        }

        if(typeOfHeal == healType.healLowest && Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count > 0)
        {
            // Need to find lowest hp hero
            lowestHPHero = null;
            foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                // Dead and full-HP heroes are skipped. Example: HP 0, 100/100, 40/100 and 60/100
                // picks the 40 HP hero. On a tie the strict comparison below keeps the earlier
                // hero.
                if (getHealth(hero) <= 0 || getHealth(hero) == getMaxHealth(hero))
                    continue;
                
                if(lowestHPHero == null)
                    lowestHPHero = hero;
                else
                {
                    if (getHealth(hero) < getHealth(lowestHPHero))
                        lowestHPHero = hero;
                }
            }

            if (lowestHPHero == null)
            { 
                // If lowestHPHero still null, all alive characters are in max hp
                lowestHPHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero;
            }

            // Find position of that lowest hit hero
            int i = 0;
            // The icon list is walked to match the hero. pos keeps its old value if no icon
            // matches.
            foreach (HeroIconPair pair in SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList())
            {
                if (lowestHPHero == pair.hero)
                {
                    pos = SingleInstance<BattleUILogic>.Instance.GetUIPanelPositoinInWorld(SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList()[i].icon.transform.position, UIMappingMode.HeroIcon);
                }

                i++;
            }
        }
    }

    public override void OnAnimationCompleted()
    {
        base.OnAnimationCompleted();

        FindHealTarget();
        if(disappearAfterAnimation)
        {
            OnDestinationReached(gameObject);
            return;
        }

        moveAnim.MoveTo(pos, flyDuration, EaseType.easeOutQuad, null, OnDestinationReached);
        // Shrinks to a fifth of full size over the same flight time as the move.
        scaleAnim.ScaleTo(Vector3.one * 0.2f, flyDuration, EaseType.easeOutQuad);
    }

    public override void OnDestinationReached(GameObject go)
    {
        base.OnDestinationReached(go);

        // Heal logic here
        if(typeOfHeal == healType.healCurrent)
        {
            // Only the current hero's object receives the heal.
            ExecuteEvents.Execute<IHealth>(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject, null,
                  (x, y) => x.OnHealed(amount));
        }

        if(typeOfHeal == healType.healAll)
        {
            foreach (var hero in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
            {
                ExecuteEvents.Execute<IHealth>(hero.MyGameObject, null,
                      (x, y) => x.OnHealed(amount));
            }
        }

        if(typeOfHeal == healType.healLowest)
        {
            ExecuteEvents.Execute<IHealth>(lowestHPHero.MyGameObject, null,
                  (x, y) => x.OnHealed(amount));
        }

        // The item goes back to the battle pool instead of being destroyed.
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    protected float getHealth(Hero hero)
    {
        return hero.MyGameObject.GetComponent<IHealth>().CurrentHP;
    }

    protected float getMaxHealth(Hero hero)
    {
        return hero.MyGameObject.GetComponent<IHealth>().MaxHP;
    }
}
