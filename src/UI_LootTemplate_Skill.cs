/*
 * Shows one skill card result with its icon, genre badge, rarity frame and particle color, level
 * diamonds and status tag, plus a dust tile built from a nested loot template. setSkill fills all
 * of these from the skill data and dust amount. The status lives only in the tag's sprite, and
 * isNew, isOwned and isUpgrade read it back, so setStatusTag must run before them. Dust is then
 * drained through subtractDust, which keeps the stored amount and the number counter in step.
 */
using UnityEngine;
using UnityEngine.UI;
using ZombieRollerz;

public class UI_LootTemplate_Skill : MonoBehaviour
{
    [Header("Dust Data")]
    public GameObject lootTemplateGameObject;
    public UISpriteShine dustShine;
    public UISpritePop dustPop;
    public UI_LootTemplate myLootTemplate;
    public UI_GenericNumberCounter myNumberCounter;

    [Header("Skill")]
    public GameObject skillButtonGameObject;
    public Image skillIcon;
    public Button skillButton;
    
    [Header("Particle Fx")]
    public ParticleSystem fx;
    public Color fxColor_normal;
    public Color fxColor_rare;
    public Color fxColor_legendary;

    [Header("Level")]
    public Transform levelDiamondGroup;

    [Header("Frame Rarity")]
    public Image frameIcon;
    public Sprite tier1Frame;
    public Sprite tier2Frame;
    public Sprite tier3Frame;

    [Header("Skill Genre")]
    public Image skillGenre;
    public Sprite passiveG;
    public Sprite ultimateG;
    public Sprite ballModG;

    /// <summary>
    /// This card's slot in the shop's oldSkillLevel10 list, which setStatusTag reads.
    /// </summary>
    [Header("Status")]
    public int index;
    public Image statusTag;
    public Sprite statusNew;
    public Sprite statusOwned;
    public Sprite statusUpgrade;

    SkillMetaData myData;
    int dustAmount;

    public int DustAmount
    {
        get
        {
            return dustAmount;
        }
    }

    /// <summary>
    /// Opens the skill card panel for the stored skill at its current level.
    /// </summary>
    public void OnPressed()
    {
        SingleInstance<UI_SkillCardPanel>.Instance.showPanel();
        SingleInstance<UI_SkillCardPanel>.Instance.loadSkill(myData, myData.Level, true);
    }

    /// <summary>
    /// Swaps the card for its dust tile and plays the shine and pop, but only when there is dust
    /// and the card is not an upgrade.
    /// </summary>
    public void showDust()
    {
        if (dustAmount > 0 && !isUpgrade())
        {
            lootTemplateGameObject.SetActive(true);
            skillButtonGameObject.SetActive(false);
            fx.gameObject.SetActive(false);
            dustShine.Shine();
            dustPop.Pop();
        }
    }

    public bool isOwned()
    {
        return statusTag.sprite == statusOwned;
    }

    public bool isUpgrade()
    {
        return statusTag.sprite == statusUpgrade;

    }

    public bool isNew()
    {
        return statusTag.sprite == statusNew;

    }

    /// <summary>
    /// With null data only the dust amount is stored, and the visuals keep their previous state.
    /// </summary>
    public void setSkill(SkillMetaData smd, int _dustAmount)
    {
        dustAmount = _dustAmount;
        if (smd != null)
        {
            skillButton.interactable = true;
            skillIcon.sprite = smd.Icon;
            skillIcon.enabled = true;
            myData = smd;
            setGenre(smd.SkillGenre);
            setRarity((int)smd.SkillRarity);
            setLevel(smd.Level);
            setStatusTag(smd);
            setDustUI(_dustAmount);
        }
    }

    /// <summary>
    /// A value of 0 or below uses the first frame with no particles, 1 uses the second frame, and 2
    /// and above use the third. The color is set on the main module even while the effect is
    /// hidden.
    /// </summary>
    public void setRarity(int rarityLevel)
    {
        var main = fx.main;
        if (rarityLevel <= 0)
        {
            frameIcon.sprite = tier1Frame;
            fx.gameObject.SetActive(false);
            main.startColor = fxColor_normal;
        }
        else if (rarityLevel == 1)
        {
            frameIcon.sprite = tier2Frame;
            fx.gameObject.SetActive(true);
            main.startColor = fxColor_rare;
        }
        else
        {
            frameIcon.sprite = tier3Frame;
            fx.gameObject.SetActive(true);
            main.startColor = fxColor_legendary;
        }
    }

    /// <summary>
    /// Any other genre leaves the badge sprite unchanged.
    /// </summary>
    public void setGenre(SkillMetaData.Genre genre)
    {
        if (genre == SkillMetaData.Genre.ballMod)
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

    /// <summary>
    /// Compares the level stored in oldSkillLevel10 for this index with the skill's level. Example:
    /// old 2 and new 3 give upgrade, old 3 and new 3 give owned with the tag hidden, and old 0
    /// gives new.
    /// </summary>
    public void setStatusTag(SkillMetaData smd)
    {
        statusTag.gameObject.SetActive(true);
        if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[index] > 0)
        {
            if (SingleInstance<MapCanvas>.Instance.GatchaShop.oldSkillLevel10[index] >= smd.Level)
            {
                statusTag.sprite = statusOwned;
                statusTag.gameObject.SetActive(false);
            }
            else
            {
                statusTag.sprite = statusUpgrade;
            }
        }
        else
        {
            statusTag.sprite = statusNew;
        }
    }

    /// <summary>
    /// Lights the diamonds whose sibling index is below the level and greys the rest. With level 2
    /// and five diamonds, the first two are lit.
    /// </summary>
    public void setLevel(int level)
    {
        levelDiamondGroup.gameObject.SetActive(true);
        foreach (Transform levelDiamond in levelDiamondGroup)
        {
            levelDiamond.gameObject.SetActive(true);
            if (levelDiamond.GetSiblingIndex() < level)
            {
                levelDiamond.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            }
            else
            {
                levelDiamond.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
            }
        }
    }

    public int getMinDustValue(int amount)
    {
        return Mathf.Min(dustAmount, amount);
    }

    /// <summary>
    /// Returns true only while dust remains. Example with 30 dust: subtracting 10 leaves 20 and
    /// returns true, while subtracting 50 removes the last 30 from the counter, sets dust to 0 and
    /// returns false. An amount equal to the dust also empties it and returns false.
    /// </summary>
    public bool subtractDust(int amount)
    {
        if (dustAmount > amount)
        {
            dustAmount -= amount;
            myNumberCounter.subtractAmount(amount);
            return true;
        }
        else
        {
            myNumberCounter.subtractAmount(dustAmount);
            dustAmount = 0;
            return false;
        }
    }

    /// <summary>
    /// Reuses the loot template's skill dust setup for the icon, then overrides its background,
    /// amount text and tooltip. This way the card shows the given amount instead of the bank count
    /// that setItem wrote.
    /// </summary>
    public void setDustUI(int amount)
    {
        myLootTemplate.setItem(ItemType.skillDust);
        myLootTemplate.bgImage.enabled = false;
        myLootTemplate.lootImage.enabled = true;
        myLootTemplate.lootAmount.text = "x" + amount;
        myLootTemplate.lootImage.raycastTarget = true;
        myLootTemplate.GetComponent<UI_TooltipHandler>().canTriggerByPress = true;
        myLootTemplate.GetComponent<UI_TooltipHandler>().tooltipText = Singleton<TextDatabase>.Instance.uielementData.SkillDust_d;
        myNumberCounter.setNumber(amount);
    }

}
