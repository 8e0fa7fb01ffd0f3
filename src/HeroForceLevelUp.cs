/*
 * Forces designated heroes up a level on the XP screen. When the XP panel reports its gains, any
 * hero exactly one level below its designated level has its gain replaced, the result page is held
 * back, and a dialog plays. Closing the panel then drops a gacha gift, and opening the gift plays
 * a second dialog and releases the result page.
 */
using PELSARA;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class HeroForceLevelUp : MonoBehaviour, ILevelID
{
    public int LevelID { get; set; }

    //角色等級列表(順序對應主線角色列表)
    public List<int> designatedHeroLevels;

    public GameObject gatchaGift;

    private void OnEnable()
    {
        UIHeroAddXPPanel.OnProcessedXP += OnProcessdXP;
    }

    private void OnDisable()
    {
        UIHeroAddXPPanel.OnProcessedXP -= OnProcessdXP;
        UIHeroAddXPPanel.OnAddXPPanelClose -= UIHeroAddXPPanel_OnAddXPPanelClose;
    }

    private void UIHeroAddXPPanel_OnAddXPPanelClose()
    {
        GatchaGift.OnGiftOpened += OnGiftOpened;
        GameObject instance = GameObject.Instantiate(gatchaGift);
        instance.GetComponent<GatchaGift>().OnDrop();
    }

    private void OnGiftOpened(object gift)
    {
        StartCoroutine(GiftOpenedCoroutine());
    }

    private IEnumerator GiftOpenedCoroutine()
    {
        // Unsubscribes first so only the first opened gift is handled.
        GatchaGift.OnGiftOpened -= OnGiftOpened;

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d15b", false, false, 1);
        SingleInstance<BattleUILogic>.Instance.delayResultPage = false;
    }

    /// <summary>
    /// Looks up designatedHeroLevels and the hero list by XP slot index, so both must be at least
    /// as long as _xpValues, and a 0 entry skips that hero. Example: a designated level of 3 with
    /// the hero at level 2 sets its gain to Hero.NextLevelXP(3) + 10, written into the list in
    /// place.
    /// </summary>
    private void OnProcessdXP(List<int> _xpValues)
    {
        bool hasTarget = false;
        List<Hero> heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
        for (int i = 0; i < _xpValues.Count; i++)
        {
            if (designatedHeroLevels[i] == 0)
                continue;

            if (heros[i].Level != designatedHeroLevels[i] - 1)
                continue;

            hasTarget = true;

            _xpValues[i] = Hero.NextLevelXP(heros[i].Level + 1) + 10;

            // Removing before adding keeps a single close subscription when several heroes match.
            UIHeroAddXPPanel.OnAddXPPanelClose -= UIHeroAddXPPanel_OnAddXPPanelClose;
            UIHeroAddXPPanel.OnAddXPPanelClose += UIHeroAddXPPanel_OnAddXPPanelClose;

            SingleInstance<BattleUILogic>.Instance.delayResultPage = true;
        }

        if (hasTarget)
        {
            StartCoroutine(OnProcessedXPCoroutine("c1_d15a"));
        }
        else
        {
            // With no matching hero both handlers are dropped, so later XP results are ignored.
            UIHeroAddXPPanel.OnProcessedXP -= OnProcessdXP;
            UIHeroAddXPPanel.OnAddXPPanelClose -= UIHeroAddXPPanel_OnAddXPPanelClose;
        }
    }

    private IEnumerator OnProcessedXPCoroutine(string topic)
    {
        // Auto-skip is turned off for two seconds while the dialog starts, then turned back on a
        // frame later.
        SingleInstance<BattleUILogic>.Instance.uiHeroAddXPPanel.autoSkip = false;
        yield return new WaitForSeconds(2);
        Singleton<DialogEventManager>.Instance.StartChat(topic, false, false, 6);
        yield return null;
        SingleInstance<BattleUILogic>.Instance.uiHeroAddXPPanel.autoSkip = true;
    }

}
