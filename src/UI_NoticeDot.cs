using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The red dot on a button telling of something new or claimable, with a count or a "new" word.
/// </summary>
public class UI_NoticeDot : MonoBehaviour
{
    public Text numberText;

    /// <summary>
    /// Shows the dot with the number when show is set and the number is above zero; hides it
    /// otherwise.
    /// </summary>
    public void setDot(bool show, int number)
    {
        gameObject.SetActive(show && number > 0);
        numberText.text = number.ToString();
    }

    public void setDotNew()
    {
        gameObject.SetActive(true);
        numberText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
    }
}
