/*
 * Describes a power-up card as a genre plus a slot count. Its static helpers find, add and upgrade
 * cards in the current player's saved card list. Upgrading adds one slot only while the count is
 * below the global setting's maximum. The static upgrade changes only the first card whose genre
 * matches, and adding never checks whether that genre is already present.
 */
using System;
using UnityEngine;

[Serializable]
public class PowerUpCard
{
    public PowerUp.Genre genre;
    public int slots;

    public PowerUpCard()
    {
        genre = PowerUp.Genre.satellite;
        slots = 1;
    }

    public PowerUpCard(PowerUp.Genre gen, int slotNum)
    {
        genre = gen;
        slots = slotNum;
    }

    public bool canUpgrade
    {
        get
        {
            // With a maximum of 3, a card at 2 slots can still upgrade and one at 3 cannot, so
            // upgrade() leaves it at 3.
            if (slots < GlobalGameController.Instance.CurrentGlobalSetting.POWERUP_CARD_MAX_SLOTS)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Add 1 slot to this card
    /// </summary>
    public void upgrade()
    {
        if (canUpgrade)
        {
            slots++;
        }
    }

    public static void upgradeCard(PowerUp.Genre genre)
    {
        // run thru player's powerup card data's index where card genre matches then call upgrade
        int i = GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupCardData.FindIndex(card => card.genre == genre);
        // FindIndex returns -1 when no saved card has this genre, and then nothing changes.
        if (i >= 0)
            GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupCardData[i].upgrade();
    }

    /// <summary>
    /// Return card of certain genre, return null if not found
    /// </summary>
    public static PowerUpCard getCard(PowerUp.Genre genre)
    {
        return GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Find(card => card.genre == genre);
    }

    public static void addCard(PowerUpCard card)
    {
        GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Add(card);
    }

    public static void addCard(PowerUp.Genre genre, int slots)
    {
        GlobalGameController.Instance.CurrentPlayer.currentSave.upData.powerupCardData.Add(new PowerUpCard(genre, slots));
    }
}
