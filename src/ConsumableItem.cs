/*
 * A consumable item with a price and the currency type it costs. It counts as affordable when the
 * price does not exceed the current player's bank balance in that currency.
 */
using System;
using UnityEngine;
using ZombieRollerz;

[Serializable]
public class ConsumableItem : Item, IConsumable
{
	public ItemType currency;
	public int price;

	public ConsumableItem() {}

    public ItemType Currency{
        get{
            return currency;
        }
        set{
            currency = value;
        }
    }

    public virtual int Price
    {
        get{
            return price; 
        }
        set{
            price = value;
        }
    }

    /// <summary>
    /// Example: price 50 with balance 50 is affordable, but balance 49 is not. Price is virtual, so
    /// an overridden price is the one compared.
    /// </summary>
    public virtual bool IsAffordable { 
        get{
            return Price <= Singleton<GlobalGameController>.Instance.CurrentPlayer.getFromBank(currency);
        }
    }
}
