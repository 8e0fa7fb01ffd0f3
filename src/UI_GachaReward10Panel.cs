using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows the ten draws of a ten-pull one after another on the single reward panel: each draw
/// opens there, and when it is closed (onNormalFinished) the next one follows; after the last
/// the panel closes.
/// </summary>
public class UI_GachaReward10Panel : SingleInstance<UI_GachaReward10Panel>
{
    public GameObject background;
    public GameObject foreground;

    private GatchaResult10 result;

    public int CurrentIndex { get; private set; }

    public void initPanel(GatchaResult10 gResult)
    {
        result = gResult;
        CurrentIndex = 0;
        background.SetActive(true);
        foreground.SetActive(true);
        ShowCurrent();
    }

    public void onNormalFinished()
    {
        CurrentIndex++;
        if (CurrentIndex < result.gachas.Count)
        {
            ShowCurrent();
        }
        else
        {
            background.SetActive(false);
            foreground.SetActive(false);
            SingleInstance<UI_GachaRewardPanel>.Instance.background.SetActive(false);
            SingleInstance<UI_GachaRewardPanel>.Instance.foreground.SetActive(false);
        }
    }

    void ShowCurrent()
    {
        GatchaResult10.SingleGachaInfo gacha = result.gachas[CurrentIndex];
        GatchaResult single = new GatchaResult();
        single.GC = result.GC;
        single.GM = result.GM;
        single.skillInfo = gacha.skillInfo;
        single.itemsInfo = new List<GatchaResult.ItemInfo>();
        for (int i = 0; i < gacha.itemsInfo.items.Count; i++)
        {
            single.itemsInfo.Add(new GatchaResult.ItemInfo(gacha.itemsInfo.items[i], string.Empty, gacha.itemsInfo.amounts[i]));
        }
        SingleInstance<UI_GachaRewardPanel>.Instance.initGachaLoot(single, true);
    }
}
