using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A number on screen that can be set and counted down.
/// </summary>
public class UI_GenericNumberCounter : MonoBehaviour
{
    public Text numberText;

    private int number;

    public void setNumber(int value)
    {
        number = value;
        numberText.text = number.ToString();
    }

    public void subtractAmount(int amount)
    {
        setNumber(Mathf.Max(0, number - amount));
    }
}
