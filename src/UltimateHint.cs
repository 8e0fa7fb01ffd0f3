/*
 * Shows a looping finger above the skill button whenever the skill is flagged available, outside
 * tutorials, pauses and cinematics. Update polls these states every frame and calls ShowHint or
 * HideHint only when the state changes. A skill-button click clears the availability flag. The
 * finger object lives in hintInstance and is destroyed both on hide and on disable.
 */
using UnityEngine;
using PELSARA;

public class UltimateHint : HintComponent
{
    public GameObject fingerPrefab;
    HintAnimLogic fingerAnimator;

    BattleButtonSkill battleButton;
    public float fingerPositionOffsetY = 100;
    Vector3 fingerPostion;
    public int fingerAnimID = 3;

    bool isSkillAvailable = false;

    void Start()
    {
        battleButton = FindObjectOfType<BattleButtonSkill>();
        // fingerPostion is the button's anchored position raised by fingerPositionOffsetY; for
        // example, (0,0) with the default 100 gives (0,100).
        fingerPostion = (Vector3)battleButton.GetComponent<RectTransform>().anchoredPosition;
        fingerPostion.y += fingerPositionOffsetY;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        BattleButtonSkill.OnSkillButtonClicked += Handle_BattleButtonSkill_OnSkillButtonClicked;
        Player.OnPLayerHasEnergyForSkill += Handle_Player_OnPLayerHasEnergyForSkill;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        BattleButtonSkill.OnSkillButtonClicked -= Handle_BattleButtonSkill_OnSkillButtonClicked;
        Player.OnPLayerHasEnergyForSkill -= Handle_Player_OnPLayerHasEnergyForSkill;

        if (hintInstance != null)
        {
            Destroy(hintInstance);
        }
    }

    void Update()
    {
        if (!IsActivated)
        {
            return;
        }

        // Tutorials, pauses and cinematics take priority over availability, so the finger is
        // hidden even when the skill is ready.
        if (inTutorial || isGamePaused || inCinematic)
        {
            if (isShowingHint)
            {
                HideHint();
            }
        }
        else if (isSkillAvailable)
        {
            if (!isShowingHint)
            {
                ShowHint();
            }
        }
        else
        {
            if (isShowingHint)
            {
                HideHint();
            }
        }
    }

    void Handle_Player_OnPLayerHasEnergyForSkill (Player p, int e)
    {
        if (!battleButton.InCooldown && !isShowingHint)
        {
        }
    }

    void Handle_BattleButtonSkill_OnSkillButtonClicked ()
    {
        isSkillAvailable = false;
    }

    public override void ShowHint()
    {
        if (!isShowingHint)
        {
            isShowingHint = true;

            // A new finger is created on each show, because HideHint destroys the previous one.
            if (hintInstance == null)
            {
                hintInstance = Instantiate(fingerPrefab);
                RectTransform rect = hintInstance.GetComponent<RectTransform>();
                rect.SetParent(battleButton.transform.parent);
                rect.localScale = Vector3.one;
                rect.anchoredPosition = battleButton.GetComponent<RectTransform>().anchoredPosition;
                // The finger sits at the button's anchored position, raised by
                // fingerPositionOffsetY; the default of 100 puts it 100 units above.
                rect.anchoredPosition += Vector2.up * fingerPositionOffsetY;
                fingerAnimator = hintInstance.GetComponentInChildren<HintAnimLogic>();
                fingerAnimator.SetTrigAnim(fingerAnimID);

                // ShowHint is public and can be called outside Update, so the cinematic case is
                // checked here as well.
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
