using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The battle screen (HUD): hero icons, battle buttons, timers and banners, the focus mask of
/// the tutorials, the stage-clear and result pages. OnBattleResultPageShown tells the level id
/// once the result page of a finished battle shows.
/// </summary>
public class BattleUILogic : SingleInstance<BattleUILogic>
{
    /// <summary>
    /// The icons of the heroes in the battle deck, in deck order, and the anchors their dialog
    /// bubbles hang from (the same order).
    /// </summary>
    [Serializable]
    public class HeroSequenceUI
    {
        public UIHeroIconInBattle iconPrefab;
        public Transform iconParent;
        public List<RectTransform> heroDialogAnchors = new List<RectTransform>();
        private readonly List<HeroIconPair> pairs = new List<HeroIconPair>();

        public HeroIconPair FirstHeroIconPair
        {
            get { return pairs.Count > 0 ? pairs[0] : null; }
        }

        public List<HeroIconPair> getHeroIconPairList()
        {
            return pairs;
        }

        public HeroIconPair GetHeroIconPair(int heroID)
        {
            return pairs.Find(p => p.hero.ID == heroID);
        }

        public void Build(List<Hero> heros)
        {
            pairs.Clear();
            heroDialogAnchors.Clear();
            foreach (Hero hero in heros)
            {
                UIHeroIconInBattle icon = Instantiate(iconPrefab, iconParent);
                icon.Init(hero);
                pairs.Add(new HeroIconPair { hero = hero, icon = icon });
                heroDialogAnchors.Add(icon.GetComponent<RectTransform>());
            }
        }
    }

    /// <summary>
    /// The result page of a finished battle: collected gold and gems, survival scores and the
    /// extra rewards of weekly and elite levels. A won battle offers collect and, online, the
    /// double-loot video; a lost one give up and, while the battle allows it, revive.
    /// </summary>
    [Serializable]
    public class PostBattlePanel
    {
        public GameObject panel;
        public GameObject winTitle;
        public GameObject loseTitle;
        public Text coinsText;
        public Text gemsText;
        public Text scoreText;
        public Text previousScoreText;
        public Text extraRewardsText;
        public Button collectButton;
        public Button videoButton;
        public Button reviveButton;
        public Button giveUpButton;

        public Reward collectedCoins = new Reward(ItemType.gold, 0);
        public Reward collectedGems = new Reward(ItemType.gems, 0);
        public int survivalPreviousScore;
        public int survivalCalculatedScore;
        public List<Reward> extraRewards = new List<Reward>();

        public void SetWeeklyReward(List<Reward> rewards)
        {
            extraRewards = new List<Reward>(rewards);
        }

        public void SetEliteRandomReward(List<Reward> rewards)
        {
            extraRewards = new List<Reward>(rewards);
        }

        public void Show(BattleController.Result result)
        {
            bool win = result == BattleController.Result.win;
            winTitle.SetActive(win);
            loseTitle.SetActive(!win);
            coinsText.text = collectedCoins.amount.ToString();
            gemsText.text = collectedGems.amount.ToString();
            scoreText.text = survivalCalculatedScore.ToString();
            previousScoreText.text = survivalPreviousScore.ToString();
            List<string> lines = extraRewards.ConvertAll(r => r.myRewardType + " x" + r.amount);
            extraRewardsText.text = string.Join("\n", lines);
            Offer(collectButton, win, UIBattleResultPage.Collect);
            Offer(videoButton, win && !Singleton<GlobalGameController>.Instance.offlineMode, UIBattleResultPage.DoubleLoot);
            Offer(reviveButton, !win && UIBattleResultPage.CanRevive, UIBattleResultPage.Revive);
            Offer(giveUpButton, !win, UIBattleResultPage.GiveUp);
            panel.SetActive(true);
        }

        static void Offer(Button button, bool shown, UnityAction action)
        {
            button.onClick.RemoveListener(action);
            button.onClick.AddListener(action);
            button.gameObject.SetActive(shown);
        }
    }

    /// <summary>
    /// The phase clock of survival levels, counting down whole seconds while playing.
    /// </summary>
    [Serializable]
    public class TimeCounter
    {
        public Text text;
        public float time;
        private bool paused;

        public void SetTime(int seconds)
        {
            time = seconds;
            paused = false;
            UpdateInstantly(seconds);
        }

        public void Pause()
        {
            paused = true;
        }

        public void Play()
        {
            paused = false;
        }

        public void UpdateInstantly(float seconds)
        {
            text.text = Mathf.CeilToInt(seconds).ToString();
        }

        public void Tick(float deltaTime)
        {
            if (!paused && time > 0f)
            {
                time = Mathf.Max(0f, time - deltaTime);
                UpdateInstantly(time);
            }
        }
    }

    /// <summary>
    /// The banners shown when a survival phase or the boss phase begins.
    /// </summary>
    [Serializable]
    public class Banner
    {
        public GameObject phaseBanner;
        public Text phaseText;
        public GameObject bossBanner;
        public float showDuration = 2f;
        private float timeLeft;

        public void RunEnterPhaseBanner(int phase)
        {
            phaseText.text = phase.ToString();
            Show(phaseBanner);
        }

        public void RunEnterBossBanner()
        {
            Show(bossBanner);
        }

        void Show(GameObject shown)
        {
            phaseBanner.SetActive(shown == phaseBanner);
            bossBanner.SetActive(shown == bossBanner);
            timeLeft = showDuration;
        }

        public void Tick(float deltaTime)
        {
            if (timeLeft > 0f)
            {
                timeLeft -= deltaTime;
                if (timeLeft <= 0f)
                {
                    phaseBanner.SetActive(false);
                    bossBanner.SetActive(false);
                }
            }
        }
    }

    public static event Action<int> OnBattleResultPageShown;

    public Canvas MyCanvas;
    public Transform topPanel;
    public Transform botPanel;
    public Transform heroPanel;
    public Transform floatIndicators;
    public Transform qteUITransformCenter;
    public Transform hpBarTransform;
    public Transform energyBarTransform;
    public Transform rewardPanelTransform;
    public RectTransform focusMask;
    public GameObject enterStagePanel;
    public GameObject stageClearPanel;
    public GameObject recruitPanel;
    public Image recruitIcon;
    public GameObject bossHpBarPrefab;
    public float stageUIDuration = 2f;
    // How far in front of the camera items flying to the HUD end.
    public float uiWorldDepth = 10f;

    public BattleButtonReload battleButtonReload;
    public BattleButtonSkill battleButtonSkill;
    public UIHeroAddXPPanel uiHeroAddXPPanel;
    public HeroSequenceUI heroSequenceUI = new HeroSequenceUI();
    public PostBattlePanel postBattlePanel = new PostBattlePanel();
    public TimeCounter timeCounter = new TimeCounter();
    public Banner banner = new Banner();

    public bool showDetailedBattleUI;
    // Set while something (a tutorial) holds the result page back.
    public bool delayResultPage;

    public GameObject BossHpBarUIInstance { get; private set; }

    void OnEnable()
    {
        BattleController.OnBattleBegan += BuildHeroIcons;
    }

    void OnDisable()
    {
        BattleController.OnBattleBegan -= BuildHeroIcons;
    }

    /// <summary>
    /// At the battle's start the deck is final and its heroes' objects exist, so each icon shows
    /// its hero's hit points.
    /// </summary>
    void BuildHeroIcons()
    {
        heroSequenceUI.Build(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros);
    }

    void Update()
    {
        timeCounter.Tick(Time.deltaTime);
        banner.Tick(Time.unscaledDeltaTime);
    }

    /// <summary>
    /// Darkens the screen but for a circle of the size around the screen point; false hides it.
    /// </summary>
    public void ScreenFocusMask(bool show, Vector2 position = default(Vector2), float size = 512f)
    {
        focusMask.gameObject.SetActive(show);
        if (show)
        {
            focusMask.position = position;
            focusMask.sizeDelta = new Vector2(size, size);
        }
    }

    /// <summary>
    /// The world point in front of the camera under a HUD element's screen position.
    /// </summary>
    public Vector3 GetUIPanelPositoinInWorld(Vector3 uiPosition, UIMappingMode mode = UIMappingMode.None)
    {
        return Camera.main.ScreenToWorldPoint(new Vector3(uiPosition.x, uiPosition.y, uiWorldDepth));
    }

    public GameObject SpawnBossHpBar()
    {
        if (BossHpBarUIInstance == null)
        {
            BossHpBarUIInstance = Instantiate(bossHpBarPrefab, topPanel);
        }
        return BossHpBarUIInstance;
    }

    public void ShowRecruitButton(Hero hero)
    {
        recruitIcon.sprite = hero.Icon;
        recruitPanel.SetActive(true);
    }

    public void OnRecruitButtonPressed()
    {
        recruitPanel.SetActive(false);
    }

    public void ShowEnterStageUI()
    {
        StartCoroutine(ShowForAWhile(enterStagePanel));
    }

    IEnumerator ShowForAWhile(GameObject panel)
    {
        panel.SetActive(true);
        yield return new WaitForSecondsRealtime(stageUIDuration);
        panel.SetActive(false);
    }

    /// <summary>
    /// Shows the stage-clear page; when the stage is not the last, callback then goes on. When the
    /// battle is over, a won battle shows the heroes' XP first, and the result page follows once
    /// nothing delays it; a won battle's level-finish report then waits for collect.
    /// </summary>
    public IEnumerator ShowFinishStageUI(bool isBattleOver, BattleController.Result result, Action callback)
    {
        yield return ShowForAWhile(stageClearPanel);
        if (!isBattleOver)
        {
            if (callback != null)
            {
                callback();
            }
            yield break;
        }
        if (result == BattleController.Result.win)
        {
            yield return uiHeroAddXPPanel.ShowCoroutine();
        }
        yield return new WaitWhile(() => delayResultPage);
        postBattlePanel.Show(result);
        if (result == BattleController.Result.win)
        {
            Singleton<CommunicationController>.Instance.InitPos(result);
        }
        if (OnBattleResultPageShown != null)
        {
            LevelPointProgressData level = Singleton<GlobalGameController>.Instance.currentLevelPointData;
            OnBattleResultPageShown(level == null ? 1 : level.id);
        }
        if (callback != null)
        {
            callback();
        }
    }
}
