/*
 * Fills and updates one skill tile in the inventory or the reward popup, showing the icon, genre
 * badge, rarity frame, element, level diamonds, a "new" dot and the portrait of the hero using the
 * skill. setSkill is the entry point and stores the SkillMetaData that the event handlers and
 * OnPressed read later. While the tile is enabled, it listens to the card and description panels
 * to refresh its hero badge and level. With isFromGachaRewardPanel set, the level comes from the
 * skill data itself and novelty is neither shown nor cleared.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;

public class UI_SkillButton_Inventory : MonoBehaviour {

    [Header("Other")]
    public Image skillGenre;
    public Sprite passiveG;
    public Sprite ultimateG;
    public Sprite ballModG;
    public Image bgImage;
    public Image heroEquippedIcon;
    public Button skillButton;
    public Image elementIcon;
    public Sprite tier1Frame;
    public Sprite tier2Frame;
    public Sprite tier3Frame;

    public Transform levelDiamondGroup;

    public TextMeshProUGUI debugTextName;

    public UI_NoticeDot noticeDot;

    [Header("Skill Icon")]
    public Image frameIcon;
    public Image skillIcon;
    public Outline skillOutline;

    [Header("Elements")]
    public Sprite elementFire;
    public Sprite elementWater;
    public Sprite elementElectric;
    public Sprite elementNature;

    [Header("Objects")]
    public GameObject levelShieldObject;
    public GameObject heroEquippedObject;

    public bool isFromGachaRewardPanel = false;

    /// <summary>
    /// When true, heroEquipped always hides the portrait.
    /// </summary>
    public bool hideEquippedHero;

    private SkillMetaData myData;

    public Animator myHeroEquippedAnimator;

    public SkillMetaData MyData
    {
        get
        {
            return myData;
        }
    }

    private void OnEnable()
    {
        // Falls back to an Animator on the hero badge object when none is assigned.
        if(myHeroEquippedAnimator == null && heroEquippedObject != null)
        {
            myHeroEquippedAnimator = heroEquippedObject.GetComponent<Animator>();
        }

        UI_SkillCardPanel.OnSkillChanged += OnSkillChanged;
        UI_SkillCardPanel.OnSkillCardClosed += OnSkillCardClosed;
        UI_SkillDescriptionPanel.OnSkillUpgraded += updateLevel;
    }

    private void OnDisable()
    {
        UI_SkillCardPanel.OnSkillChanged -= OnSkillChanged;
        UI_SkillCardPanel.OnSkillCardClosed -= OnSkillCardClosed;
        UI_SkillDescriptionPanel.OnSkillUpgraded -= updateLevel;
    }

    public IEnumerator animateEquipped(string ID)
    {
        // Hides the badge for a quarter second and then recomputes it; the smash animation
        // restarts only on the tile whose skill id matches the closed card.
        heroEquipped(myData, true);
        yield return new WaitForSeconds(0.25f);
        heroEquipped(myData, false);
        if (myData != null && ID == myData.ID && myHeroEquippedAnimator != null)
        {
            myHeroEquippedAnimator.Play("UI_Smash", -1, 0f);
        }
    }

    public void setEmpty()
    {
        // Turns off the icon, diamonds, element and button and sets the lowest frame; myData keeps
        // any earlier skill.
        debugTextName.text = "Empty";
        skillIcon.enabled = false;
        levelDiamondGroup.gameObject.SetActive(false);
        setElement(ElementType.None);
        setRarity(0);
        
        skillButton.interactable = false;
        
    }

    public void setSkill(SkillMetaData smd)
    {
        if (smd != null)
        {
            skillButton.interactable = true;
            debugTextName.text = smd.DisplayName;
            skillIcon.sprite = smd.Icon;
            skillIcon.enabled = true;
            myData = smd;
            setGenre(smd.SkillGenre);
            setRarity((int)smd.SkillRarity);
            // Reward tiles use the level carried by the data; inventory tiles ask the player for
            // it.
            if (isFromGachaRewardPanel)
            {
                setLevel(smd.Level);
            }
            else
            {
                setLevel(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd));
            }
            setElement(smd.Element);
            // Order matters: skillFound may disable the button enabled above, and its silhouette
            // call turns the hero badge on, which heroEquipped then corrects from the hero
            // inventory.
            skillFound(smd);
            heroEquipped(smd);
            setNew(smd);
        }
        else
        {
            // A null skill only hides the level shield and hero badge; everything else stays as it
            // was.
            levelShieldObject.SetActive(false);
            heroEquippedObject.SetActive(false);
        }
    }

    public void setNew(SkillMetaData smd)
    {
        if(noticeDot != null)
        {
            // The dot appears only for skills the player still has marked as new, and never on
            // reward tiles.
            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillNovelty(smd) && !isFromGachaRewardPanel)
            {
                noticeDot.gameObject.SetActive(true);
                noticeDot.numberText.text = Singleton<TextDatabase>.Instance.uielementData.newNotice;
            }
            else
            {
                noticeDot.gameObject.SetActive(false);
            }
        }
    }

    public void setGenre(SkillMetaData.Genre genre)
    {
        // A genre matching none of these leaves the previous badge sprite.
        if (genre == SkillMetaData.Genre.ballModifier)
        {
            skillGenre.sprite = ballModG;
        }
        if (genre == SkillMetaData.Genre.ultimate)
        {
            skillGenre.sprite = ultimateG;
        }
        if (genre == SkillMetaData.Genre.passive)
        {
            skillGenre.sprite = passiveG;
        }
    }

    public void setElement(ElementType element)
    {
        elementIcon.enabled = true;
        if (element == ElementType.Fire)
        {
            elementIcon.sprite = elementFire;
        }
        else if (element == ElementType.Water)
        {
            elementIcon.sprite = elementWater;
        }
        else if (element == ElementType.Electricity)
        {
            elementIcon.sprite = elementElectric;
        }
        else if (element == ElementType.Nature)
        {
            elementIcon.sprite = elementNature;
        }
        else
        {
            // None or any unlisted element hides the icon; setEmpty relies on this.
            elementIcon.enabled = false;
            elementIcon.sprite = null;
        }
    }

    public void setLevel(int level)
    {
        levelDiamondGroup.gameObject.SetActive(true);
        // Every child needs a UIToggleImageGreyScale. Children whose sibling index is below level
        // are coloured: level 3 with five diamonds colours indices 0 to 2 and greys 3 and 4, while
        // level -1 greys them all.
        foreach (Transform diamond in levelDiamondGroup)
        {
            diamond.gameObject.SetActive(true);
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

    public void updateLevel(string id, int level)
    {
        // Writes the level into the shared SkillMetaData, so later reads of myData.Level see it.
        if (myData != null && myData.ID == id)
        {
            myData.Level = level;
            setLevel(myData.Level);
        }
    }

    public void setRarity(int rarityLevel)
    {
        // Rarity 0 or below gets the first frame, 1 the second, and 2 or higher the third.
        if (rarityLevel <= 0)
        {
            frameIcon.sprite = tier1Frame;
        }
        else if (rarityLevel == 1)
        {
            frameIcon.sprite = tier2Frame;
        }
        else
        {
            frameIcon.sprite = tier3Frame;
        }
    }

    /// <summary>
    /// Called by button
    /// </summary>
    public void OnPressed()
    {
        SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
        if (isFromGachaRewardPanel)
        {
            SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(myData, myData.Level, isFromGachaRewardPanel, false);
        }
        else
        {
            // Opening an inventory tile clears its novelty, sets the shared IsNewChanged flag and
            // hides the dot.
            if(Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillNovelty(myData))
            {
                SkillMetaData.ProgressData.IsNewChanged = true;
                Singleton<GlobalGameController>.Instance.CurrentPlayer.SetSkillNovelty(myData, false);
            }
            setNew(myData);

            SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(myData, Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(myData), isFromGachaRewardPanel, false);
        }
    }

    public void OnSkillChanged()
    {
        heroEquipped(myData);
    }

    public void OnSkillCardClosed(string skillCardSkillID)
    {
        // Every enabled tile runs this, but only the matching tile plays the smash.
        StartCoroutine(animateEquipped(skillCardSkillID));
    }

    public void skillFound(SkillMetaData smd)
    {
        // A level of -1 marks a skill not yet found; it is drawn as an outline with the button
        // disabled.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.GetSkillLevel(smd) == -1)
        {
            setSilhouette(true);
        }
        else
        {
            setSilhouette(false);
        }
    }

    public void heroEquipped(SkillMetaData smd ,bool overrideHide = false)
    {
        if(hideEquippedHero || overrideHide || smd == null)
        {
            heroEquippedObject.SetActive(false);
            return;
        }
        foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            // Borrowed heroes are skipped, and the first owned hero listing the skill id supplies
            // the portrait.
            if(h.IsBorrowed)
            {
                continue;
            }
            foreach(HeroSkilData hsd in h.Skills)
            {
                if(string.Equals(hsd.id,smd.ID))
                {
                    heroEquippedIcon.sprite = h.DialogIcon;
                    heroEquippedObject.SetActive(true);
                    return;
                }
            }
        }
        heroEquippedObject.SetActive(false);
    }

    public void setSilhouette(bool value)
    {
        if(value)
        {
            skillIcon.color = new Color(1, 1, 1, 0);
            skillOutline.enabled = true;
            heroEquippedObject.SetActive(false);
            skillButton.interactable = false;
        }
        else
        {
            skillIcon.color = new Color(1,1,1,1);
            skillOutline.enabled = false;
            heroEquippedObject.SetActive(true);
            skillButton.interactable = true;
        }
    }

    public SkillMetaData getSkillMD()
    {
        return myData;
    }
}
