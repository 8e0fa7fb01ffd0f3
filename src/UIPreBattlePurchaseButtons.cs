using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A booster button of the prebattle panel: shows the item's price and whether it is chosen for
/// the next battle; a press chooses an affordable item or drops a chosen one. During the
/// prebattle purchase tutorial a press only chooses.
/// </summary>
public class UIPreBattlePurchaseButtons : MonoBehaviour
{
    public static bool inPrebattlePurchaseTutorial;

    public Button button;
    public Text priceText;
    public GameObject selectedMark;

    private PrebattleItem item;

    public PrebattleItem getItem
    {
        get { return item; }
    }

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void setItem(PrebattleItem prebattleItem)
    {
        item = prebattleItem;
        priceText.text = item.Price.ToString();
        Refresh();
    }

    public void Press()
    {
        if (item.isSelected)
        {
            if (!inPrebattlePurchaseTutorial)
            {
                item.isSelected = false;
            }
        }
        else if (item.IsAffordable)
        {
            item.isSelected = true;
        }
        Refresh();
    }

    public void deselectPrebattleItem()
    {
        if (item != null)
        {
            item.isSelected = false;
            Refresh();
        }
    }

    void Refresh()
    {
        selectedMark.SetActive(item.isSelected);
    }
}
