/*
 * Boss health bar that ignores tier changes, so its rank icons stay hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UIZombieBossHpBar : UIZombieHpBar
{
    public override void SetTier(int _tier)
    {
        
    }
}
