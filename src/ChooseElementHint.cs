/*
 * Shows a finger hint over the reload button, which asks the player to switch to the next element
 * in targetElements. On this component's level, each phase entry resets a counter of ball hits on
 * enemy-layer objects. The third hit stops the counting and calls ShowHint. Switching to a hero
 * with the target element hides the hint and moves to the next step, and after the last step the
 * component disables itself. For example, with two target elements the player is hinted after
 * three enemy hits in one phase, and again after three hits in a later phase. The second switch
 * turns the component off.
 */
using UnityEngine;
using PELSARA;

public class ChooseElementHint : HintComponent
{
    public float fingerPositionOffsetY = 300;
    public GameObject fingerPrefab;
    public int fingerAnimID = 3;
    private BattleButtonReload battleButton;
    private HintAnimLogic fingerAnimator;
    private Vector3 fingerPostion;

    public float showHintDelay = 3;

    /// <summary>
    /// Index into targetElements. Only a switch to the hinted element advances it.
    /// </summary>
    int step;
    private ElementType targetElement;
    public ElementType[] targetElements;

    private bool isCountingBallHit = true;
    private int ballHitCount;
    private LayerMask enemyLayer;
    // Use this for initialization
    void Start()
    {
        battleButton = FindObjectOfType<BattleButtonReload>();
        fingerPostion = battleButton.GetComponent<RectTransform>().anchoredPosition;
		fingerPostion.y += fingerPositionOffsetY;

        // NameToLayer returns a layer index, which is kept in enemyLayer and compared to
        // target.layer below.
        enemyLayer = LayerMask.NameToLayer("Enemy");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        HeroSequence.OnSwitchedHero += HeroSequence_OnSwitchedHero;
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
        PinballPhysicalLogic.OnBallHitObject += PinballPhysicalLogic_OnBallHitObject;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        HeroSequence.OnSwitchedHero -= HeroSequence_OnSwitchedHero;
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        PinballPhysicalLogic.OnBallHitObject -= PinballPhysicalLogic_OnBallHitObject;
        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    void Update()
    {
        // Any active tutorial, pause or cinematic removes a visible hint. Counting does not start
        // again until the next phase entry.
        if (inTutorial || isGamePaused || inCinematic)
        {
            if (isShowingHint)
            {
                HideHint();
            }
        }
    }

    public override void ShowHint()
    {
        if (isShowingHint == false)
        {
            Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(2);//直接给能量，不管是第一次还是后面修改banner的，只提示一次
            isShowingHint = true;
            // Once every step has been shown, the call only grants the energy and returns without
            // a hint.
            if (step < targetElements.Length)
            {
                targetElement = targetElements[step];
            }
            else
            {
                isShowingHint = false;
                return;
            }

            // If the current hero already has the target element no finger is shown, and step does
            // not advance.
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element == targetElement)
            {
                isShowingHint = false;
                return;
            }

            if (hintInstance == null)
            {
                hintInstance = Instantiate(fingerPrefab);
                RectTransform rect = hintInstance.GetComponent<RectTransform>();
                // The finger is first parented beside the button to fix its scale at 1. It is then
                // moved under the button's own transform, centred and raised by
                // fingerPositionOffsetY.
                rect.SetParent(battleButton.transform.parent);
                rect.localScale = Vector3.one;
                rect.SetParent(battleButton.button.transform);
                rect.anchoredPosition = Vector2.zero;
                rect.anchoredPosition += Vector2.up * fingerPositionOffsetY;

                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);

                // Created during a cinematic, the finger starts inactive, but isShowingHint is
                // still true, so Update removes it next frame.
                if (inCinematic)
                    hintInstance.SetActive(false);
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

    void LevelLogic_OnEnterPhase(LevelLogic levelLogic, int phase)
    {
        if (levelLogic.LevelID == LevelID)
        {
            isCountingBallHit = true;
            ballHitCount = 0;
        }
    }

    void HeroSequence_OnSwitchedHero(Hero hero)
    {
        if (isShowingHint)
        {
            if (hero.Element == targetElement)
            {
                HideHint();
                // step only advances for the element being hinted. After the final one, disabling
                // runs OnDisable, which unsubscribes all handlers and destroys any leftover
                // finger.
                step++;
                if (step >= targetElements.Length)
                {
                    enabled = false;
                }
            }
        }
    }

    void PinballPhysicalLogic_OnBallHitObject(GameObject sender, GameObject target)
    {
        if (isCountingBallHit)
        {
            if (SingleInstance<BattleController>.Instance.CurrentStage.LevelID == LevelID)
            {
                // Shifting both sides by the same amount makes this a plain comparison of the hit
                // object's layer with the Enemy layer index.
                if (1 << target.layer == 1 << enemyLayer)
                {
                    ballHitCount++;
                    // Hits 1 and 2 only count, and the third hit of the phase shows the hint and
                    // stops counting.
                    if (ballHitCount > 2)
                    {
                        isCountingBallHit = false;
                        ShowHint();
                    }
                }
            }
        }
    }
}
