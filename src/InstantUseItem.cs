/*
 * A consumable item whose Use does nothing here; subclasses can override it.
 */
using System;
using ZombieRollerz;

[Serializable]
public class InstantUseItem : ConsumableItem
{
    public InstantUseItem(){}

    public virtual void Use()
    {
    }
}
