/*
 * Lists every level of one skill in one of two modes. initPanel rebuilds a plain list with one
 * item per level. initDustPanel rebuilds the list without the current level, puts the sub panel in
 * that slot with its text, diamonds and next-level dust price, and scrolls to it a frame later.
 * Upgrading goes through the PlayFab manager with onUpgradeSkillDust as the callback. On success
 * that callback raises the level, rebuilds the panel, notifies other panels and the static event,
 * then closes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class UI_SkillDescriptionPanel : SingleInstance<UI_SkillDescriptionPanel>
{
    public delegate void UI_SkillDescriptionUpgraded(string id, int level);
    public static event UI_SkillDescriptionUpgraded OnSkillUpgraded;
    public TextMeshProUGUI skillName;
    public GameObject background, foreground;
    public Animator myAnimator;

    [Header("Groups")]
    public GameObject normalGroup;
    public GameObject dustGroup;
    public GameObject lowerUpgradeSection;

    [Header("Panels")]
    public GameObject skillDescriptionItemPrefab;
    public Transform normalContentPanel;
    public Transform dustContentPanel;

    [Header("SubPanel")]
    public GameObject subPanelObject;
    public Text levelText;
    public Text descriptionText;
    public TextMeshProUGUI upgradeCostText;
    public Transform levelDiamondGroup;

    [Header("Upgrade")]
    public Button upgradeButton;
    public TextMeshProUGUI upgradeButtonText;

    /// <summary>
    /// Skill last passed to either init method; the upgrade path reads it and raises its level.
    /// </summary>
    private SkillMetaData mySMD;
    /// <summary>
    /// Dust price of mySMD's next level, set by initDustPanel and read by setButtons; a negative
    /// value hides the upgrade section.
    /// </summary>
    private int currentExpectedPrice;

    public void initPanel(SkillMetaData smd)
    {
        normalGroup.SetActive(true);
        dustGroup.SetActive(false);

        mySMD = smd;
        skillName.text = smd.DisplayName;
        if (subPanelObject != null)
        {
            subPanelObject.SetActive(false);
        }
        // The sub panel may sit among these children, so it is skipped and kept for reuse; Destroy
        // only takes effect at the end of the frame.
        foreach (Transform child in normalContentPanel)
        {
            if(child.gameObject!= subPanelObject)
            Destroy(child.gameObject);
        }
        for (int i = 0; i < smd.MaxLevel; i++)
        {
            CreateItem(smd, i + 1, normalContentPanel);
        }
    }
    public void initDustPanel(SkillMetaData smd)
    {
        normalGroup.SetActive(false);
        dustGroup.SetActive(true);

        mySMD = smd;
        skillName.text = smd.DisplayName;
        if(subPanelObject != null)
        {
            subPanelObject.SetActive(true);
        }
        foreach (Transform child in dustContentPanel)
        {
            if (child.gameObject != subPanelObject)
                Destroy(child.gameObject);
        }
        // The sub panel stands in for the current level, and moving it to the end at that index
        // puts it between the items already made and those still to come. For example, level 2 of
        // 4 gives item 1, sub panel, item 3, item 4, once the old children vanish at frame end.
        for (int i = 0; i < smd.MaxLevel; i++)
        {
            if (i != smd.Level - 1)
            {
                CreateItem(smd, i + 1, dustContentPanel);
            }
            else
            {
                subPanelObject.transform.SetAsLastSibling();
            }
        }

        StartCoroutine(delayedCenter());

        levelText.text = string.Format("{0} {1}",Singleton<TextDatabase>.Instance.uielementData.lv, smd.Level);
        descriptionText.text = SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionAttributeReplacer(SingleInstance<UI_SkillCardPanel>.Instance.skillDescriptionColorReplacer(smd.Description(smd.Level)));
        setLevelDiamonds(smd.Level);

        currentExpectedPrice = Singleton<PlayFabManager>.Instance.GetSkillValueOfNextLevel(smd);
        upgradeCostText.text = currentExpectedPrice.ToString();
        setButtons();
    }
    IEnumerator delayedCenter()
    {
        // Waits one frame so the layout has placed the new children and the sub panel before their
        // positions are read.
        yield return null;
        var rt = dustContentPanel.GetComponent<RectTransform>();
        var srt = subPanelObject.GetComponent<RectTransform>();
        // A sub panel at y -300 with height 200 sets the content to y 300 - 100 = 200.
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -srt.anchoredPosition.y - srt.rect.height / 2);
    }
    void CreateItem(SkillMetaData smd, int level, Transform panel)
    {
        GameObject item = Instantiate(skillDescriptionItemPrefab, this.transform.position, this.transform.rotation);
        item.transform.SetParent(panel);
        // SetParent keeps world scale by default, so the scale is reset to one to match the panel.
        item.transform.localScale = Vector3.one;
        item.GetComponent<UI_SkillDescriptionItem>().setSkill(smd, level);
    }

    public void onPressUpgrade()
    {
        Singleton<PlayFabManager>.Instance.displayLoadingPanel(false);
        Singleton<PlayFabManager>.Instance.UpgradeSkill(mySMD.ID, new PlayFabManager.OnUpgradeSkillDust(onUpgradeSkillDust));
    }
    /// <summary>
    /// The loading panel is hidden whatever the result; on failure nothing else changes and the
    /// panel stays open.
    /// </summary>
    public void onUpgradeSkillDust(bool result, string skillId, int skillLevel)
    {
        Singleton<PlayFabManager>.Instance.hideLoadingPanel();
        if (result)
        {
            // The level is raised before rebuilding so initDustPanel shows the new level and
            // fetches the next price, and listeners receive the new level too.
            mySMD.Level += 1;
            initDustPanel(mySMD);
            SingleInstance<UI_SkillCardPanel>.Instance.animateUpgrade(mySMD.Level);
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.OnSkillChanged();
            SingleInstance<UI_CanvasOverlay>.Instance.HeroInformationPanel.OnSkillChanged();
            if (OnSkillUpgraded != null)
            {
                OnSkillUpgraded.Invoke(skillId, mySMD.Level);
            }
            hidePanel();
        }
    }

    void setButtons()
    {
        // When the price is not negative, the button is enabled only if the skillDust balance
        // covers it; 40 dust against a price of 50 greys the button out and tints the cost.
        if (currentExpectedPrice < 0)
        {
            lowerUpgradeSection.SetActive(false);
        }
        else
        {
            lowerUpgradeSection.SetActive(true);
            if (Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.skillDust] >= currentExpectedPrice)
            {
                upgradeButton.interactable = true;
                upgradeButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                upgradeButtonText.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
                upgradeCostText.color = Color.white;
            }
            else
            {
                upgradeButton.interactable = false;
                upgradeButton.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                upgradeButtonText.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
                upgradeCostText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
            }
        }
    }

    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        background.SetActive(true);
        foreground.SetActive(true);
        myAnimator.Play("Panel_Focus", -1, 0f);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.skillDescriptionPanel));
    }
    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.skillDescriptionPanel);
    }

    public void setLevelDiamonds(int level)
    {
        foreach (Transform diamond in levelDiamondGroup)
        {
            // Diamonds whose zero-based index is below the level are shown in colour and the rest
            // are greyed, so level 2 colours indices 0 and 1.
            if (diamond.GetSiblingIndex() < level)
            {
                diamond.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0f);
            }
            else
            {
                diamond.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
            }
        }
    }
}
