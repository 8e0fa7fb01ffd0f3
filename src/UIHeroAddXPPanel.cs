using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// After a won battle, shows the XP each hero of the deck gained (as the server granted it).
/// Listeners of OnProcessedXP may change the values before they are shown; a raised value is
/// added to the hero. The panel closes on its button, or by itself after autoSkipDelay when
/// autoSkip is set, and then OnAddXPPanelClose is raised.
/// </summary>
public class UIHeroAddXPPanel : MonoBehaviour
{
    public static event Action<List<int>> OnProcessedXP;
    public static event Action OnAddXPPanelClose;

    public GameObject panel;
    public Text[] xpTexts;
    public bool autoSkip = true;
    public float autoSkipDelay = 3f;

    public IEnumerator ShowCoroutine()
    {
        List<Hero> heros = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros;
        Dictionary<string, int> granted = Singleton<PlayFabManager>.Instance.levelXPs;
        List<int> xpValues = new List<int>();
        foreach (Hero hero in heros)
        {
            int xp;
            if (hero.IsBorrowed || granted == null || !granted.TryGetValue(hero.ID.ToString(), out xp))
            {
                xp = 0;
            }
            xpValues.Add(xp);
        }
        List<int> before = new List<int>(xpValues);
        if (OnProcessedXP != null)
        {
            OnProcessedXP(xpValues);
        }
        for (int i = 0; i < heros.Count; i++)
        {
            if (xpValues[i] > before[i])
            {
                heros[i].CurXP += xpValues[i] - before[i];
            }
            if (i < xpTexts.Length)
            {
                xpTexts[i].text = "+" + xpValues[i];
            }
        }
        panel.SetActive(true);
        float shown = 0f;
        while (panel.activeSelf && !(autoSkip && shown >= autoSkipDelay))
        {
            shown += Time.unscaledDeltaTime;
            yield return null;
        }
        Close();
    }

    public void Close()
    {
        if (!panel.activeSelf)
        {
            return;
        }
        panel.SetActive(false);
        if (OnAddXPPanelClose != null)
        {
            OnAddXPPanelClose();
        }
    }
}
