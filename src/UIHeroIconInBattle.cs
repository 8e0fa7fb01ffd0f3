using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero of the battle deck on the battle screen: its icon and its hit points as a number and a
/// bar.
/// </summary>
public class UIHeroIconInBattle : MonoBehaviour
{
    public Image icon;
    public Text hpNum;
    public UIBar hpBar;

    private IHealth health;

    public void Init(Hero hero)
    {
        icon.sprite = hero.Icon;
        health = hero.MyGameObject != null ? hero.MyGameObject.GetComponent<IHealth>() : null;
    }

    void Update()
    {
        if (health != null)
        {
            hpNum.text = health.CurrentHP.ToString();
            hpBar.MaxValue = health.MaxHP;
            hpBar.SetValue(health.CurrentHP);
        }
    }
}
