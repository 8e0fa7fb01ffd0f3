/*
 * Debug panel, wired to buttons. Start hides configured objects and disables buttons in offline
 * mode, and toggle shows or hides two separate object sets. The other methods grant or wipe
 * currencies, force the waiting panel's timeout, push statistics and team data, fetch login
 * rewards and flip tutorial unlocks. Currency changes go to PlayFab only when a player ID exists,
 * but the local bank is always updated, so the values change offline too.
 */
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.UI;

public class PlayFab_UI_Debugger : MonoBehaviour
{
    public bool offlineMode;
    bool showing = false;
    public GameObject[] objectsToHide;
    public GameObject[] objectsToDisplay;
    public Button[] buttonsToNoninteractable;
    public InputField iField;

    public void Start()
    {
        // With no GlobalGameController in the scene, the panel's own offlineMode flag decides;
        // otherwise the controller's flag does.
        if (FindObjectOfType<GlobalGameController>() == null) 
        {
            if (offlineMode) 
            {
                hideObjects();
                foreach (Button b in buttonsToNoninteractable)
                {
                    b.interactable = false;
                }
            }
        }
        else
        {
            if (Singleton<GlobalGameController>.Instance.offlineMode) 
            {
                hideObjects();
                foreach (Button b in buttonsToNoninteractable)
                {
                    b.interactable = false;
                }
            }
        }
    }

    public void toggle()
    {
        // showing starts false, so the first call displays. The two arrays are independent: hiding
        // does not deactivate objectsToDisplay unless they are also listed in objectsToHide.
        showing = !showing;

        if (showing)
        {
            displayObjects();
        }
        else
        {
            hideObjects();
        }
    }

    public void hideObjects()
    {
        foreach (GameObject go in objectsToHide)
        {
            go.SetActive(false);
        }
    }

    public void displayObjects()
    {
        foreach (GameObject go in objectsToDisplay)
        {
            go.SetActive(true);
        }
    }

    public void debugAddVitality()
    {
        // The server call needs a logged-in player ID, but the local bank changes either way.
        // Codes pair with bank keys as used here: "VT" vitality, "GC" gold, "GM" gems, "ST"
        // survival tickets.
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.addCurrency("VT", 5);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] += 5;
    }

    public void debugAddCoin()
    {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.addCurrency("GC", 100000);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] += 100000;
    }

    public void debugAddDiamond()
    {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.addCurrency("GM", 100000);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] += 100000;
    }

    public void debugEatVitality()
    {
        // The server is asked to subtract the whole current balance, which is read before the
        // local value is zeroed below, so these two statements must stay in this order.
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.subtractCurrency("VT", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality], true);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.vitality] = 0;
    }

    public void debugEatCoin()
    {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.subtractCurrency("GC", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold], true);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold] = 0;
    }

    public void debugEatDiamond()
    {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.subtractCurrency("GM", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems], true);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gems] = 0;
    }

    public void debugEatTickets()
    {
        if (Singleton<PlayFabManager>.Instance.PlayFabId != null)
            Singleton<PlayFabManager>.Instance.subtractCurrency("ST", Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket], true);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.survivalTicket] = 0;
    }

    public void testSerialization()
    {
    }

    public void testTimeout()
    {
        // int.Parse throws FormatException on empty or non-numeric field text, and
        // OverflowException outside the int range.
        Singleton<UIGlobalCanvas>.Instance.waitingPanel.timeOutTime = System.Int32.Parse(iField.text);
        Singleton<UIGlobalCanvas>.Instance.waitingPanel.display(true);
    }

    public void testStatistics()
    {
        // Builds a fresh list from the Statistics update list and sends it with no callbacks.
        Singleton<PlayFabManager>.Instance.updateStatistics(new List<StatisticUpdate>(Singleton<Statistics>.Instance.createStatisticUpdateList()), null, null);
    }

    public void toggleBottomPanelState()
    {
        // Each of the five flags is inverted on its own, so flags that differ before the call
        // still differ after it.
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero = !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockHero;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest = !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockQuest;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop = !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockShop;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockSetting = !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockSetting;
        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab = !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.unlockLab;
    }

    public void testSendPlayerTeam()
    {
        Singleton<PlayFabManager>.Instance.updatePlayerTeam();
    }

    public void testLoginReward()
    {
        Singleton<PlayFabManager>.Instance.getLoginRewards();
    }
}
