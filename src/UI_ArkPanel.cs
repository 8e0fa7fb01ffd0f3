using System;
using UnityEngine;

/// <summary>
/// The map's bottom bar: the notice dots of its shop, events, heroes, laboratory and bundle
/// buttons, each counting what waits there. Recounting the events also tells the event buttons
/// (onRecountEvent) to update their own dots.
/// </summary>
public class UI_ArkPanel : MonoBehaviour
{
    public static event Action onRecountEvent;

    public UI_NoticeDot shopDot;
    public UI_NoticeDot eventDot;
    public UI_NoticeDot heroDot;
    public UI_NoticeDot laboratoryDot;
    public UI_NoticeDot bundleDot;

    static Player CurrentPlayer
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer; }
    }

    /// <summary>
    /// Gacha tickets the player holds.
    /// </summary>
    public void recountShopDots()
    {
        int count = 0;
        foreach (ItemMetaData item in CurrentPlayer.items)
        {
            if (item.id.StartsWith("gacha_"))
            {
                count += item.amount;
            }
        }
        shopDot.setDot(true, count);
    }

    /// <summary>
    /// Event rewards ready to claim.
    /// </summary>
    public void recountEventNoticeDots()
    {
        eventDot.setDot(true, Singleton<ActivityPool>.Instance.numberClaimableEvents());
        if (onRecountEvent != null)
        {
            onRecountEvent();
        }
    }

    /// <summary>
    /// New costumes of the player's heroes.
    /// </summary>
    public void recountHeroDots()
    {
        int count = 0;
        foreach (Hero hero in CurrentPlayer.heroInventory.Heros)
        {
            count += hero.CostumeNoticeDots;
        }
        heroDot.setDot(true, count);
    }

    /// <summary>
    /// Research and zombie cards that are new or can be upgraded.
    /// </summary>
    public void recountLaboratoryDots()
    {
        int count = 0;
        foreach (researchMetaData research in CurrentPlayer.currentSave.upData.researchSaveData)
        {
            if (research.isNew || research.canUpgrade)
            {
                count++;
            }
        }
        foreach (ZombieCardMetaData card in CurrentPlayer.currentSave.zombieData.knownZombies)
        {
            if (card.isNew || card.canUpgrade)
            {
                count++;
            }
        }
        laboratoryDot.setDot(true, count);
    }

    public void recountBundleNoticeDots()
    {
        bundleDot.setDot(CurrentPlayer.metaInfo.showHeroStoneDot, 1);
    }
}
