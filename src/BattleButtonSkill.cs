using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle button of the current hero's ultimate skill: shows its icon and energy cost, and
/// pressing it raises OnSkillButtonClicked. It carries the current hero's skill from the battle's
/// start and after each switch, and is in cooldown (a press does nothing) while the player lacks
/// the energy; a press does nothing either while the battle forbids casting. It stays hidden until
/// the skill tutorial is passed, and while forceHidden.
/// </summary>
public class BattleButtonSkill : MonoBehaviour
{
    public static event Action OnSkillButtonClicked;

    public Button button;
    public Image icon;
    public Text energyText;
    public bool passedTutorial;
    private bool hidden;
    private int energyCost;

    public bool forceHidden
    {
        get { return hidden; }
        set
        {
            hidden = value;
            Show();
        }
    }

    public bool InCooldown
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentEnergy < energyCost; }
    }

    void Awake()
    {
        button.onClick.AddListener(Press);
    }

    void OnEnable()
    {
        BattleController.OnBattleBegan += BattleController_OnBattleBegan;
        HeroSequence.OnSwitchedHero += SetSkill;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BattleController_OnBattleBegan;
        HeroSequence.OnSwitchedHero -= SetSkill;
    }

    void BattleController_OnBattleBegan()
    {
        SetSkill(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
    }

    void Start()
    {
        // A player past the skill tutorial has the button from the start.
        passedTutorial |= Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.skill;
        Show();
    }

    public void Show()
    {
        button.gameObject.SetActive(passedTutorial && !hidden);
    }

    public void SetSkill(Hero hero)
    {
        icon.sprite = hero.SkillIcon;
        UltimateSkill skill = hero.MyGameObject.GetComponent<HeroSpellCaster>().CurrentSkill;
        SetEnergy(skill != null ? skill.EnergyCost : 0);
    }

    public void SetEnergy(int cost)
    {
        energyCost = cost;
        energyText.text = cost.ToString();
    }

    public void Press()
    {
        if (!hidden && !InCooldown && SingleInstance<BattleController>.Instance.canCastSkill && OnSkillButtonClicked != null)
        {
            OnSkillButtonClicked();
        }
    }
}
