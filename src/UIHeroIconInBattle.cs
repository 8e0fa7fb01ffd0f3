using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero of the battle deck on the battle screen: its icon and its hit points as a number and a
/// bar. Pressing it switches to its hero while switching is allowed and its cooldown is over.
/// </summary>
public class UIHeroIconInBattle : MonoBehaviour
{
    public Image icon;
    public Text hpNum;
    public UIBar hpBar;
    public Button button;

    private Hero hero;
    private IHealth health;

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    public void Init(Hero hero)
    {
        this.hero = hero;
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

    /// <summary>
    /// A fallen hero and the hero in play are not switched to; each switch starts the cooldown of
    /// the global settings.
    /// </summary>
    public void Press()
    {
        BattleController battle = SingleInstance<BattleController>.Instance;
        HeroSequence sequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;
        if (!battle.canSwitchHero || battle.SwitchHeroCooldownProcess > 0 || (health != null && health.IsDead) || hero == sequence.CurrentHero)
            return;
        sequence.ChooseHero(sequence.heros.IndexOf(hero));
        battle.EnterSwitchHeroCooldown(Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.SwitchHeroCooldown);
    }
}
