/*
 * Keeps a stack count that absorbs incoming damage point for point, capped at maxLevel.
 * BeforeDamaged lowers the damage by up to the current stack and then uses the stack up by the
 * full original damage. For example, a stack of 3 against 5 damage lets 2 through and leaves 0,
 * and a stack of 10 against 4 damage lets none through and leaves 6.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Shield : MonoBehaviour, IShield, IStackable
{
    private int stackLevel;
    public int maxLevel = 99;
    bool isStackable = true;


    public void BeforeDamaged(ref CalculatedDamageData damageData, GameObject owner)
    {
        int oldDamage = damageData.damage;
        damageData.damage = damageData.damage - Mathf.Min(oldDamage, stackLevel);
        RemoveStack(oldDamage);
    }

    public void AddStack(int level = 1)
    {
        stackLevel += level;
        // Every change is clamped to 0..maxLevel, so a negative level lowers the stack but never
        // below zero.
        stackLevel = Mathf.Clamp(stackLevel, 0, maxLevel);
    }

    public void RemoveStack(int level = 1)
    {
        stackLevel -= level;
        stackLevel = Mathf.Clamp(stackLevel, 0, maxLevel);
    }

    public void ClearStack()
    {
        stackLevel = 0;
    }

    public bool IsStackable
    {
        get { return isStackable; }
        set { isStackable = value; }
    }

    public int StackLevel
    {
        get
        {
            return stackLevel;
        }

        set
        {
            // The property setter skips the clamp that AddStack and RemoveStack apply.
            stackLevel = value;
        }
    }

    public int MaxStackLevel
    {
        get
        {
            return maxLevel;
        }

        set
        {
            maxLevel = value;
        }
    }
}
