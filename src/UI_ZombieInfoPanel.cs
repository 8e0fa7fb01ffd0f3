using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The details of a zombie of the bestiary: its name and stats.
/// </summary>
public class UI_ZombieInfoPanel : MonoBehaviour
{
    public GameObject panel;
    public Text nameText;
    public Text healthText;
    public Text attackText;
    public Text defenseText;
    public Text speedText;

    public void Show()
    {
        panel.SetActive(true);
    }

    public void Hide()
    {
        panel.SetActive(false);
    }

    /// <summary>
    /// The name is the text "z_{name}_n", or the zombie's own name without one.
    /// </summary>
    public void initZombie(ZombieData zombie, int tier)
    {
        string zombieName;
        if (!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue("z_" + zombie.name + "_n", out zombieName))
        {
            zombieName = zombie.name;
        }
        nameText.text = zombieName;
        healthText.text = zombie.Health.ToString();
        attackText.text = zombie.Attack.ToString();
        defenseText.text = zombie.Defense.ToString();
        speedText.text = zombie.MovementSpeed.ToString();
    }
}
