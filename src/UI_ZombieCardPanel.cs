/*
 * Shows one collected zombie card at a time: the tier-prefixed name, element icons, stars, kill
 * progress, current and next bonus, research cost, and a 3D model that the player turns by
 * dragging horizontally. initPanel builds the browse list from the card buttons once, looks up the
 * player's saved ZombieCardMetaData and fills every section. It stores the zombie, tier, card
 * structure and metadata in fields, which updatePanel, research, subCallback and the info button
 * read afterwards, so initPanel must run first. The left and right buttons wrap the index and run
 * animateShift, which slides the image out, reinitialises the panel and slides the image back in.
 * research spends currency through PlayFabManager, with subCallback subscribed as the result
 * handler; on success subCallback adds the missing kills, refreshes this panel and the laboratory
 * panel, and uploads the zipped zombie save.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using TMPro;

public class UI_ZombieCardPanel : UI_Panel
{

	public TextMeshProUGUI zombieName;
	public TextMeshProUGUI cardLevelText;

	public Transform starPanel;
	public GameObject starPrefab;

	/// <summary>
	/// Pairs an element with its icon; both initElementPanel overloads switch on only the icons
	/// whose element matches.
	/// </summary>
	[Serializable]
	public class ElementImage
	{
		public ElementType myElement;
		public Image myImage;
	}
	public ElementImage[] elementImages;

	public GameObject progressBarObject;
	public Image progressBar;
	public Text descriptionText;
	public Text conditionText;
	public TextMeshProUGUI progressText;
	public Text currentBonusText;
	public Text nextBonusText;

	[Serializable]
	public class TierImage
	{
		public int Tier;
		public bool isBoss;
		public Image myImage;
	}

	/// <summary>
	/// These four fields are filled by initPanel and stay null or zero until it first runs.
	/// </summary>
	private ZombieData myZombData;
	private ZombieData.ZombieCardStructure myZCS;
	private ZombieCardMetaData myZCMD;
	private int myTier;

	public Transform ZombieCardButtonParent;

	[Header("Research")]
	public GameObject researchButtonEnabled;
	public GameObject researchButtonDisabled;
	public GameObject researchCostObject;
	public TextMeshProUGUI researchCostText;
	public TextMeshProUGUI researchButtonTextEnabled;
	public TextMeshProUGUI researchButtonTextDisabled;

	/// <summary>
	/// The last cost set by initResearchCost, never below zero; research compares it with the gold
	/// balance and spends exactly this amount.
	/// </summary>
	int currentCost;

	[Header("UI Controls")]
	public float maxDragMagnitude;
	public float dragMultiplier;

	/// <summary>
	/// The screen point where the current drag began; dragDiff is measured from this point and not
	/// from the previous frame, so a finger held still away from the start keeps the model
	/// rotating.
	/// </summary>
	Vector3 startPosition;
	bool isDragging;
	Vector3 dragDiff;

	[Header("Animation")]
	public Transform costumeImage;
	public Transform leftPosition;
	public Transform rightPosition;
	public Transform centerPosition;
	public float enterExitTime;

	/// <summary>
	/// While true, both arrow buttons ignore presses, so a new shift cannot start in the middle of
	/// a slide.
	/// </summary>
	bool isAnimating;

	/// <summary>
	/// Index into validZombieDataForThisPanel; initPanel sets it to the position of the shown card,
	/// or to 0 when the card is not in the list.
	/// </summary>
	int currentIndex;
	List<UI_ZombieCardButton> validZombieDataForThisPanel;

	/// <summary>
	/// Steps back and wraps from the first card to the last, for example from index 0 to index 4
	/// when five cards are valid.
	/// </summary>
	public void onPressLeftButton()
	{
		if (isAnimating) return;

		if (currentIndex == 0)
		{
			currentIndex = validZombieDataForThisPanel.Count - 1;
		}
		else
		{
			currentIndex--;
		}

		//when the zombie is viewed, it is no longer new
		validZombieDataForThisPanel[currentIndex].myZCMD.isNew = false;
		// Refreshes the button's label now that the card is no longer new.
		validZombieDataForThisPanel[currentIndex].updateLevelText();

		// The current image leaves toward rightPosition and the next card enters from
		// leftPosition.
		StartCoroutine(animateShift(validZombieDataForThisPanel[currentIndex].myZombieData, validZombieDataForThisPanel[currentIndex].myTier, rightPosition, leftPosition));

	}
	/// <summary>
	/// Steps forward and wraps from the last card back to index 0; the image leaves to the left and
	/// enters from the right.
	/// </summary>
	public void onPressRightButton()
	{
		if (isAnimating) return;

		if (currentIndex == validZombieDataForThisPanel.Count - 1)
		{
			currentIndex = 0;
		}
		else
		{
			currentIndex++;
		}

		//when the zombie is viewed, it is no longer new
		validZombieDataForThisPanel[currentIndex].myZCMD.isNew = false;
		validZombieDataForThisPanel[currentIndex].updateLevelText();

		StartCoroutine(animateShift(validZombieDataForThisPanel[currentIndex].myZombieData, validZombieDataForThisPanel[currentIndex].myTier, leftPosition, rightPosition));
	}

	/// <summary>
	/// Runs two slides of enterExitTime each and counts unscaled time, so it still plays when
	/// Time.timeScale is 0. Vector3.Lerp clamps its fraction to 1, so the final frame of each slide
	/// lands exactly on its target.
	/// </summary>
	public IEnumerator animateShift(ZombieData newData, int newTier, Transform exitTransform, Transform enterTransform)
	{
		isAnimating = true;

		float timer = 0;
		Vector3 startPosition = costumeImage.transform.localPosition;
		while (timer < enterExitTime)
		{
			timer += Time.unscaledDeltaTime;
			costumeImage.transform.localPosition = Vector3.Lerp(startPosition, exitTransform.localPosition, timer / enterExitTime);
			yield return null;
		}

		// Clears the rotation left by dragging so that the next model starts facing forward.
		SingleInstance<MapManager>.Instance.modelHandler.resetModelRotation();

		// The panel contents and the model are swapped while the image is off screen.
		initPanel(newData, newTier);

		timer = 0;
		// The image jumps to the entry point and then slides to the center.
		startPosition = enterTransform.localPosition;
		while (timer < enterExitTime)
		{
			timer += Time.unscaledDeltaTime;
			costumeImage.transform.localPosition = Vector3.Lerp(startPosition, centerPosition.localPosition, timer / enterExitTime);
			yield return null;
		}

		isAnimating = false;

		yield break;
	}

	/// <summary>
	/// Polls input every frame for as long as foreground is active, then ends by itself; showPanel
	/// starts a new one each time. Only the first touch is read on touch devices.
	/// </summary>
	IEnumerator updateCoroutine()
	{
		while (foreground.activeSelf)
		{
			if(Input.touchSupported == false)
			{
				//pc controls
				if (Input.GetMouseButtonDown(0))
				{
					startPosition = Input.mousePosition;
					isDragging = true;
				}
				if (isDragging)
				{
					// Including the release frame lets dragDiff update once more; on the following
					// frame isDragging turns off.
					if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
					{
						dragDiff = Input.mousePosition - startPosition;
					}
					else
					{
						isDragging = false;
					}
				}

			}
			else if(Input.touchSupported == true)
			{
				//mobile device with touch controls
				if(Input.touchCount >= 1)
				{
					TouchPhase phase = Input.GetTouch(0).phase;

					if(phase == TouchPhase.Began)
					{
						startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
						isDragging = true;
					}

					if(isDragging)
					{
						// Every touch phase is listed, so dragDiff updates on each frame while a
						// touch exists; isDragging clears only when no touch remains.
						if (phase == TouchPhase.Began || phase == TouchPhase.Moved || phase == TouchPhase.Stationary || phase == TouchPhase.Ended || phase == TouchPhase.Canceled)
						{
							Vector3 currentPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y, 0);
							dragDiff = currentPosition - startPosition;
						}
					}

				}
				else
				{
					isDragging = false;
				}
			}

			if (isDragging)
			{
				// Subtracts the clamped drag times dragMultiplier from the Y angle on every
				// dragging frame. For example, dragDiff.x of 200 with a limit of 50 and a
				// multiplier of 0.1 turns the model by -5 degrees per frame.
				SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation = Quaternion.Euler(SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation.eulerAngles - new Vector3(0, Mathf.Clamp(dragDiff.x, -maxDragMagnitude, maxDragMagnitude) * dragMultiplier, 0));
			}

			yield return null;
		}
	}

	public void initPanel(ZombieData zombData, int tier)
	{
		// The list is built only on the first call, or again when it is empty.
		// GetComponentsInChildren without includeInactive collects only active buttons, and
		// buttons whose isValidCard is false are then removed.
		if(validZombieDataForThisPanel == null || validZombieDataForThisPanel.Count == 0)
		{
			//initialize the list
			validZombieDataForThisPanel = new List<UI_ZombieCardButton>(ZombieCardButtonParent.GetComponentsInChildren<UI_ZombieCardButton>());
			validZombieDataForThisPanel.RemoveAll((UI_ZombieCardButton uzcb) => uzcb.isValidCard == false);
		}

		//set the panel's zombie name and element type
		currentIndex = validZombieDataForThisPanel.FindIndex((UI_ZombieCardButton uzcb) => uzcb.myZombieData == zombData && uzcb.myTier == tier);
		
		//the card is not in the valid card list, fall back to the first one
		if(currentIndex == -1)
		{
			currentIndex = 0;
		}

		myZombData = zombData;

		myTier = tier;
		// The tier's card structure supplies the kill thresholds, the gold per zombie, the model
		// offset and the scale used below.
		myZCS = zombData.getZombieCardStructure(tier);

		// getPrefix returns a format string with a {0} slot for the localized name looked up by
		// the zombie's name key.
		zombieName.text = string.Format(getPrefix(tier), Singleton<TextDatabase>.Instance.uielementDict["z_" + zombData.name + "_n"]);

		conditionText.text = Singleton<TextDatabase>.Instance.uielementData.killzombies + Singleton<TextDatabase>.Instance.uielementData.upgradesuffix;

		// When a zombie has replaceable elements, every one of them gets an icon; otherwise only
		// its single element is shown.
		if(zombData.replacableElements.Count > 0)
		{
			initElementPanel(zombData.replacableElements);
		}
		else
		{
			initElementPanel(zombData.Element);
		}
			
		Vector3 offset;
		// The offset needs at least three values; with fewer, the model sits at zero offset.
		if (myZCS.modelOffsetXYZ.Count > 2)
		{
			offset = new Vector3(myZCS.modelOffsetXYZ[0], myZCS.modelOffsetXYZ[1], myZCS.modelOffsetXYZ[2]);
		}
		else
		{
			offset = Vector3.zero;
		}

		myZCMD = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmd) => zcmd.zombieName == zombData.name && zcmd.zombieTier == tier);
		
		initStarPanel(myZCMD.zombieTier);
		// Progress is measured inside the current level. With thresholds [10, 25, 50], cardLevel 1
		// and 18 kills, the values passed are 18-10=8 and 25-10=15, so the bar fills to 8/15 and
		// the text shows 7 kills left.
		initProgressBar(myZCMD.zombieKills - myZCMD.prevNeededAmount(myZCS.killsPerUpgrade), myZCMD.neededAmount(myZCS.killsPerUpgrade) - myZCMD.prevNeededAmount(myZCS.killsPerUpgrade));
		initTierAndDescription(tier, zombData);
		// The cost is gold per zombie times the kills still missing. For example, 4 gold and 7
		// missing kills give 28; surplus kills give a negative cost, which initResearchCost raises
		// to 0.
		initResearchCost(myZCS.goldPerZombie * (myZCMD.neededAmount(myZCS.killsPerUpgrade) - myZCMD.zombieKills));

		SingleInstance<MapManager>.Instance.modelHandler.setCustomModel(zombData.name, offset, myZCMD.zombieTier, zombData.getZombieCardStructure(tier).scale);
		SingleInstance<MapManager>.Instance.modelHandler.activate();
	}

	/// <summary>
	/// Tier 2 gets the elite format and tier 3 the master format; every other tier gets a bare
	/// "{0}", so the name shows unchanged.
	/// </summary>
	string getPrefix(int tier)
	{
		if (tier == 2)
		{
			return Singleton<TextDatabase>.Instance.uielementData.prefix_elite;
		}
		else if (tier == 3)
		{
			return Singleton<TextDatabase>.Instance.uielementData.prefix_master;
		}
		else
		{
			return "{0}";
		}
	}

	/// <summary>
	/// Redraws only the parts that research changes, reusing the stored zombie and tier without
	/// rebuilding the list or the model.
	/// </summary>
	public void updatePanel()
	{
		initStarPanel(myZCMD.zombieTier);
		initProgressBar(myZCMD.zombieKills - myZCMD.prevNeededAmount(myZCS.killsPerUpgrade), myZCMD.neededAmount(myZCS.killsPerUpgrade) - myZCMD.prevNeededAmount(myZCS.killsPerUpgrade));
		initTierAndDescription(myTier, myZombData);
		initResearchCost(myZombData.getZombieCardStructure(myTier).goldPerZombie * (myZCMD.neededAmount(myZCS.killsPerUpgrade) - myZCMD.zombieKills));
	}

	public void initElementPanel(List<ElementType> availableElements)
	{
		//start by turning off all element icons
		foreach (ElementImage elementImage in elementImages)
		{
			elementImage.myImage.gameObject.SetActive(false);
		}

		//loop through the list of the zombie's available elements
		foreach (ElementType e in availableElements)
		{
			//for each element icon
			foreach (ElementImage elementImage in elementImages)
			{
				//if they match, turn on the icon
				if (elementImage.myElement == e)
				{
					elementImage.myImage.gameObject.SetActive(true);
				}

			}
		}
	}

	public void initElementPanel(ElementType element)
	{

		//start by turning off all element icons
		foreach (ElementImage elementImage in elementImages)
		{
			elementImage.myImage.gameObject.SetActive(false);
		}

		//for each element icon
		foreach (ElementImage elementImage in elementImages)
		{
			//if they match, turn on the icon
			if (elementImage.myElement == element)
			{
				elementImage.myImage.gameObject.SetActive(true);
			}

		}
	}

	/// <summary>
	/// Tiers 2 and 3 pick the elite or master description key, while tier 1 or lower and every boss
	/// use the base key. The local variable level is cardLevel minus one, a zero-based index into
	/// valuePerUpgrade, so cardLevel 0 gives -1 and shows no current bonus.
	/// </summary>
	public void initTierAndDescription(int tier, ZombieData zombData)
	{
		//set the panel's description
		if(tier == 2)
		{
			descriptionText.text = Singleton<TextDatabase>.Instance.uielementDict["z_" + zombData.name + "_ed"];
		}
		if (tier == 3)
		{
			descriptionText.text = Singleton<TextDatabase>.Instance.uielementDict["z_" + zombData.name + "_md"];
		}

		if (tier <= 1 || zombData.isBoss) //if its boss, show the description of base tier
		{
			descriptionText.text = Singleton<TextDatabase>.Instance.uielementDict["z_" + zombData.name + "_bd"];
		}

		// The level is read through the save's getZombieCardMetaData by name and tier, not through
		// myZCMD.
		int level = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.getZombieCardMetaData(zombData.name, tier).cardLevel - 1;
		cardLevelText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.specificlevel, level + 1);

		// Picks the structure whose associatedTier equals the tier, which supplies the bonus
		// values and their type.
		var zcs = zombData.tiers.Find((ZombieData.ZombieCardStructure structure) => structure.associatedTier == tier);

		if (level >= 0)
		{
			if(level < zcs.valuePerUpgrade.Count)
			{
				currentBonusText.text = createBonusText(zcs.valuePerUpgrade[level], zcs.type);
			}
			else
			{
				currentBonusText.text = createBonusText(zcs.valuePerUpgrade[zcs.valuePerUpgrade.Count - 1], zcs.type);
			}
		}
		else
		{
			currentBonusText.text = Singleton<TextDatabase>.Instance.uielementData.nobonus;
		}

		// Moves to the next level's index. With three values and cardLevel 3, the current bonus
		// uses index 2 and the next index is 3, so the next-bonus text is empty.
		level++;
		if (level < zcs.valuePerUpgrade.Count)
		{
			nextBonusText.text = createBonusText(zcs.valuePerUpgrade[level], zcs.type);
		}
		else
		{
			nextBonusText.text = string.Empty;
		}

	}

	/// <summary>
	/// Percentage types multiply the value by 100, so 0.05 HeroAttack shows "+5%", while the flat
	/// types print the raw value. Cooldown reduction and zombie health reduction use a minus sign,
	/// and an unlisted type returns an empty string. The value is wrapped in a green rich-text
	/// color tag.
	/// </summary>
	public string createBonusText(float value, ZombieData.ZombieCardType type)
	{

		switch (type)
		{
			case ZombieData.ZombieCardType.GlobalRewardMultiplier:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_GlobalRewardMultiplier_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroCritChance:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroCritChance_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroCritDamage:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroCritDamage_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroEnergyDropChance:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroEnergyDropChance_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroHealth:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroHealth_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroFlatHealth:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroFlatHealth_b, "<color=#00ff00ff>+" + (value).ToString() + "</color>");
			case ZombieData.ZombieCardType.HeroAttack:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroAttack_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroFlatAttack:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroFlatAttack_b, "<color=#00ff00ff>+" + (value).ToString() + "</color>");
			case ZombieData.ZombieCardType.HeroElement:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroElement_b, "<color=#00ff00ff>+" + (value * 100).ToString() + "%</color>");
			case ZombieData.ZombieCardType.HeroFlatElement:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroFlatElement_b, "<color=#00ff00ff>+" + (value).ToString() + "</color>");
			case ZombieData.ZombieCardType.HeroSkillCooldownReduction:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_HeroSkillCooldownReduction_b, "<color=#00ff00ff>-" + (value).ToString() + "</color>");
			case ZombieData.ZombieCardType.ZombieHealthReduction:
				return string.Format(Singleton<TextDatabase>.Instance.uielementData.z_ZombieHealthReduction_b, "<color=#00ff00ff>-" + (value * 100).ToString() + "%</color>");
			default:
				return string.Empty;
		}



	}

	/// <summary>
	/// Destroy takes effect at the end of the frame, so removing the children while iterating
	/// starStarPanel's transforms is allowed. SetParent keeps the world transform, which is why
	/// localScale is reset to one afterwards.
	/// </summary>
	public void initStarPanel(int amount)
	{
		//delete all star images in the panel
		foreach (Transform star in starPanel)
		{
			Destroy(star.gameObject);
		}

		//initialize new ones equal to the number of stars
		for (int i = 0; i < amount; i++)
		{
			GameObject temp = Instantiate(starPrefab, this.transform.position, transform.rotation);
			temp.transform.SetParent(starPanel);
			temp.transform.localScale = Vector3.one;
		}


	}

	/// <summary>
	/// The fill ratio uses the raw counts, while the text clamps first, so the remaining count it
	/// shows never drops below zero.
	/// </summary>
	public void initProgressBar(int currentAmount, int maximumAmount)
	{

		progressBar.fillAmount = (float)currentAmount / maximumAmount;

		//if the current amount is greater than the maximum amount, it means the player has unused kills
		//do not display these, display zero instead
		if(currentAmount > maximumAmount)
		{
			currentAmount = maximumAmount;
		}

		progressText.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.zombietonextlv, (maximumAmount - currentAmount));
	}

	/// <summary>
	/// The card counts as maxed when cardLevel reaches the number of kill thresholds; then the
	/// progress bar is hidden and the disabled button reads maxed. Otherwise a cost above the gold
	/// balance shows the disabled button and colors the price with tooPoorColor, and an affordable
	/// cost shows the enabled button.
	/// </summary>
	public void initResearchCost(int cost)
	{
		if(cost < 0)
		{
			cost = 0;
		}

		if(myZCMD.cardLevel >= myZombData.getZombieCardStructure(myTier).killsPerUpgrade.Count)
		{
			//researching is at maximum level, can't continue
			researchCostObject.SetActive(false);
			researchCostText.text = string.Empty;
			researchButtonTextDisabled.text = Singleton<TextDatabase>.Instance.uielementData.maxed;
			researchButtonDisabled.SetActive(true);
			researchButtonEnabled.SetActive(false);
			progressBarObject.SetActive(false);
		}
		else
		{
			progressBarObject.SetActive(true);
			researchCostObject.SetActive(true);
			currentCost = cost;
			researchCostText.text = cost.ToString();
			if (cost > Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
			{
				researchButtonDisabled.SetActive(true);
				researchButtonEnabled.SetActive(false);
				researchButtonTextDisabled.text = Singleton<TextDatabase>.Instance.uielementData.upgradenow;
				researchCostText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
			}
			else
			{
				researchButtonDisabled.SetActive(false);
				researchButtonEnabled.SetActive(true);
				researchButtonTextEnabled.text = Singleton<TextDatabase>.Instance.uielementData.upgradenow;
				researchCostText.color = Color.white;
			}
		}
		
	}

	/// <summary>
	/// The info panel is shown first and then given the stored zombie and tier.
	/// </summary>
	public void onPressInfoButton()
	{
		SingleInstance<UI_CanvasOverlay>.Instance.ZombieInfoPanel.Show();
		SingleInstance<UI_CanvasOverlay>.Instance.ZombieInfoPanel.initZombie(myZombData, myTier);
	}

	/// <summary>
	/// Proceeds only when currentCost is within the player's gold. When the cost is 0 it skips the
	/// server and calls subCallback directly as a success, and subCallback always removes the
	/// subscription added here.
	/// </summary>
	public void research()
	{
		if (currentCost <= Singleton<GlobalGameController>.Instance.CurrentPlayer.bank[ItemType.gold])
		{
			if (myZCMD != null)
			{
				if (currentCost > 0)
				{
					PlayFabManager.onSubtractCurrencyCallback += subCallback;
					Singleton<PlayFabManager>.Instance.subtractCurrency("GC", currentCost, true);
				}
				else
				{
					subCallback(string.Empty, 0, true);
				}
			}
			else
			{
				Debug.LogError("Could not find the zombie card to research");
			}
		}
	}
	/// <summary>
	/// Adds exactly the missing kills so that upgradeCount crosses the current threshold and raises
	/// the card by one level. Only the "zombie" title data key is uploaded, and the handler
	/// unsubscribes whether or not the subtraction succeeded.
	/// </summary>
	public void subCallback(string _code, int _amount, bool successful)
	{
		if (successful)
		{
			//increase the data according to the amount needed ingame
			int killAmount = myZCMD.neededAmount(myZCS.killsPerUpgrade) - myZCMD.zombieKills;
			// When there are already surplus kills, nothing extra is added.
			if (killAmount < 0) killAmount = 0;
			myZCMD.upgradeCount(killAmount, myZombData.getKillsPerUpgrade(myTier));
			updatePanel();
			SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updateZombiePanel();

			//save the zombie data
			PlayerSaveZipper saveZip = new PlayerSaveZipper();
			Dictionary<string, string> dump = new Dictionary<string, string>() { { "zombie", saveZip.ZipZombieData() } };
			Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(dump);
		}

		PlayFabManager.onSubtractCurrencyCallback -= subCallback;
	}
	public override void showPanel()
	{
		base.showPanel();
		StartCoroutine(updateCoroutine());
	}

	/// <summary>
	/// Also switches off the model handler that initPanel activated.
	/// </summary>
	public override void hidePanel()
	{
		base.hidePanel();
		SingleInstance<MapManager>.Instance.modelHandler.deactivate();
	}
}
