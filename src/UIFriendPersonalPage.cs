using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another player's page, opened from the leaderboard: their signature and the heroes of their
/// team, and an add-friend button unless they are a friend already. Closing it calls onClosed.
/// </summary>
public class UIFriendPersonalPage : MonoBehaviour
{
    public GameObject panel;
    public Text signatureText;
    public Image[] teamIcons;
    public GameObject addFriendButton;

    public string playfabID;
    private Action onClosed;

    public void InitPersonalPage(PlayFabManager.FriendInfoResult info, bool isFriend, Action _onClosed)
    {
        onClosed = _onClosed;
        signatureText.text = info.signature;
        int[] team = info.heroData != null ? info.heroData.heroSequenceIDs : new int[0];
        for (int i = 0; i < teamIcons.Length; i++)
        {
            Hero hero = i < team.Length && team[i] > 0 ? Singleton<HeroPool>.Instance.GetHero(team[i]) : null;
            teamIcons[i].gameObject.SetActive(hero != null);
            if (hero != null)
            {
                teamIcons[i].sprite = hero.Icon;
            }
        }
        addFriendButton.SetActive(!isFriend);
        panel.SetActive(true);
    }

    public void Close()
    {
        panel.SetActive(false);
        if (onClosed != null)
        {
            onClosed();
        }
    }
}
