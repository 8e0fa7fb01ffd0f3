/*
 * Health pickup that heals on drop. It picks the living, wounded hero with the lowest current HP,
 * falls back to the current hero, and sends that hero OnHealed with the amount.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CollectiveHP : CollectiveItem
{
    public override void OnDrop(int _amount)
    {
        base.OnDrop(_amount);

         
			//iterate through all current players
		Hero currentHealHero = null;
		if(GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.Count > 0)
		{
			foreach(Hero hero in GlobalGameController.Instance.CurrentPlayer.heroSequence.heros)
			{
				// Example: heroes at 0, 50/100, 30/80 and 100/100 HP. The dead and full heroes are
				// skipped, and the hero at 30 is chosen.
				if(getHealth(hero) <= 0 || getHealth(hero) == getMaxHealth(hero))
					continue;

				if(currentHealHero == null)
				{
					currentHealHero = hero;
				}else{
					if(getHealth(hero) < getHealth(currentHealHero))
					{
						currentHealHero = hero;
					}
				}
			}

			if(currentHealHero == null)
				currentHealHero = GlobalGameController.Instance.CurrentPlayer.heroSequence.CurrentHero;
		}
		ExecuteEvents.Execute<IHealth>(currentHealHero.MyGameObject, null, (x,y)=>x.OnHealed(amount));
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
