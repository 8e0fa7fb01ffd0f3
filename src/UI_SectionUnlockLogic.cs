using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup of a locked map section: the stars it needs against the player's, and an unlock
/// button when enough were won; pressing it hands the door id to the door's callback and closes.
/// SectionDoors holds the doors of the map.
/// </summary>
public class UI_SectionUnlockLogic : MonoBehaviour
{
    public List<SectionDoor> SectionDoors = new List<SectionDoor>();

    public Text normalStarsText;
    public Text eliteStarsText;
    public Button unlockButton;

    private int doorID;
    private Action<int> onUnlock;

    void Awake()
    {
        unlockButton.onClick.AddListener(OnUnlockPressed);
    }

    public void SetContent(int sectionDoorID, int normalStarsNeeded, int eliteStarsNeeded, bool canUnlock, Action<int> onUnlockPressed)
    {
        doorID = sectionDoorID;
        onUnlock = onUnlockPressed;
        Player player = Singleton<GlobalGameController>.Instance.CurrentPlayer;
        normalStarsText.text = player.NormalStarsCount + "/" + normalStarsNeeded;
        eliteStarsText.text = player.EliteStarsCount + "/" + eliteStarsNeeded;
        unlockButton.gameObject.SetActive(canUnlock);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    void OnUnlockPressed()
    {
        SetActive(false);
        if (onUnlock != null)
        {
            onUnlock(doorID);
        }
    }
}
