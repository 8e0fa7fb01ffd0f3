/*
 * Runs a timed flipper tutorial for one level. When that level's stage starts, a coroutine plays
 * an intro dialog in frozen slow motion, shows touch effects at both bottom corners, and creates a
 * progress bar that Update fills over time seconds. While it runs, the battle's immortality flag
 * is turned on once the hero's HP drops to 2. The first hit on the hero in this level removes the
 * touch effects, and CanEnterTutorial may then open a comic-and-dialog lesson about the HP bar.
 * When the countdown ends, Update starts the ballista handover coroutine and calls
 * CompleteTutorial, which restores input, cannon and UI state and saves the flipperHit flag.
 */
using System.Collections;
using UnityEngine;
using PELSARA;

public class FlipperHitZombieTutorial : TutorialComponent
{
    /// <summary>
    /// Countdown length in seconds. It is loaded into timer when the intro ends and is the divisor
    /// that turns the remaining time into bar progress.
    /// </summary>
    public float time = 20;
    /// <summary>
    /// Zero is the idle state, both before the intro ends and after completion. A positive value
    /// counts down. A value that has just dropped below zero makes Update finish the tutorial once
    /// and reset it to zero.
    /// </summary>
    private float timer = 0;          //小于0就是全部都完结了

    /// <summary>
    /// Divisor for zombie-kill progress in CountOnZombieDeath; with the default 5, each kill adds
    /// 0.2 to the bar.
    /// </summary>
    public int progressZombieCount = 5;

    /// <summary>
    /// Spawned by the intro and destroyed on the first hero hit, when the HP lesson starts, or on
    /// completion, whichever comes first.
    /// </summary>
    private GameObject leftTouchFX;
    private GameObject rightTouchFX;

    private GameObject leftFlipper;
    private GameObject rightFlipper;

    /// <summary>
    /// Set by the intro and cleared on completion, so the immortality guard in Update only runs
    /// between those two points.
    /// </summary>
    private IHealth health;

    public GameObject collectiveHpGroup;
    public GameObject fingerPrefabUpwards;
    public GameObject progressPrefab;
    public GameObject touchFX;

    public Sprite comic;

    public int trigAnimID = 3;

    public Vector3 ui_circle_r_offset;

    public Vector3 ui_circle_l_offset;

    /// <summary>
    /// Created at the end of the intro; Update only runs the countdown once this exists.
    /// </summary>
    UIBar progressBar;
    private int zombieDieCount = 0;

    /// <summary>
    /// Hit counter: 0 before any hit in this level, -1 once the first hit has removed the touch
    /// effects, so later hits skip that step.
    /// </summary>
    private int hitTime = 0;

    /// <summary>
    /// Found in Init, hidden during the intro, and shown again at the end of the ballista handover.
    /// </summary>
    private ShootingHint shootingHint;

    /// <summary>
    /// Each subscription made here is removed in OnDisable, so the handlers only fire while the
    /// component is enabled.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        BattleController.OnBattleBegan += Handle_GameController_OnBattleBegan;
        DamagableHeroLogic.OnHeroDamaged += Warning_OnHeroTakeDamage;

        BattleController.OnStageStart += HandleOnLevelStart;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        BattleController.OnBattleBegan -= Handle_GameController_OnBattleBegan;
        DamagableHeroLogic.OnHeroDamaged -= Warning_OnHeroTakeDamage;

        BattleController.OnStageStart -= HandleOnLevelStart;
    }

    public void Update()
    {
        if (health != null)
        {
            // Sets the battle's isImmortal flag once the hero is at 2 HP or less; CompleteTutorial
            // clears the flag and sets health to null, which stops this check.
            if (health.CurrentHP <= 2 && SingleInstance<BattleController>.Instance.isImmortal == false)
            {
                SingleInstance<BattleController>.Instance.isImmortal = true;
            }
        }

        if (progressBar != null)
        {
            // Example: with time 20 and 5 seconds elapsed, timer is 15 and the bar shows 1 - 15/20
            // = 0.25.
            if (timer > 0)
            {
                timer -= Time.deltaTime;

                progressBar.SetValue(1 - timer / time);
            }
            else if (timer < 0)
            {
                timer = 0;

                // The handover is started before CompleteTutorial runs; it then waits on its own
                // for the bar to reach 1.
                StartCoroutine(ActivateBallista());

                CompleteTutorial();
            }
        }
    }
    
    /// <summary>
    /// Adds one kill per zombie death and sets the bar to kills over progressZombieCount, e.g. 2 of
    /// 5 gives 0.4. The float cast keeps the division from truncating to 0. Deaths of anything
    /// other than a zombie are ignored.
    /// </summary>
    private void CountOnZombieDeath(DamagableLogic damagable)
    {
        if (damagable is DamagableZombieLogic)
        {
            zombieDieCount++;

            progressBar.SetValue(zombieDieCount / (float)progressZombieCount);            
        }
    }

    /// <summary>
    /// Starts the intro only for the stage whose number equals this tutorial's LevelID.
    /// </summary>
    private void HandleOnLevelStart(int level)
    {
        if (level == LevelID)
        {
            StartCoroutine(heroSpeakCoroutine());
        }
    }
    
    /// <summary>
    /// Hides the reload button, turns off the automatic cannon, and caches hero health and both
    /// flippers. After 2.5 scaled seconds it plays dialog c1_d8 behind the mask with input locked.
    /// It then places the touch effects, sends the cannon back, creates the progress bar, and loads
    /// timer, which starts the countdown in Update.
    /// </summary>
    private IEnumerator heroSpeakCoroutine()
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
        SingleInstance<BattleController>.Instance.CameraLogic.OnGoingBackWard();
        SingleInstance<BattleController>.Instance.isCannonAutomatic = false;
        health = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<IHealth>();
        leftFlipper = SingleInstance<BattleController>.Instance.Ship.leftFlipper.gameObject;
        rightFlipper = SingleInstance<BattleController>.Instance.Ship.rightFlipper.gameObject;

        SingleInstance<InputController>.Instance.canInput = false;
        
        yield return new WaitForSeconds(2.5f);

        if (shootingHint != null)
        {
            shootingHint.HideHint();
            shootingHint.SetActive(false);
        }

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d8", false, false, 2);

        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        leftTouchFX = GameObject.Instantiate(touchFX);
        rightTouchFX = GameObject.Instantiate(touchFX);

        leftTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rightTouchFX.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);

        rightTouchFX.transform.localScale = Vector3.one * 0.9f;
        leftTouchFX.transform.localScale = Vector3.one * 0.9f;

        // Places the effect just inside the bottom-left corner of the battle UI, offset from the
        // corner by 51% of its own width and height; e.g. a 200-wide effect is shifted 102 units
        // in from the left edge.
        leftTouchFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMin + leftTouchFX.GetComponent<RectTransform>().rect.width * 0.51f, SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + leftTouchFX.GetComponent<RectTransform>().rect.height * 0.51f);
        rightTouchFX.GetComponent<RectTransform>().anchoredPosition = new Vector2(SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.xMax - rightTouchFX.GetComponent<RectTransform>().rect.width * 0.51f, SingleInstance<BattleUILogic>.Instance.GetComponent<RectTransform>().rect.yMin + rightTouchFX.GetComponent<RectTransform>().rect.height * 0.51f);

        SingleInstance<UITutorialScreenMask>.Instance.Hide();
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        SingleInstance<BattleController>.Instance.Cannon.OnDeactivateAndGoBackWard();
        SingleInstance<InputController>.Instance.canInput = true;

        GameObject bar = GameObject.Instantiate(progressPrefab);
        bar.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform,false);
        // As the first sibling, the bar is drawn beneath the other children of the battle UI.
        bar.transform.SetAsFirstSibling();
        progressBar = bar.GetComponent<UIBar>();
                
        // A positive timer is the signal Update waits for to start counting down.
        timer = time;
    }

    /// <summary>
    /// Reacts only to damage taken in this tutorial's level. The first such hit removes the touch
    /// effects. Every hit then asks CanEnterTutorial whether the HP-bar lesson should start.
    /// </summary>
    private void Warning_OnHeroTakeDamage(Hero hero, CalculatedDamageData damageData)
    {
        if (SingleInstance<BattleController>.Instance.CurrentStage.LevelID != LevelID)
            return;

        if (hitTime >= 0)
            hitTime++;

        // Trace: the first hit moves hitTime from 0 to 1, enters here, and sets it to -1. Later
        // hits skip both the increment and this block.
        if (hitTime >= 1)
        {
            hitTime = -1;

            if (leftTouchFX != null)
            {
                GameObject.Destroy(leftTouchFX);
            }

            if (rightTouchFX != null)
            {
                GameObject.Destroy(rightTouchFX);
            }
        }

        if (!CanEnterTutorial())
            return;

        EnterTutorial();
    }

    private void Handle_GameController_OnBattleBegan()
    {
        Init();
    }

    /// <summary>
    /// Shows collectiveHpGroup and waits for the bar to report 1, then removes the bar. With input
    /// locked, it makes the cannon automatic and retrieves the main ball. It starts dialog c1_d10
    /// without waiting for it, then waits for the primary mouse button to be held before unlocking
    /// input, hiding the mask and showing the shooting hint.
    /// </summary>
    private IEnumerator ActivateBallista()
    {
        if (collectiveHpGroup != null)
        {
            collectiveHpGroup.SetActive(true);
        }

        // Waits on the bar's reported CurrentValue; the countdown itself has already ended when
        // this coroutine starts.
        yield return new WaitUntil(() => progressBar.CurrentValue >= 1f);

        GameObject.Destroy(progressBar.gameObject);

        SingleInstance<InputController>.Instance.canInput = false;

        SingleInstance<BattleController>.Instance.isCannonAutomatic = true;
        SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall,true,true);

        yield return null;

        Singleton<DialogEventManager>.Instance.StartChat("c1_d10", false, false, 2);
        yield return new WaitUntil(() => Input.GetMouseButton(0));
        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        yield return null;

        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<BattleController>.Instance.isCannonAutomatic = true;

        if (shootingHint != null)
            shootingHint.SetActive(true);
    }

    /// <summary>
    /// If the save already records flipperHit, the component disables and destroys itself. Destroy
    /// takes effect at the end of the frame, so the ShootingHint lookup below still runs.
    /// </summary>
    public override void Init()
    {
        if (CheckPlayerProgress(Singleton<GlobalGameController>.Instance.CurrentPlayer))
        {
            enabled = false;
            Destroy(this);
        }

        shootingHint = GameObject.FindObjectOfType<ShootingHint>();
    }
    public override bool CheckPlayerProgress(Player player)
    {
        return player.currentSave.tutorialData.flipperHit;
    }

    public override void EnterTutorial()
    {
        base.EnterTutorial();

        StartCoroutine(TutorialCoroutine());
    }

    /// <summary>
    /// Removes any remaining touch effects and waits one unscaled second with input locked. It then
    /// freezes play under a dark mask and shows the comic image through two dialogs. Next it
    /// spotlights the first hero's HP bar with a pointing finger for a third dialog. It restores
    /// the mask's draw order and clears the spotlight before the last dialog, then unlocks input
    /// and resumes time.
    /// </summary>
    protected override IEnumerator TutorialCoroutine()
    {
        if (leftTouchFX != null)
        {
            GameObject.Destroy(leftTouchFX);
        }

        if (rightTouchFX != null)
        {
            GameObject.Destroy(rightTouchFX);
        }

        SingleInstance<InputController>.Instance.canInput = false;
        // A realtime wait, so it lasts one second whatever the time scale.
        yield return new WaitForSecondsRealtime(1.0f);

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 1e13f);
        SingleInstance<UITutorialScreenMask>.Instance.darkMask = true;
        SingleInstance<UITutorialScreenMask>.Instance.Show();

        // Remembers the mask's sibling slot so it can be put back after being raised to the top
        // for the comic and spotlight.
        int index = SingleInstance<UITutorialScreenMask>.Instance.transform.GetSiblingIndex();
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetAsLastSibling();
        Singleton<UIGlobalCanvas>.Instance.globalImage.sprite = comic;
        Singleton<UIGlobalCanvas>.Instance.globalImage.gameObject.SetActive(true);

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d9a", false, false, 1);
        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d9b", false, false, 1);

        Singleton<UIGlobalCanvas>.Instance.globalImage.sprite = null;
        Singleton<UIGlobalCanvas>.Instance.globalImage.gameObject.SetActive(false);

        Vector3 ui_hero_hp_pos = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.FirstHeroIconPair.icon.hpBar.transform.position;
        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(true, ui_hero_hp_pos, 300);

        GameObject fingerPrefab = Resources.Load<GameObject>("Prefabs/UI/ui_gameplay_finger_updown");
        GameObject finger = GameObject.Instantiate(fingerPrefab);
        finger.transform.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        // The negative Y flips the finger vertically; after halving, the scale is (0.5, -0.5,
        // 0.5).
        finger.transform.localScale = new Vector3(1, -1, 1);
        finger.transform.localScale *= 0.5f;

        // Waits one frame after parenting before placing the finger at the HP bar.
        yield return null;

        // Added to the HP bar's world position, moving the finger 20 units left and 60 units down.
        Vector3 offset = new Vector3(-20, -60);

        finger.transform.position = ui_hero_hp_pos + offset;
        finger.GetComponentInChildren<Animator>().Play("Finger_FloatUpDown_2");

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d9c", false, false, 3);

        finger.SetActive(false);

        //clear hint
        SingleInstance<UITutorialScreenMask>.Instance.transform.SetSiblingIndex(index);

        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);

        yield return Singleton<DialogEventManager>.Instance.ChatCoroutine("c1_d9d", false, false, 2);

        yield return null;

        SingleInstance<InputController>.Instance.canInput = true;

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        SingleInstance<UITutorialScreenMask>.Instance.Hide();
    }

    /// <summary>
    /// Undoes the changes made by the intro and the lesson: reload button, cannon, input,
    /// immortality, mask, any open dialog, touch effects and spotlight. It then sets flipperHit in
    /// the current save, so Init destroys the component in later battles.
    /// </summary>
    public override void CompleteTutorial()
    {
        base.CompleteTutorial();

        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
        SingleInstance<BattleController>.Instance.isCannonAutomatic = true;
        SingleInstance<InputController>.Instance.canInput = true;
        SingleInstance<BattleController>.Instance.isImmortal = false;
        health = null;
        SingleInstance<UITutorialScreenMask>.Instance.Hide();

        if (dialog != null)
        {
            dialog.FinishDialog();
        }

        if (leftTouchFX != null)
        {
            GameObject.Destroy(leftTouchFX);
        }

        if (rightTouchFX != null)
        {
            GameObject.Destroy(rightTouchFX);
        }

        SingleInstance<BattleUILogic>.Instance.ScreenFocusMask(false, Vector2.zero, 512);

        Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.flipperHit = true;        //存檔作用
    }
}
