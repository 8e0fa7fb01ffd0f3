/*
 * Runs one-time guided lessons. Battle tutorials wait for a stage phase, a spawned hazard or an
 * active cannon, slow play and dim the screen with a focus hole over one spot, then play mentor
 * chat. A hint floats a finger over the reload button, and map-side lessons introduce the survival
 * and weekly modes and the energy item. Battle tutorials share one busy flag on BattleController
 * and broadcast static start and complete events, so the others stay out while one runs. Each
 * lesson writes its saved tutorial flag before it plays out, so it is not offered again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using PELSARA;

#region Battle components

/// <summary>
/// Base for battle tutorials. A subclass calls EnterTutorial, runs its own coroutine, then calls
/// CompleteTutorial; that last call is what clears the shared busy flag and disables the component.
/// </summary>
public class TutorialComponent : MonoBehaviour, ILevelID, IEventSystemHandler
{
    protected bool initialized;
    /// <summary>
    /// Only read in OnDisable, where a non-null dialog is finished so it does not outlive the
    /// component.
    /// </summary>
    protected UIDialogBubble dialog;

    /// <summary>
    /// Real time, not scaled time, so the stamp stays meaningful while a tutorial has slowed or
    /// stopped the game clock.
    /// </summary>
    protected float enterTutorialTime;

    /// <summary>
    /// Set while a different component's tutorial is running; it blocks EnterTutorial here even
    /// when the shared flag has already been cleared.
    /// </summary>
    protected bool inAnotherTutorial;
    /// <summary>
    /// Stored on the BattleController instance rather than here, so every tutorial component reads
    /// and writes the same busy flag.
    /// </summary>
    protected bool inTutorial
    {
        get { return SingleInstance<BattleController>.Instance.inTutorial; }
        set { SingleInstance<BattleController>.Instance.inTutorial = value; }
    }
    protected bool inCinematic;

	protected float minTutorialDuration = 1f;
    
    #region Required Implementation of ILevelID Interface
    public int LevelID { get; set; }
    #endregion

    #region Base Events
    /// <summary>
    /// Every instance subscribes to the static start and complete events, so each one hears about
    /// every other tutorial, and about its own, which the handlers filter out.
    /// </summary>
    protected virtual void OnEnable()
    {
        BattleController.OnStageFinished += Handle_GameController_OnLevelFinished;
        BattleController.OnEnterCinematic += Handle_GameController_OnEnterCinematic;
        BattleController.OnExitCinematic += Handle_GameController_OnExitCinematic;

        OnTutorialStarted += Handle_OnTutorialStarted;
        OnTutorialCompleted += Handle_OnTutorialCompleted;
    }

    protected virtual void OnDisable()
    {
        BattleController.OnStageFinished -= Handle_GameController_OnLevelFinished;
        BattleController.OnEnterCinematic -= Handle_GameController_OnEnterCinematic;
        BattleController.OnExitCinematic -= Handle_GameController_OnExitCinematic;

        OnTutorialStarted -= Handle_OnTutorialStarted;
        OnTutorialCompleted -= Handle_OnTutorialCompleted;

        if (dialog != null)
        {
            dialog.FinishDialog();
        }
    }

    /// <summary>
    /// Fires for every tutorial start. A component's own start is ignored, so only other tutorials
    /// mark this one as blocked.
    /// </summary>
    public virtual void Handle_OnTutorialStarted(TutorialComponent obj)
    {
        if (obj != this)
        {
            inAnotherTutorial = true;
        }
    }

    void Handle_OnTutorialCompleted(TutorialComponent obj)
    {
        if (obj != this)
        {
            inAnotherTutorial = false;
        }
    }

    /// <summary>
    /// If the stage ends while this tutorial is running, completing it clears the shared busy flag
    /// so it does not carry into later play.
    /// </summary>
    protected virtual void Handle_GameController_OnLevelFinished(int curLevel)
    {
        if (curLevel == LevelID && inTutorial)
        {
            CompleteTutorial();
        }
    }

    public virtual void Init()
    {
        initialized = true;
    }

    void Handle_GameController_OnEnterCinematic(int curLevel)
    {
        inCinematic = true;
    }

    void Handle_GameController_OnExitCinematic(int curLevel)
    {
        inCinematic = false;
    }

    /// <summary>
    /// Static and shared by all subclasses; a subscriber left attached would keep a destroyed
    /// component reachable, so OnDisable detaches both.
    /// </summary>
    public static System.Action<TutorialComponent> OnTutorialCompleted;
    public static System.Action<TutorialComponent> OnTutorialStarted;

    public virtual bool CheckPlayerProgress(Player player)
    {
        return false;
    }

    /// <summary>
    /// One rule for every subclass: no entry while another tutorial, any tutorial or a cinematic is
    /// active.
    /// </summary>
    protected virtual bool CanEnterTutorial()
    {
        if (inAnotherTutorial || inTutorial || inCinematic)
            return false;
        return true;
    }

    /// <summary>
    /// Claims the shared flag, announces the start and stamps the time only when no tutorial is
    /// running; a second call while already in a tutorial changes nothing.
    /// </summary>
    public virtual void EnterTutorial()
    {
        if (inAnotherTutorial)
            return;
        
        if (!inTutorial)
        {
            inTutorial = true;

            if (OnTutorialStarted != null)
                OnTutorialStarted(this);

            enterTutorialTime = Time.realtimeSinceStartup;
        }
    }

    protected virtual IEnumerator TutorialCoroutine()
    {
        yield return null;
    }

    /// <summary>
    /// The flag is cleared before enabled is set false. Disabling runs OnDisable, which detaches
    /// this component's own handlers, so the event raised next reaches only the other tutorials and
    /// releases their inAnotherTutorial.
    /// </summary>
    public virtual void CompleteTutorial()
    {
        if (inTutorial)
        {
            inTutorial = false;
            enabled = false;

            if (OnTutorialCompleted != null)
                OnTutorialCompleted(this);
        }
    }
    #endregion

    /// <summary>
    /// Compares real elapsed time with minTutorialDuration. For example, entered at 10.0 s with the
    /// default of 1: at 10.8 it is false (0.8), and at 11.2 it is true (1.2).
    /// </summary>
    protected bool IsTutorialShownEnoughTime
    {
        get 
        { 
			return Time.realtimeSinceStartup - enterTutorialTime > minTutorialDuration;
        }
    }

}

/// <summary>
/// Waits for phase 1 of its level, points a finger at the hero not in play and holds until the
/// player switches hero, with energy drops and the reload button suppressed meanwhile.
/// </summary>
public class SwitchHeroTutorial : TutorialComponent
{
    public GameObject fingerPrefab;

    bool isWaiting;
    bool isSwitched;

    /// <summary>
    /// Value given to the finger Animator's trigAnim integer.
    /// </summary>
    public int fingerAnimID = 3;
    /// <summary>
    /// Scaled seconds, because it is a WaitForSeconds delay started before any slow motion.
    /// </summary>
    public float waitTimeAfterStartStage = 1.5f;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;

        HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;

        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
    }

    /// <summary>
    /// Subscribed to OnBattleBegan. Destroy takes effect at the end of the frame, so the save write
    /// below runs even for a player who has already seen the lesson. The flag is therefore saved as
    /// soon as the battle starts, whether or not the lesson is reached.
    /// </summary>
    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.switchHero = true;
    }

    /// <summary>
    /// Ignores its argument and always reads the current player's save.
    /// </summary>
    public override bool CheckPlayerProgress(Player player)
    {
        return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.switchHero;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // 等待英雄切換技能的介面出現，原本出現時間大約1.3秒
        yield return new WaitForSeconds(waitTimeAfterStartStage);

        // 關掉能量掉落，防止在解說時產生能量球
        SingleInstance<BattleController>.Instance.energyDropMultiplier = 0;
        // 關掉 BattleButton
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        
        // 進入慢動作畫面
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);
        // 文字說明出現時，先使遮罩全黑
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        // 記錄 mask 原本的位置
        int lastSibling = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();

        // 將 mask 移到較上層位置，讓它蓋住所有圖層
        SingleInstance<UITutorialScreenMask>.Instance
            .transform.SetAsLastSibling();
        // 關掉 mask 的 Image 的 Raycast taget，
        // 因為後面如果還要 ScreenFocusMask，
        // 會怕它擋住使其他 UI 反應，不過目前方法還有搭配動態 Raycast target 使用
        SingleInstance<UITutorialScreenMask>.Instance
            .GetComponent<Image>().raycastTarget = false;

        // Input stays off from here until after the switch, so the only expected action is tapping
        // the highlighted hero.
        SingleInstance<InputController>.Instance.canInput = false;

        // 開始說明文字
        Singleton<DialogEventManager>
            .Instance.StartChat("c1_d28a", false, false, 2);
        
        // 接著先找到還沒被切換的英雄大頭貼
        Vector3 anotherHeroAvatar = default(Vector3);
        // Needs at least two icons. With one hero there is nothing to switch to, so the lesson's
        // setup is undone and the tutorial completes at once; the CompleteTutorial override
        // restores energy drops.
        List<HeroIconPair> heroList = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.getHeroIconPairList();
        
        if (heroList.Count < 2)
        {
            Debug.LogError("Only 1 hero");
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<InputController>.Instance.canInput = true;
            SingleInstance<UITutorialScreenMask>.Instance
                .transform.SetSiblingIndex(lastSibling);
            SingleInstance<UITutorialScreenMask>.Instance
                .GetComponent<Image>().raycastTarget = true;
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<PinballUtility>.Instance.StopSlowMotion();
            CompleteTutorial();
            yield break;
        }

        // Picks the icon whose hero is not the current one: current at 0 gives 1, current at 1
        // gives 0, and if neither matches the default 0 stays.
        int index = 0;
        if (heroList[0].hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
        {
            index = 1;
        }
        else if (heroList[1].hero == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero)
        {
            index = 0;
        }

        // Shifts the focus point from the icon's position by 15% of its rect size, right and down.
        // A 100 by 100 icon moves 15 units right and 15 down.
        anotherHeroAvatar = heroList[index].icon.transform.position +
            Vector3.right * heroList[index].icon.GetComponent<RectTransform>().rect.width * 0.15f +
            Vector3.down * heroList[index].icon.GetComponent<RectTransform>().rect.height * 0.15f;

        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            true,
            anotherHeroAvatar,
            400
            );

        // 實例化手指引導，並設定到適當位置
        GameObject fingerInstance = Instantiate(fingerPrefab);
        RectTransform rect = fingerInstance.GetComponent<RectTransform>();
        // worldPositionStays is false, so the finger takes the mask as parent with its prefab
        // local values. Since the mask was just moved to the last sibling, the finger draws above
        // the rest of the UI.
        rect.SetParent(SingleInstance<UITutorialScreenMask>.Instance.transform, false);
        Vector3 scale = rect.localScale;
        // Flipping y mirrors the finger vertically, then everything is scaled by 0.7; a unit scale
        // becomes (0.7, -0.7, 0.7).
        scale.y = -scale.y;
        rect.localScale = scale * 0.7f;
        // heroDialogAnchors is indexed with the same index as the icon list, so the anchor lists
        // must stay in the same order as the icons.
        rect.position = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors[index].position
            + new Vector3(-50, -20);

        fingerInstance.GetComponentInChildren<Animator>().SetInteger("trigAnim", fingerAnimID);

        // Raised only now, so a hero switch that happens before the finger appears does not
        // release the wait.
        isWaiting = true;
        // 等待玩家按下按鈕
        yield return new WaitUntil(() => isSwitched);

        // 使手指消失
        Destroy(fingerInstance);
        // 改掉被遮蔽的那個英雄大頭貼
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            false,
            default(Vector2)
            );
        
        // 要把 uiMentor 拜託一下
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SkipCurrent();

        // The closing chat is started but not awaited; cleanup and CompleteTutorial go ahead while
        // it plays.
        Singleton<DialogEventManager>
            .Instance.StartChat("c1_d28c", false, false, 2);

        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

        SingleInstance<InputController>.Instance.canInput = true;

        // 將 mask 放回原本層次，讓它不擋住圖層
        SingleInstance<UITutorialScreenMask>.Instance
            .transform.SetSiblingIndex(lastSibling);

        // 將 mask 的 Image 的 raycast target 開回來
        SingleInstance<UITutorialScreenMask>.Instance
            .GetComponent<Image>().raycastTarget = true;

        // 關閉遮罩
        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        // The override below also restores energyDropMultiplier to 1, undoing the 0 set at the
        // start of the coroutine.
        CompleteTutorial();
    }

    /// <summary>
    /// Every route through completion restores energy drops: the normal end, a single-hero roster
    /// and the stage-finished handler.
    /// </summary>
    public override void CompleteTutorial()
    {
        base.CompleteTutorial();
        SingleInstance<BattleController>.Instance.energyDropMultiplier = 1;
    }

    /// <summary>
    /// Both flags are needed: inTutorial alone would count a switch made before the finger was
    /// shown.
    /// </summary>
    void HeroSequence_OnSwitchedHero(Hero hero)
    {
        if (inTutorial && isWaiting)
            isSwitched = true;
    }

    /// <summary>
    /// Only phase 1 of the matching level triggers it. It checks CanEnterTutorial first so a
    /// running tutorial or cinematic is left alone.
    /// </summary>
    void LevelLogic_OnEnterPhase(LevelLogic level, int phase)
    {
        if (level.LevelID == this.LevelID)
        {
            if (phase == 1)
            {
                if (!CanEnterTutorial())
                {
                    return;
                }
                EnterTutorial();
            }
        }
    }
}

/// <summary>
/// Waits for phase 1 of the current stage and for the oil barrel to release its item, then slows
/// play, focuses the screen on the spawn point and plays a chat before restoring everything.
/// </summary>
public class SurfaceOilTutorial2 : TutorialComponent
{
    /// <summary>
    /// Must have a SpawnItemLogic. OnEnable reads it without a null check, while OnDisable
    /// tolerates a missing barrel.
    /// </summary>
    public GameObject oilBarrel;
    Vector3 oilPos;

    bool interruptDialog;

    bool isOilSpawned;

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;

        // Subscribing here means a spawn that happens before the tutorial starts still sets
        // isOilSpawned, and the coroutine then skips its wait.
        SpawnItemLogic spawner = oilBarrel.GetComponent<SpawnItemLogic>();
        spawner.OnItemActivated += HandleOilSpawned;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;

        if (oilBarrel != null)
        {
            SpawnItemLogic spawner = oilBarrel.GetComponent<SpawnItemLogic>();
            spawner.OnItemActivated -= HandleOilSpawned;
        }
    }

    public override void Init()
    {
        base.Init();
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }

        // Saved at battle start, as in the hero switch tutorial. Destroy is deferred, so this
        // write and the position read still run.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.surfaceOil2 = true;

        // Spawn point in world space: the barrel position plus the spawner's offset. The coroutine
        // projects it to screen space for the focus hole.
        oilPos = oilBarrel.transform.position + oilBarrel.GetComponent<SpawnItemLogic> ().spawnOffset;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.surfaceOil2;
    }

    /// <summary>
    /// Compares against the BattleController's current stage, not the LevelLogic passed in.
    /// </summary>
    void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID && phase == 1 && CanEnterTutorial())
            EnterTutorial();
    }

    void HandleOilSpawned(SpawnItemLogic sp, GameObject oil)
    {
        isOilSpawned = true;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        // 等待油槽放下油滴
        yield return new WaitUntil(() => isOilSpawned);

        // The chat is awaited before StopSlowMotion, so the game stays slowed for the whole
        // dialogue.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);

        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The world point is turned into screen coordinates through the battle camera, so the hole
        // lands over the oil wherever the camera is.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            true,
            SingleInstance<BattleController>.Instance.CameraLogic.GetComponent<Camera>().WorldToScreenPoint(oilPos),
            1000
            );

        // 等待第一段對話
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c3_d12", false, false, 5);

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            false,
            default(Vector2)
            );

        CompleteTutorial();
    }

}

/// <summary>
/// Same pattern as the oil tutorial, but it starts after the cannon activates. The focus hole is
/// centred half a unit above the barrel.
/// </summary>
public class SurfaceWaterTutorial : TutorialComponent
{
    public GameObject fingerPrefab;

    public GameObject waterBarrel;
    Vector3 waterPos;

    bool interruptDialog;

    bool isWaterSpawned;

    protected override void OnEnable()
    {
        base.OnEnable();
        // Input is turned off as soon as the component is enabled, and OnDisable turns it back on.
        // Because CompleteTutorial disables the component, input stays blocked until this tutorial
        // finishes, apart from the window opened in the coroutine.
        SingleInstance<InputController>.Instance.canInput = false;
        BattleController.OnBattleBegan += Init;
        LevelLogic.OnEnterPhase += HandleEnterTutorial_OnEnterPhase;

        SpawnItemLogic spawner = waterBarrel.GetComponent<SpawnItemLogic>();
        spawner.OnItemActivated += HandleWaterSpawned;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SingleInstance<InputController>.Instance.canInput = true;
        BattleController.OnBattleBegan -= Init;
        LevelLogic.OnEnterPhase -= HandleEnterTutorial_OnEnterPhase;

        if (waterBarrel != null)
        {
            SpawnItemLogic spawner = waterBarrel.GetComponent<SpawnItemLogic>();
            spawner.OnItemActivated -= HandleWaterSpawned;
        }
    }

    public override void Init()
    {
        base.Init();
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }

        // Written at battle start, before the lesson runs, so a later battle skips it even if this
        // one ends early.
        GlobalGameController.Instance.CurrentPlayer.currentSave.tutorialData.surfaceWater = true;

        waterPos = waterBarrel.transform.position + waterBarrel.GetComponent<SpawnItemLogic> ().spawnOffset;
    }

    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.surfaceWater;
    }

    void HandleEnterTutorial_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (LevelID == SingleInstance<BattleController>.Instance.CurrentStage.LevelID && phase == 1)
            EnterTutorial();
    }

    void HandleWaterSpawned(SpawnItemLogic sp, GameObject water)
    {
        isWaterSpawned = true;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    protected override IEnumerator TutorialCoroutine()
    {
        SingleInstance<InputController>.Instance.canInput = false;

        // The 0.6 s wait that follows is in scaled time and starts only once the cannon reports
        // activated.
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.Cannon.IsActivated);

        yield return new WaitForSeconds(0.6f);
        
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e+13f);

        SingleInstance<UITutorialScreenMask>.Instance.Show();
        // The focus target is the barrel position raised half a world unit, projected through the
        // battle camera, rather than the stored spawn point.
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            true,
            SingleInstance<BattleController>.Instance.CameraLogic.GetComponent<Camera>().WorldToScreenPoint(waterBarrel.transform.position + Vector3.up * 0.5f),
            500
            );

        // Input is given back before the chat while time is still slowed; slow motion ends only
        // after the chat finishes.
        SingleInstance<InputController>.Instance.canInput = true;
        // 等待第一段對話
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c0_d29", false, false, 5);

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(
            false,
            default(Vector2)
            );

        CompleteTutorial();
    }
}

/// <summary>
/// Hint shown only while the current hero's Name matches triggerHeroName. It puts a finger above
/// the reload button and removes it on a reload click, or while a tutorial, pause or cinematic is
/// active.
/// </summary>
public class SwitchHeroHint : HintComponent
{
    public GameObject fingerPrefab;

    public string triggerHeroName = "Ice";

    public float fingerPositionOffsetY = 100f;

    public int fingerAnimID = 3;

    BattleButtonReload battleButton;
    HintAnimLogic fingerAnimator;
    Vector3 fingerPostion;

    /// <summary>
    /// Finds the reload button in the scene once; ShowHint later parents the finger under it, so a
    /// scene without one breaks this hint.
    /// </summary>
    void Start()
    {
        battleButton = FindObjectOfType<BattleButtonReload>();
        fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
        fingerPostion.y += fingerPositionOffsetY;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleButtonReload.OnReloadButtonClicked += Handle_BattleButtonReload_OnReloadButtonClicked;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleButtonReload.OnReloadButtonClicked -= Handle_BattleButtonReload_OnReloadButtonClicked;

        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    /// <summary>
    /// Only hides, never re-shows. Showing again is left to whatever calls ShowHint.
    /// </summary>
    void Update()
    {
        if (!IsActivated)
            return;

        if (inTutorial || isGamePaused || inCinematic)
        {
            if (isShowingHint)
            {
                HideHint();
            }
        }
    }

    void Handle_BattleButtonReload_OnReloadButtonClicked()
    {
        if (isShowingHint)
        {
            HideHint();
        }
    }

    /// <summary>
    /// Builds the finger only when none exists. After HideHint destroys it, hintInstance compares
    /// equal to null, so the next call builds a fresh one.
    /// </summary>
    public override void ShowHint()
    {
        if (!isShowingHint)
        {
            Player player = GlobalGameController.Instance.CurrentPlayer;

            if (triggerHeroName != player.CurrentHero.Name)
            {
                return;
            }

            isShowingHint = true;
            if (hintInstance == null)
            {
                // A hero-name mismatch returns before isShowingHint is set, so a later call for
                // the right hero can still show it.
                hintInstance = Instantiate(fingerPrefab);
                RectTransform rect = hintInstance.GetComponent<RectTransform>();
                // The first SetParent keeps world values and then fixes local scale at one under
                // the button's parent. The second, also keeping world values, makes the finger
                // match that parent's scale rather than the inner button's.
                rect.SetParent(battleButton.transform.parent);
                rect.localScale = Vector3.one;
                rect.SetParent(battleButton.button.transform);
                // Resets to the button's anchor and then lifts by fingerPositionOffsetY; with the
                // default 100 the finger sits 100 units above it.
                rect.anchoredPosition = Vector2.zero;
                rect.anchoredPosition += Vector2.up * fingerPositionOffsetY;
                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);

                // Made inactive when created during a cinematic. isShowingHint stays true, so
                // Update hides and destroys it on the next frame.
                if (inCinematic)
                {
                    hintInstance.SetActive(false);
                }
            }
        }
    }

    public override void HideHint()
    {
        if (isShowingHint)
        {
            isShowingHint = false;
            if (hintInstance != null)
            {
                Destroy(hintInstance);
            }
        }
    }

}
#endregion

/// <summary>
/// Runs the energy item purchase lesson once, for the save whose farthestLevelPointId equals 4.
/// </summary>
public class UIEnergyPurchaseTutorial : UIPrebattleItemTutorial<PrebattleItemEnergy>
{
    protected override bool RunTutorial(Player player)
    {
        // The level value always comes from the current player, while the tutorial flags come from
        // the player argument.
        int lastLevelId = GlobalGameController.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId;

        // With testAllTutorials on, the saved flags are skipped, but the level check still applies
        // and nothing is written.
        if (GlobalGameController.Instance.testAllTutorials && lastLevelId == 4)
        {
            return true;
        }

        if (player.currentSave.tutorialData.unlockPbEnergy &&
            !player.currentSave.tutorialData.buyPbEnergy &&
            lastLevelId == 4)
        {
            // Marked as done at the moment it is chosen, so a second call for the same save
            // returns false.
            player.currentSave.tutorialData.buyPbEnergy = true;
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Clears a static flag on UIPreBattlePurchaseButtons, which other purchase UI can read.
    /// </summary>
    protected override void CompleteTutorial()
    {
        UIPreBattlePurchaseButtons.inPrebattlePurchaseTutorial = false;
    }
}

/// <summary>
/// On enable it picks at most one lesson from the level mode and the saved flags: survival, or for
/// weekly the first lesson before the second. It plays the lesson's chat and focus mask and then
/// tears them down.
/// </summary>
public class UIEnterSpecialModeTutorial : MonoBehaviour
{
    public GameObject fingerPrefab;
    /// <summary>
    /// Added in world space to the top point of the ticket button's rect to place the finger.
    /// </summary>
    public Vector3 fingerOffset = new Vector3 (0, 20, 0);

    Button replaceButton;
    public
        Button fightButton;
    public
        RectTransform title;
    public
        RectTransform avatar;
    public
        RectTransform description;
    public
        GameObject specialTicketButton;

    GameObject fingerInstance;

    /// <summary>
    /// Mode flags chosen in OnEnable; CompleteTutorial resets each one after its teardown.
    /// </summary>
    bool isSurvival;
    bool isWeekly1;
    bool isWeekly2;

    void OnEnable()
    {
        // Borrowed from the overlay canvas; its click listeners are replaced during the second
        // weekly lesson.
        replaceButton = SingleInstance<UI_CanvasOverlay>.Instance.replaceButton;
        if (SingleInstance<MapCanvas>.Instance.CurrentLevelPoint.DynamicLevelData.levelMode == LevelMode.survival)
        {
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.survival || Singleton<GlobalGameController>.Instance.testAllTutorials)
            {
                isSurvival = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
        }
        // A survival level never reaches this block, since its mode check fails. The return above
        // stops a second coroutine from starting on the same enable.
        if (SingleInstance<MapCanvas>.Instance.CurrentLevelPoint.DynamicLevelData.levelMode == LevelMode.weekly)
        {
            // With testAllTutorials on, the first weekly lesson always wins, so the second one is
            // never reached under test.
            if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly1 || Singleton<GlobalGameController>.Instance.testAllTutorials)
            {
                isWeekly1 = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
            else if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly2)
            {
                isWeekly2 = true;
                StartCoroutine(TutorialCoroutine());
                return;
            }
        }
    }

    IEnumerator TutorialCoroutine()
    {
        if (isSurvival)
        {
            // The save flag is set before the chat is awaited, so leaving midway still counts the
            // lesson as seen.
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.survival = true;
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c3_d14", false, true, 7);
        }

        else if (isWeekly1)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly1 = true;
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d20", false, true, 4);
            SingleInstance<UITutorialScreenMask>.Instance.Show();
            // The ellipse centre is the description's position moved right by half its width in
            // world units. A width of 600 at lossy scale 0.01 moves it 3 units right.
            SingleInstance<MapCanvas>.Instance.ScreenFocusMaskEllipse(true, description.position + Vector3.right * description.sizeDelta.x * description.lossyScale.x * 0.5f, 1300f, 400);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d21", false, false, 4);
        }
        else if (isWeekly2)
        {
            // Holds until the prebattle panel foreground is active, since the ticket button being
            // pointed at lives in that panel.
            yield return new WaitUntil(() => 
            SingleInstance<UI_CanvasOverlay>.Instance.PrebattlePanelScript.foreground.activeInHierarchy);
            Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.weekly2 = true;
            fingerInstance = Instantiate(fingerPrefab);
            fingerInstance.transform.SetParent(SingleInstance<MapCanvas>.Instance.canvasOverlay.transform, false);
            fingerInstance.transform.localScale *= 0.5f;
            fingerInstance.transform.position = UIStatic.GetWorldPositionOfUIRect(specialTicketButton.transform, UIRectPoint.top) + fingerOffset;
            fingerInstance.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");
            // All listeners are cleared before the focus helper registers the replacement button,
            // and the dismissal handler is added after it. OnInstructionClicked then tears the
            // lesson down when the player presses that button.
            replaceButton.onClick.RemoveAllListeners();
            UIStatic.FocusMapUIButtonAndRegisterReplaceButton(specialTicketButton.GetComponent<Button>(), replaceButton, 300f);
            replaceButton.onClick.AddListener(OnInstructionClicked);
            yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c2_d22", false, false, 4);
            // The replacement button is made active only after the chat ends, and the player
            // dismisses the lesson through it.
            replaceButton.gameObject.SetActive(true);
        }
        CompleteTutorial();
    }

    /// <summary>
    /// Undoes the second weekly lesson: removes the finger, mentor, replacement button, dark mask
    /// and focus mask.
    /// </summary>
    void OnInstructionClicked()
    {
        Destroy(fingerInstance);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
        replaceButton.onClick.RemoveAllListeners();
        replaceButton.gameObject.SetActive(false);
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false);
    }

    /// <summary>
    /// The survival and first weekly branches run the full teardown here. The second weekly lesson
    /// only clears its flag, because its teardown waits for OnInstructionClicked.
    /// </summary>
    void CompleteTutorial()
    {
        if (isSurvival)
        {
            Destroy(fingerInstance);
            Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
            replaceButton.onClick.RemoveAllListeners();
            replaceButton.gameObject.SetActive(false);
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false);
            isSurvival = false;
        }
        if (isWeekly1)
        {
            Destroy(fingerInstance);
            Singleton<UIGlobalCanvas>.Instance.uiMentor.Hide();
            replaceButton.onClick.RemoveAllListeners();
            replaceButton.gameObject.SetActive(false);
            SingleInstance<UITutorialScreenMask>.Instance.Hide();
            SingleInstance<MapCanvas>.Instance.ScreenFocusMask(false);
            isWeekly1 = false;
            if (!Singleton<GlobalGameController>.Instance.offlineMode)
            {
                // Stores whole days of the server time, truncated by the int cast; 19000.7 days
                // becomes 19000. It is skipped in offline mode, so offline play leaves the earlier
                // value in place.
                Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.basicData.firstEnterWeeklyDay = (int)Singleton<PlayFabManager>.Instance.currentServerTime.TotalDays;
            }
        }
        if (isWeekly2)
        {
            isWeekly2 = false;
        }
    }
}

public class UIAvoidTouchMask : MonoBehaviour
{ 
    Image img;
    int count;
    float interval = 1;
    float firstBtnTime = -2;
}
