/*
 * Fills a skill card from a SkillMetaData and a level, then lets the player equip the skill or
 * open further panels. loadSkill is the entry point: it stores the skill and level, may pick or
 * clear the skill panel's current hero, draws rarity, genre, gems, element, description and
 * buttons, and rebuilds the row of hero portraits. The description goes through two passes: tagged
 * numbers become hero-based values or percentages, then bracketed sections are coloured. Equip
 * handlers pass a slot index to a hero and end in skillChange, which raises the static events and
 * hides the card.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

/// <summary>
/// Single scene instance reached through SingleInstance. The loaded skill and level stay in fields
/// between loadSkill and the button handlers, so every handler acts on the skill that was loaded
/// last.
/// </summary>
public class UI_SkillCardPanel : SingleInstance<UI_SkillCardPanel>
{
    public Image skillIcon, skillGenre;
    public TextMeshProUGUI titleText, rarityText;
    public Text skillDescription;
    public Transform levelDiamondGroup;

    [Header ("Background")]
    public Image cardFrame;
    public Image bgUpper;
    public Image bgLower;
    public Sprite frame_common, frame_rare, frame_legendary;

    [Header ("Buttons")]
    public GameObject equipButton;
    public GameObject passiveIButton, passiveIIButton;
    public GameObject infoButton;
    public GameObject skilldustButton;
    public Image skillDustButtonImage;
    public Sprite sprite_nonMaxedSkill, sprite_maxedSkill;

    [Header ("Equippable")]
    public Transform equippableGroup;
    public GameObject equippablePrefab;

    [Header ("ElementObjects")]
    public Transform elementGroup;
    public GameObject fireElement;
    public Color rarity_common_top, rarity_common_bot;
    public Color rarity_epic_top, rarity_epic_bot;
    public Color rarity_legendary_top, rarity_legendary_bot;
    public Color grey_bgTop, grey_bgBot;
    public Color fire_bgTop, fire_bgBot;
    public GameObject waterElement;
    public Color water_bgTop, water_bgBot;
    public GameObject electricElement;
    public Color electric_bgTop, electric_bgBot;
    public GameObject natureElement;
    public Color nature_bgTop, nature_bgBot;

    public Sprite passiveG, ultimateG, ballModG;

    [Header ("Shine Animation")]
    public GameObject shineGroup;
    public Image shine_SkillIcon, shine_SkillGenre;
    public GameObject shine_Fire, shine_Water, shine_Electric, shine_Nature;
	public GameObject shine_LevelDiamonds;
    public AudioClip audio_diamondSpin;
    public AudioClip audio_shine;
    
    [Header ("Other")]
    public GameObject background;
    public GameObject foreground; 
    public Animator myAnimator;
    /// <summary>
    /// Skill shown on the card. loadSkill writes the level onto this object, and setElement,
    /// setButtons and the description pass read it, so it must be assigned before they run.
    /// </summary>
    SkillMetaData mySkillMetaData;
    /// <summary>
    /// Level that every equip handler passes to EquipSkill; loadSkill and updateLevel keep it in
    /// step with the card.
    /// </summary>
    int currentSkillLevel;
    /// <summary>
    /// Hero the equip handlers use while a BattleController exists; only SetHero assigns it.
    /// </summary>
    Hero battleHero;
	/// <summary>
	/// True for a card opened through loadBorrowedSkill; setButtons then hides every equip button
	/// and shows only the info button.
	/// </summary>
	bool isBorrowed;
	public delegate void UI_SkillChanged();
    public delegate void UI_SkillCardClosed(string ID);
    /// <summary>
    /// Raised by skillChange just before OnSkillCardClosed.
    /// </summary>
    public static event UI_SkillChanged OnSkillChanged;
    public static event UI_SkillCardClosed OnSkillCardClosed;
    
	/// <summary>
	/// Loads a skill fetched from SkillPool by ID as a borrowed card that is not a gacha reward.
	/// </summary>
	public void loadBorrowedSkill(string id, int level)
	{
		loadSkill(SkillPool.Instance.GetSkill(id), level, false,true); 
	}
	
    public void loadSkill(SkillMetaData smd, int level, bool isFromGachaReward,bool _isBorrowed = false)
    {
        mySkillMetaData = smd;
        mySkillMetaData.Level = level;
        isBorrowed = _isBorrowed;
        // For a gacha reward the skill panel's hero is chosen here, because setButtons and the
        // passive description both read it later in this method.
        if (isFromGachaReward)
        {
			UI_CanvasOverlay.Instance.SkillPanel.CurrentHero = null;
            // Each valid hero overwrites the one before, so the last valid hero in inventory order
            // wins.
            foreach (Hero h in GlobalGameController.Instance.CurrentPlayer.heroInventory.Heros)
            {
                if (smd.IsValidForHero(h))
                {
					UI_CanvasOverlay.Instance.SkillPanel.CurrentHero = h; 
                }
            }


            if (MapCanvas.Instance.GatchaShop != null)
            {
                if (MapCanvas.Instance.GatchaShop.oldSkillLevel > 0)
                {
                    // The hero is cleared when the drawn skill does not raise the level already
                    // owned, unless openedFakeGacha is set. For example, an owned level 3 with a
                    // drawn level 3 clears it, and a null hero hides the equip buttons in
                    // setButtons.
                    if (MapCanvas.Instance.GatchaShop.oldSkillLevel >= smd.Level)
                    {
                        if (MapCanvas.Instance.GatchaShop.openedFakeGacha)
                        {
                            
                        }
                        else
                        {
                            UI_CanvasOverlay.Instance.SkillPanel.CurrentHero = null;
                        }
                    }
                }
            }
            else
            {
                // Without a shop, the owned progress entry with the same ID supplies the old level
                // for the same comparison.
                SkillMetaData.ProgressData currentSkill = GlobalGameController.Instance.CurrentPlayer.currentSave.skillData.ownedSkills.Find(data => { return data.id == smd.ID; } );
                if (currentSkill != null)
                {
                    if (currentSkill.level >= level)
                    {
                        if (MapCanvas.Instance.GatchaShop != null && MapCanvas.Instance.GatchaShop.openedFakeGacha)
                        {

                        }
                        else
                        {
                            UI_CanvasOverlay.Instance.SkillPanel.CurrentHero = null;
                        }
                    }
                }
            }

           
        }
            
        titleText.text = smd.DisplayName;
        setRarity(smd.SkillRarity);
        setGenre(smd.SkillGenre);
        setLevel(level);
        currentSkillLevel = level;
        skillDescription.text = skillDescriptionAttributeReplacer(smd.Description(level));
        skillDescription.text = skillDescriptionColorReplacer(skillDescription.text);
        skillIcon.sprite = smd.Icon;
        // setElement runs after setRarity but sets the background colours itself, from both the
        // element and the rarity.
        setElement(smd.Element);
        setButtons(smd, isFromGachaReward);


        // Portraits are rebuilt from scratch on every load.
        clearEquippables();
        
        Hero _hero_ = null;
        // Every available pool hero that can use the skill gets a portrait. The player's own copy
        // is shown in colour when it is found; otherwise the pool hero is shown in greyscale.
        foreach(Hero h in HeroPool.Instance.heros)
        {
            if(smd.IsValidForHero(h) && h.IsAvailable)
            {
                
                // The lookup matches by ID and finds nothing when the pool hero is borrowed, which
                // leads to the greyscale branch.
                _hero_ = GlobalGameController.Instance.CurrentPlayer.heroInventory.Heros.Find(hero => { return hero.ID == h.ID && !h.IsBorrowed; });
                if (_hero_ != null)
				{
                    addEquippable(_hero_, false);
				}
                else
				{
                    addEquippable(h, true);
				}
            } 
        }
        AnalyticsManager.openSkillCardTutorial(mySkillMetaData);
    }

    /// <summary>
    /// Starts the upgrade shine. With no shineGroup assigned it returns at once, and the card keeps
    /// its old level.
    /// </summary>
    public void animateUpgrade(int level)
    {
        
        if (shineGroup == null)
        {
            return;
        }

        StartCoroutine(animateShine(level));
    }

    /// <summary>
    /// Timeline: a 0.4 s pause, then the new level's gem spins. After 0.6 s the shine plays, and
    /// 0.25 s later the card redraws at the new level. The shine images then fade out over 0.25 s,
    /// are hidden, and the card redraws once more.
    /// </summary>
    public IEnumerator animateShine(int level)
    {
        yield return (new WaitForSeconds(0.4f));
		foreach(Transform t in shine_LevelDiamonds.transform)
 		{
            // Only the gem for the new level spins. For example, level 4 activates the child at
            // sibling index 3 and hides the rest.
            if (t.GetSiblingIndex() == level - 1)
            {
                t.gameObject.SetActive(true);
                t.GetComponent<Animator>().Play("UI_StarSpin");
			}
            else t.gameObject.SetActive(false);
		}

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_diamondSpin, false);

        yield return (new WaitForSeconds(0.6f));
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, audio_shine, false);
        // The shine layer copies the icon, genre sprite and visible element from the card, so it
        // matches what loadSkill drew.
        setShineObjects();
        shineGroup.SetActive(true);
        UISpriteShine[] sGroup = shineGroup.GetComponentsInChildren<UISpriteShine>();

        foreach (UISpriteShine spriteS in sGroup)
            spriteS.Shine(new UISpriteShine.Param(false, true));


        yield return (new WaitForSeconds(0.25f));
        // The card underneath switches to the new level while the shine still covers it.
        updateLevel(level);
        Image[] imageGroup = shineGroup.GetComponentsInChildren<Image>();
        // Alpha is reset to 1 first, so each fade starts from full opacity.
        foreach (Image im in imageGroup)
            im.color = new Color(im.color.r, im.color.g, im.color.b, 1);
        float timer = 0.25f;

        // The fade uses unscaled time, so Time.timeScale does not change its length. Alpha is the
        // timer divided by 0.25 and goes from 1 toward 0.
        while (timer>0.00f)
        {
            timer -= Time.unscaledDeltaTime;
            foreach (Image im in imageGroup)
                im.color = new Color(im.color.r, im.color.g, im.color.b, timer / 0.25f);
            yield return null;
        }
        shineGroup.SetActive(false);
        // This second redraw also runs setLevel, which hides every shine gem again.
        updateLevel(level);

		
    }

    /// <summary>
    /// Redraws the gems, description and dust button for a new level and writes that level onto the
    /// loaded skill. Buttons, element and portraits are left untouched.
    /// </summary>
    public void updateLevel(int level)
    {
        mySkillMetaData.Level = level;
        setLevel(mySkillMetaData.Level);
        currentSkillLevel = mySkillMetaData.Level;
        skillDescription.text = skillDescriptionAttributeReplacer(mySkillMetaData.Description(mySkillMetaData.Level));
        skillDescription.text = skillDescriptionColorReplacer(skillDescription.text);
        // The dust button sprite switches once the level reaches MaxLevel, matching the same check
        // in setButtons.
        if (mySkillMetaData.Level >= mySkillMetaData.MaxLevel)
            skillDustButtonImage.sprite = sprite_maxedSkill;
        else
            skillDustButtonImage.sprite = sprite_nonMaxedSkill;
    }

    /// <summary>
    /// Must run after loadSkill, since it mirrors whatever the card currently shows.
    /// </summary>
    public void setShineObjects()
    {
        shine_SkillIcon.sprite = skillIcon.sprite;
        shine_SkillGenre.sprite = skillGenre.sprite;
        shine_Electric.SetActive(electricElement.activeSelf);
        shine_Fire.SetActive(fireElement.activeSelf);
        shine_Nature.SetActive(natureElement.activeSelf);
        shine_Water.SetActive(waterElement.activeSelf);
    }


    /// <summary>
    /// Puts each bracketed section on a new line and wraps it in a rich-text colour tag, keeping
    /// the brackets. The first four sections get green, purple, orange and cyan, and any later ones
    /// fall back to green. Example: 'Hit [10] then [5]' becomes 'Hit
    /// \r\n&lt;color=green&gt;[10]&lt;/color&gt; then \r\n&lt;color=purple&gt;[5]&lt;/color&gt;'.
    /// </summary>
    public string skillDescriptionColorReplacer(string theText)
    {
        int colorCount = 0;
        for(var i = 0; i<theText.Length; i++)
        {
            if (theText[i] == '[')
            {
                string rep = "\r\n<color=green>";
                if (colorCount == 0)
                    rep = "\r\n<color=green>";
                if (colorCount == 1)
                    rep = "\r\n<color=purple>";
                if (colorCount == 2)
                    rep = "\r\n<color=orange>";
                if (colorCount == 3)
                    rep = "\r\n<color=cyan>";

                // Moving i forward by the inserted length makes it point at the same '[' again, so
                // that bracket is not handled twice.
                theText = theText.Insert(i, rep);
                i += rep.Length ;
                colorCount++;
            }
                

            // The closing tag goes after ']', so the bracket itself stays coloured. The inserted
            // tag holds no brackets, so scanning over it changes nothing.
            if (theText[i] == ']')
                theText = theText.Insert(i + 1, "</color>");
        }


        return theText;
    } 
    
    
    /// <summary>
    /// Replaces three kinds of tagged percentage: &lt;n&gt; uses the hero's element damage,
    /// &gt;n&lt; the hero's damage, and ~n~ the hero's health with the health label. With a reference
    /// hero, the text shows the computed value in blue together with the percent; without one, it
    /// shows only the percent and the label.
    /// </summary>
    public string skillDescriptionAttributeReplacer (string theText)
    {
        // All three match collections are taken from the text before any replacement is made.
        MatchCollection elementalDamageMatches = Regex.Matches(theText, @"<([0-9]\d*(\.\d+)?)>");
        MatchCollection damageMatches = Regex.Matches(theText, @">([0-9]\d*(\.\d+)?)<");
        MatchCollection healthMatches = Regex.Matches(theText, @"~([0-9]\d*(\.\d+)?)~");


        
        float analyseValue=0;
        string finalString;
        RegexOptions rgo = RegexOptions.None;
        Hero refHero = null;
        // Active and ultimate skills take their hero from the skill itself. Passive ones use the
        // skill panel's current hero, which may be null.
        if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.active || mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate)
        {
            refHero = mySkillMetaData.getAssociatedHero();
        }
        else
        {
            if (UI_CanvasOverlay.Instance.SkillPanel != null)
                refHero = UI_CanvasOverlay.Instance.SkillPanel.CurrentHero;
        }

        foreach (Match m in elementalDamageMatches)
        {
            // Example: '<150>' parses to 150 with the invariant culture. With an element damage of
            // 40 the value is 150 / 100 * 40 = 60, which the '##.##' format prints as '60'; a
            // result of 0.5 would print as '.5'.
            analyseValue = float.Parse(m.Value.Replace("<", string.Empty).Replace(">", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);

            // The actual-value template gets the coloured value, the raw percent and the label as
            // arguments 0, 1 and 2. The percent template gets the percent and the label as 0 and
            // 1.
            if (refHero != null)
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>",(analyseValue / 100f)*  refHero.Attribute_ElementDamage.CurrentValue), analyseValue, Singleton<TextDatabase>.Instance.uielementData.elementattack);
            else
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, analyseValue, Singleton<TextDatabase>.Instance.uielementData.elementattack); 
            // m.Value is used as the pattern, so every occurrence of the same tag is replaced at
            // once.
            theText = Regex.Replace(theText, m.Value, finalString, rgo);
        } 
        
        
        foreach (Match m in damageMatches)
        {
            analyseValue = float.Parse(m.Value.Replace("<", string.Empty).Replace(">", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);

            if (refHero != null)
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>", (analyseValue / 100f) * refHero.Attribute_Damage.CurrentValue), analyseValue, Singleton<TextDatabase>.Instance.uielementData.attack);
            else
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, analyseValue, Singleton<TextDatabase>.Instance.uielementData.attack);
            
            theText = Regex.Replace(theText, m.Value, finalString, rgo);
        }

        foreach (Match m in healthMatches)
        {
            // Only the tildes are stripped here, since this tag has no angle brackets.
            analyseValue = float.Parse(m.Value.Replace("~", string.Empty), NumberStyles.Any, CultureInfo.InvariantCulture);

            if (refHero != null)
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardactualvalue, string.Format("<color=blue>{0:##.##}</color>", (analyseValue / 100f) * refHero.GetAttribute(CharacterAttributeName.Health).CurrentValue), analyseValue, Singleton<TextDatabase>.Instance.uielementData.health);
            else
                finalString = string.Format(Singleton<TextDatabase>.Instance.uielementData.skillcardpercent, analyseValue, Singleton<TextDatabase>.Instance.uielementData.health);

            theText = Regex.Replace(theText, m.Value, finalString, rgo);
        }
        return theText;
    }

    /// <summary>
    /// Must be called before the equip buttons are used in battle, because those handlers use
    /// battleHero.
    /// </summary>
    public void SetHero(Hero h)
    {
        battleHero = h;
    }

    /// <summary>
    /// Slot 0 takes active skills and slot 1 ultimate ones; any other genre does nothing. In battle
    /// the hero comes from SetHero, and elsewhere from the skill panel's CurrentHero.
    /// </summary>
    public void OnPressEquip()
    {
        if (BattleController.Instance != null)
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.active)
            {
                battleHero.EquipSkill(mySkillMetaData, 0, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }


            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate)
            {
                battleHero.EquipSkill(mySkillMetaData, 1, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
        }
        else
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.active)
            {
                UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 0, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();

            }


            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.ultimate)
            {
                UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 1, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
        }

    }

    /// <summary>
    /// Equips a passive skill into slot 2, choosing the hero the same way as OnPressEquip.
    /// </summary>
    public void OnPressPassiveI()
    {
        if (BattleController.Instance != null)
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
            {
                battleHero.EquipSkill(mySkillMetaData, 2, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
                
        }
        else
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
            {
                UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 2, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
                
        }
    }

    
    /// <summary>
    /// Same as OnPressPassiveI, but into slot 3.
    /// </summary>
    public void OnPressPassiveII()
    {
        if (BattleController.Instance != null)
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
            {
                battleHero.EquipSkill(mySkillMetaData, 3, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
                
        }
        else
        {
            if (mySkillMetaData.SkillGenre == SkillMetaData.Genre.passive)
            {
                UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.EquipSkill(mySkillMetaData, 3, currentSkillLevel);
                AnalyticsManager.equipSkillTutorial(mySkillMetaData);
                skillChange();
            }
                
        }
    }

    public void OnPressInfoButton()
    {
        // The panel is shown before it is initialised with the loaded skill.
        UI_SkillDescriptionPanel.Instance.showPanel();
        UI_SkillDescriptionPanel.Instance.initPanel(mySkillMetaData);
    }

    public void OnPressSkillDustButton()
    {
        UI_SkillDescriptionPanel.Instance.showPanel();
        // Same panel, initialised for the dust view instead.
        UI_SkillDescriptionPanel.Instance.initDustPanel(mySkillMetaData);
    }

    /// <summary>
    /// Unequips every skill of the skill panel's current hero, then closes the card once through
    /// skillChange.
    /// </summary>
    public void UnequipAll()
    {
        foreach(HeroSkilData hsd in UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.Skills)
        {
            UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.UnequipSkill(hsd);

        }
        skillChange();
    }
    /// <summary>
    /// Every equip path ends here. Listeners hear of the change first, then of the closing with the
    /// skill ID, and then the card hides. The close event is skipped when no skill has been loaded.
    /// </summary>
    public void skillChange()
    {

        if (OnSkillChanged != null)
            OnSkillChanged();
        if (OnSkillCardClosed != null && mySkillMetaData != null)
            OnSkillCardClosed(mySkillMetaData.ID);
        hidePanel();
    }

    public void clearEquippables()
    {
        // Destroy takes effect at the end of the frame, so the old portraits still exist until
        // then.
        foreach (Transform t in equippableGroup)
            Destroy(t.gameObject);
    }

    /// <summary>
    /// Adds one portrait using the hero's DialogIcon. Child 0 of the prefab is a notice label,
    /// shown only outside battle when this hero already has the skill equipped.
    /// </summary>
    public void addEquippable(Hero h,bool greyscale)
    {
        GameObject equippableClone = Instantiate(equippablePrefab);
        equippableClone.transform.SetParent(equippableGroup);
        equippableClone.transform.localScale = Vector3.one;
        equippableClone.transform.GetChild(0).gameObject.SetActive(false);
        foreach (HeroSkilData hsd in h.Skills)
        {
            if (hsd.id == mySkillMetaData.ID)
            {
                if (SingleInstance<BattleController>.Instance == null)
                {
                    equippableClone.transform.GetChild(0).gameObject.SetActive(true);
                    equippableClone.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = TextDatabase.Instance.uielementData.equippableNotice;
                }
            }
        }

        // Greyscale 1 marks a hero the player does not own, 0 an owned one.
        if (greyscale)
            equippableClone.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
        else
            equippableClone.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);

        
        equippableClone.GetComponent<Image>().sprite = h.DialogIcon; 

    }

    /// <summary>
    /// Epic uses frame_rare and the rare text, and any rarity other than common or epic falls
    /// through to legendary.
    /// </summary>
    public void setRarity(SkillMetaData.Rarity rarity)
    {
        if (rarity == SkillMetaData.Rarity.common)
        {

            cardFrame.sprite = frame_common;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.normal;
        }
        else if (rarity == SkillMetaData.Rarity.epic)
        {
            cardFrame.sprite = frame_rare;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.rare;
            
        } else
        {
            cardFrame.sprite = frame_legendary;
            rarityText.text = Singleton<TextDatabase>.Instance.uielementData.legendary;
        }
    }

    /// <summary>
    /// Later steps override earlier ones: defaults first, then the borrowed early exit, the genre
    /// choice, and finally the hero checks. The parameter receives loadSkill's isFromGachaReward
    /// flag, and when true it hides the passive slot buttons.
    /// </summary>
    public void setButtons(SkillMetaData smd,bool isFromSkillReplacer)
    {
        
        infoButton.SetActive(false);
        if (skilldustButton != null)
            skilldustButton.SetActive(true);

		// A borrowed card shows only info; returning here skips the hero checks below.
		if (isBorrowed)
		{
			equipButton.SetActive(false);
			passiveIButton.SetActive(false);
			passiveIIButton.SetActive(false);
			infoButton.SetActive(true);

            if (skilldustButton != null)
                skilldustButton.SetActive(false);
            return;
		}
		
        if (smd.SkillGenre == SkillMetaData.Genre.passive)
        {
            equipButton.SetActive(false);
            if (isFromSkillReplacer)
            {
                passiveIButton.SetActive(false);
                passiveIIButton.SetActive(false);
            }
            else
            {
                passiveIButton.SetActive(true);
                passiveIIButton.SetActive(true);
            }

            
        }
        else
        {
            equipButton.SetActive(true);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);

        }

        if (smd.Level >= smd.MaxLevel)
            skillDustButtonImage.sprite = sprite_maxedSkill;
        else
            skillDustButtonImage.sprite = sprite_nonMaxedSkill;


        // With a skill panel present, a missing hero hides all equip buttons, and so does a hero
        // that already has this skill. Without an overlay or panel, the main equip and info
        // buttons show and the dust button hides.
        if (UI_CanvasOverlay.Instance != null && UI_CanvasOverlay.Instance.SkillPanel != null)
        {
            if (UI_CanvasOverlay.Instance.SkillPanel.CurrentHero == null)
            {
                equipButton.SetActive(false);
                passiveIButton.SetActive(false);
                passiveIIButton.SetActive(false);
            }
            else
            {

                foreach (HeroSkilData hsd in UI_CanvasOverlay.Instance.SkillPanel.CurrentHero.Skills)
                {
                    if (hsd.id.Equals(mySkillMetaData.ID))
                    {
                        equipButton.SetActive(false);
                        passiveIButton.SetActive(false);
                        passiveIIButton.SetActive(false);
                    }
                }
            }
        }
        else
        {
            equipButton.SetActive(true);
            passiveIButton.SetActive(false);
            passiveIIButton.SetActive(false);
            infoButton.SetActive(true);

            if (skilldustButton != null)
                skilldustButton.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every element icon, shows the one for eType and applies the element colours. For
    /// common, epic or legendary rarity, both background colours are then overwritten with rarity
    /// colours, so element colours remain only for any other rarity value.
    /// </summary>
    public void setElement(ElementType eType)
    {
        foreach (Transform t in elementGroup)
            t.gameObject.SetActive(false);

        if(eType == ElementType.Fire)
        {
            fireElement.SetActive(true);
            bgUpper.color = fire_bgTop;
            bgLower.color = fire_bgBot;
        }

        if(eType == ElementType.Water)
        {
            waterElement.SetActive(true);
            bgUpper.color = water_bgTop;
            bgLower.color = water_bgBot;
        }
        
        if(eType == ElementType.Electricity)
        {
            electricElement.SetActive(true);
            bgUpper.color = electric_bgTop;
            bgLower.color = electric_bgBot;
        }

        if(eType == ElementType.Nature)
        {
            natureElement.SetActive(true);
            bgUpper.color = nature_bgTop;
            bgLower.color = nature_bgBot;
        }



        if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.common)
        {
            bgUpper.color = rarity_common_top;
            bgLower.color = rarity_common_bot;
        }
        else if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.epic)
        {

            bgUpper.color = rarity_epic_top;
            bgLower.color = rarity_epic_bot;
        }
        else if (mySkillMetaData.SkillRarity == SkillMetaData.Rarity.legendary)
        {

            bgUpper.color = rarity_legendary_top;
            bgLower.color = rarity_legendary_bot;
        }
    }

    public void setLevel(int level)
    {
        // Gems with a sibling index below level are shown in colour and the rest in greyscale:
        // level 3 colours indices 0, 1 and 2.
        foreach (Transform t in levelDiamondGroup)
            if (t.GetSiblingIndex() < level)
                t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            else
                t.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1);
		// All shine gems are hidden as well, so no spinning gem is left active after a redraw.
		if (shine_LevelDiamonds != null)
		{
			foreach(Transform t in shine_LevelDiamonds.transform)
			{
				t.gameObject.SetActive(false);
			}
		}
        
    }

    public void setGenre(SkillMetaData.Genre genre)
    {
        // A genre matching none of the three leaves the previous sprite in place.
        if (genre == SkillMetaData.Genre.active)
            skillGenre.sprite = ballModG;
        if (genre == SkillMetaData.Genre.ultimate)
            skillGenre.sprite = ultimateG;
        if (genre == SkillMetaData.Genre.passive)
            skillGenre.sprite = passiveG;
    }


    /// <summary>
    /// Plays the open sound, shows both layers and pushes a skillCardPanel entry onto the panel
    /// stack; hidePanel removes that entry.
    /// </summary>
    public void showPanel()
    {
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_UI, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_windowOpen), false);
        myAnimator.Play("Panel_Focus", -1, 0);
        background.SetActive(true);
        foreground.SetActive(true);
        SingleInstance<UI_PanelController>.Instance.addPanelToStack(new UI_Panel(UI_Panel.panelType.skillCardPanel));
    }

    /// <summary>
    /// The text and portraits stay as they are until the next loadSkill.
    /// </summary>
    public void hidePanel()
    {        
        background.SetActive(false);
        foreground.SetActive(false);
        SingleInstance<UI_PanelController>.Instance.removePanelFromStack(UI_Panel.panelType.skillCardPanel);
    }
}
