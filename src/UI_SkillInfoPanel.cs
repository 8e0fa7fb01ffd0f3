/*
 * Shows one skill at a chosen level: title, description, element badge and colour, one dot per
 * level with the current level marked, and icons of the player's non-borrowed heroes that can use
 * the skill. loadSkill sets currentIndex and mySkillMetaData; the arrow buttons cycle the level
 * and the equip buttons read it. Each equip button passes the skill, a number fixed by its genre
 * and the clamped level to the skill panel's current hero. skillChange then fires the static
 * OnSkillChanged event and closes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_SkillInfoPanel : MonoBehaviour
{
    public delegate void UI_SkillChanged();
    public static event UI_SkillChanged OnSkillChanged;
    public TextMeshProUGUI titleText;
    public Text skillName;
    public Text skillDescription;
    public TextMeshProUGUI levelText;
    public Image bgImage;
    public Image skillIcon;
    /// <summary>
    /// Zero-based index of the level being shown, so the level is currentIndex + 1.
    /// </summary>
    private int currentIndex;
    private SkillMetaData mySkillMetaData;

    [Header("Buttons")]
    public GameObject equipButton;
    public GameObject passiveIButton;
    public GameObject passiveIIButton;

    [Header("Equippable")]
    public Transform equippableGroup;
    public GameObject equippablePrefab;

    [Header("ElementObjects")]
    public Transform elementGroup;
    public GameObject fireElement;
    public GameObject waterElement;
    public GameObject electricElement;
    public GameObject natureElement;

    [Header("Dot Group")]
    public Transform dotParent;
    public Sprite unselectedSprite;
    public Sprite selectedSprite;
    /// <summary>
    /// Filled in OnEnable, so setDotImages needs the component to have been enabled first.
    /// </summary>
    private Image[] dotImageList;

    [Header("Other")]
    public GameObject background, foreground;
    public Animator myAnimator;

    private void OnEnable()
    {
        // Passing true also collects inactive dots, so dots hidden for a skill with fewer levels
        // are found again for the next skill.
        dotImageList = dotParent.GetComponentsInChildren<Image>(true);
    }
    public void OnPressEquip()
    {
        // Normal skills pass 0 and ultimates pass 1; any other genre does nothing and the panel
        // stays open.
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.normal)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 0, currentSkillLevel);
            skillChange();
        }
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 1, currentSkillLevel);
            skillChange();
        }
    }
    public void OnPressPassiveI()
    {
        // Only passive skills are accepted, passing 2 here and 3 in OnPressPassiveII.
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 2, currentSkillLevel);
            skillChange();
        }
    }
    public void OnPressPassiveII()
    {
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 3, currentSkillLevel);
            skillChange();
        }
    }
    public void UnequipAll()
    {
        foreach (HeroSkilData hsd in SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.Skills)
        {
            SingleInstance<UI_CanvasOverlay>.Instance.SkillPanel.CurrentHero.UnequipSkill(hsd);
        }
        skillChange();
    }
    public void skillChange()
    {
        if (OnSkillChanged != null)
        {
            OnSkillChanged.Invoke();
        }
        hidePanel();
    }
    public void clearEquippables()
    {
        // Destroy is deferred to the end of the frame, so the old icons remain in the hierarchy
        // until then.
        foreach (Transform child in equippableGroup)
        {
            Destroy(child.gameObject);
        }
    }
    public void addEquippable(Hero h)
    {
        GameObject go = Instantiate(equippablePrefab);
        // SetParent keeps world scale by default, so the scale is reset to one.
        go.transform.SetParent(equippableGroup);
        go.transform.localScale = Vector3.one;
        go.GetComponent<Image>().sprite = h.DialogIcon;
    }
    public void setButtons(SkillMetaData smd)
    {
        // Passive skills get the two passive buttons; every other genre gets the single equip
        // button.
        if (smd.SkillGenre == SkillMetaData.Genre.passive)
        {
            equipButton.SetActive(false);
            passiveIButton.SetActive(true);
            passiveIIButton.SetActive(true);
        }
        else
        {
            equipButton.SetActive(true);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);
        }
    }
    public void loadSkill(SkillMetaData smd, int level)
    {
        titleText.text = smd.DisplayName;
        skillName.text = string.Format("Lvl {0} {1}", level, smd.DisplayName);
        levelText.text = level.ToString();
        skillDescription.text = smd.Description(level);
        currentIndex = level - 1;
        bgImage.color = SingleInstance<UI_Global_PriceColorImage>.Instance.elementColor(smd.Element);
        skillIcon.sprite = smd.Icon;

        // Set before setDotImages, which reads MaxLevel from it and currentIndex for the selected
        // dot.
        mySkillMetaData = smd;
        setDotImages();
        setElement(smd.Element);

        setButtons(smd);
        clearEquippables();

        foreach (Hero hs in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros)
        {
            if (smd.IsValidForHero(hs) && hs.IsBorrowed == false)
            {
                addEquippable(hs);
            }
        }
    }
    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        myAnimator.Play("Panel_Focus", -1, 0f);
        background.SetActive(true);
        foreground.SetActive(true);
    }
    public void hidePanel()
    {
        background.SetActive(false);
        foreground.SetActive(false);
    }

    public void onPressLeftButton()
    {
        // Wraps around: with MaxLevel 5, pressing left at index 0 goes to index 4, which is level
        // 5.
        if (currentIndex == 0)
        {
            currentIndex = mySkillMetaData.MaxLevel - 1;
        }
        else
        {
            currentIndex -= 1;
        }
        loadSkill(mySkillMetaData, currentIndex + 1);
    }
    public void onPressRightButton()
    {
        // Pressing right at the last index wraps to 0, so level 5 of 5 goes back to level 1.
        if (currentIndex == (mySkillMetaData.MaxLevel - 1))
        {
            currentIndex = 0;
        }
        else
        {
            currentIndex += 1;
        }
        loadSkill(mySkillMetaData, currentIndex + 1);
    }

    public void setDotImages()
    {
        int i = 0;
        foreach (Image img in dotImageList)
        {
            // Dots at or beyond MaxLevel are hidden; with MaxLevel 3, five dots and currentIndex
            // 1, dots 0 to 2 show and dot 1 is selected.
            if (i < (mySkillMetaData.MaxLevel))
            {
                img.gameObject.SetActive(true);
                if (i == currentIndex)
                {
                    img.sprite = selectedSprite;
                }
                else
                {
                    img.sprite = unselectedSprite;
                }
            }
            else
            {
                img.gameObject.SetActive(false);
            }
            i++;
        }
    }

    int currentSkillLevel
    {
        get
        {
            // Level passed to EquipSkill, kept between 1 and 5, so index 6 gives 5 and index -1
            // gives 1.
            return Mathf.Clamp(currentIndex + 1, 1, 5);
        }
    }

    public void setElement(ElementType eType)
    {
        // Every badge under elementGroup is hidden first so only the matching one shows; any other
        // element type leaves none visible.
        foreach (Transform element in elementGroup)
        {
            element.gameObject.SetActive(false);
        }
        if (eType == ElementType.Fire)
        {
            fireElement.SetActive(true);
        }
        if (eType == ElementType.Water)
        {
            waterElement.SetActive(true);
        }
        if (eType == ElementType.Electricity)
        {
            electricElement.SetActive(true);
        }
        if (eType == ElementType.Nature)
        {
            natureElement.SetActive(true);
        }
    }
}
