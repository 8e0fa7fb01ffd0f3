using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A tier of the survival mode on the prebattle panel: its number, a lock, a mark on the tier
/// chosen.
/// </summary>
public class UI_SurvivalMode_TierItem : MonoBehaviour
{
    public Text tierText;
    public GameObject lockObject;
    public GameObject selectedMark;

    public int tier;

    public void Init(int _tier, bool isCurrentTier, bool locked)
    {
        tier = _tier;
        tierText.text = tier.ToString();
        lockObject.SetActive(locked);
        selectedMark.SetActive(isCurrentTier);
    }
}
