/*
 * Shows one upgrade card in detail: its name, description, unlock condition, level, progress
 * toward the next level, current and upcoming bonuses, and an upgrade button that costs gold. A
 * horizontal drag turns the card's 3D model. initPanel loads a card and its save entry, then hands
 * off to initProgressBar, initBonusPanel and initResearchCost, and updatePanel runs those again
 * after an upgrade. The left and right buttons cycle through the sibling cards found under the
 * parent passed to initPanel, sliding the model out and back in. research spends gold through
 * PlayFab, and subCallback then applies the upgrade, refreshes the laboratory panels and uploads
 * the upgrade save data.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UI_PropCardPanel : UI_Panel {

	public TextMeshProUGUI propName;
	public TextMeshProUGUI cardLevelText;

	public GameObject progressBarObject;
	public GameObject progressGroup;
	public Image progressBar;
	public Text conditionText;
	public Text descriptionText;
	public TextMeshProUGUI progressText;

	int myTier;

	[Header("Bonus")]
	public GameObject propBonusPrefab;
	public Transform currentBonusPanel;
	public Transform nextBonusPanel;
	public Color activeColor;
	public Color nextColor;
	public Color deactiveColor;

	public Text currentBonusText;
	public Text nextBonusText;


	[Header ("Research")]
    public GameObject researchButtonEnabled;
    public GameObject researchButtonDisabled;
	public GameObject researchCostObject;
	public TextMeshProUGUI researchCostText;
	public TextMeshProUGUI researchButtonTextEnabled;
	public TextMeshProUGUI researchButtonTextDisabled;

	/// <summary>
	/// The cost set by the last initResearchCost call; research checks this value and spends it.
	/// </summary>
	int currentCost;

	[Header("UI Controls")]
	public float maxDragMagnitude;
	public float dragMultiplier;

	/// <summary>
	/// The screen position where the current press or touch began; dragDiff is measured from here,
	/// not from the previous frame.
	/// </summary>
	Vector3 startPosition;
	bool isDragging;
	Vector3 dragDiff;


	ResearchData myRD;

	researchMetaData myRMD;

	int researchLevel;

    [Header("Special")]
    public bool useAdvVersion = false;
    public GameObject simplePanel;
    public GameObject advPanel;


	// Animation
	[Header("Animation")]
	public Transform costumeImage;
	public Transform leftPosition;
	public Transform rightPosition;
	public Transform centerPosition;
	public float enterExitTime;
	/// <summary>
	/// Stays set for the whole animateShift run, so the left and right buttons ignore presses until
	/// the run ends.
	/// </summary>
	bool isAnimating = false;
	int currentIndex;

	/// <summary>
	/// The parent whose UI_PropCardButton children form the cycling list; initPanel rebuilds the
	/// list only when it gets a different parent.
	/// </summary>
	Transform PropCardButtonParent;
	List<UI_PropCardButton> validPropCardButtonsForThisPanel;

	public void onPressLeftButton() {
		if (isAnimating)
			return;

		// Wraps from the first card to the last; for example, with 4 cards index 0 becomes 3.
		if (currentIndex == 0) {
			currentIndex = validPropCardButtonsForThisPanel.Count - 1;
		}
		else {
			currentIndex--;
		}

		// Viewing a card clears its new flag and refreshes its button before the shift starts.
		if (validPropCardButtonsForThisPanel[currentIndex].myRMD != null)
			validPropCardButtonsForThisPanel[currentIndex].myRMD.isNew = false;
		validPropCardButtonsForThisPanel [currentIndex].updateLevelText ();
		// Moving left sends the current model out to the right position and brings the next one in
		// from the left.
		StartCoroutine (animateShift (validPropCardButtonsForThisPanel [currentIndex].myResearchData, rightPosition, leftPosition));
	}
	public void onPressRightButton() {
		if (isAnimating)
			return;

		if (currentIndex == validPropCardButtonsForThisPanel.Count - 1) {
			currentIndex = 0;
		}
		else {
			currentIndex++;
		}

		if (validPropCardButtonsForThisPanel[currentIndex].myRMD != null)
			validPropCardButtonsForThisPanel[currentIndex].myRMD.isNew = false;
		validPropCardButtonsForThisPanel [currentIndex].updateLevelText ();
		// Mirror of the left button: the model goes out to the left and the next comes in from the
		// right.
		StartCoroutine (animateShift (validPropCardButtonsForThisPanel [currentIndex].myResearchData, leftPosition, rightPosition));
	}

	public IEnumerator animateShift(ResearchData newData, Transform exitTransform, Transform enterTransform) {
		isAnimating = true;
		float timer = 0.0f;
		Vector3 startPosition = costumeImage.transform.localPosition;
		while (timer < enterExitTime) {
			// Unscaled time keeps the slide running even when the time scale is zero.
			timer += Time.unscaledDeltaTime;
			costumeImage.transform.localPosition = Vector3.Lerp (startPosition, exitTransform.localPosition, timer / enterExitTime);
			yield return null;
		}

		// The rotation reset and the panel reload happen while the model is off-screen, between
		// the two slides.
		SingleInstance<MapManager>.Instance.modelHandler.resetModelRotation();

		initPanel (newData, PropCardButtonParent);

		timer = 0.0f;
		// The second slide starts from the enter position, so the model jumps there before it
		// moves to the center.
		startPosition = enterTransform.localPosition;
		while (timer < enterExitTime) {
			timer += Time.unscaledDeltaTime;
			costumeImage.transform.localPosition = Vector3.Lerp (startPosition, centerPosition.localPosition, timer / enterExitTime);
			yield return null;
		}
		isAnimating = false;
	}

	IEnumerator updateCoroutine() {
		// Runs once per frame while the panel's foreground object is active and ends once that
		// object is inactive.
		while (foreground.activeSelf) {

			if (!Input.touchSupported) {
				// If we are not dragging, begin drag behavior.
				if (Input.GetMouseButtonDown (0)) {
					startPosition = Input.mousePosition;
					isDragging = true;
				}

				// If we are dragging
				if (isDragging) {
					// Update drag diff when we release or continually hold.
					if (Input.GetMouseButton (0) || Input.GetMouseButtonUp (0)) {
						dragDiff = Input.mousePosition - startPosition;
					}
					// Else cancel this drag.
					else {
						// The release frame still counts as dragging, so the model turns for that
						// frame and stops on the next one.
						isDragging = false;
					}
				}
			}
			else if (Input.touchSupported) {

				if (Input.touchCount >= 1) {

					if (Input.GetTouch (0).phase == TouchPhase.Began) {

						startPosition = new Vector3 (Input.GetTouch (0).position.x, Input.GetTouch (0).position.y, 0.0f);
						isDragging = true;
					}

					if (isDragging) {

						// These conditions cover every touch phase, so dragDiff follows the first
						// touch on every frame it exists; dragging ends only when no touch
						// remains.
						if (Input.GetTouch (0).phase == TouchPhase.Began || Input.GetTouch (0).phase == TouchPhase.Moved || Input.GetTouch (0).phase == TouchPhase.Stationary || Input.GetTouch (0).phase == TouchPhase.Ended || Input.GetTouch (0).phase == TouchPhase.Canceled) {
							dragDiff = new Vector3 (Input.GetTouch (0).position.x, Input.GetTouch (0).position.y, 0.0f) - startPosition;


						}
					}
				} else {

					isDragging = false;
				}
			}

			if (isDragging) {
				// Each frame subtracts the clamped drag times dragMultiplier from the model's Y
				// angle, so the turning speed grows with distance from the press point. Example:
				// with maxDragMagnitude 100 and dragMultiplier 0.05, a drag of 300 pixels to the
				// right gives 100 × 0.05 = 5 degrees per frame.
				SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation = Quaternion.Euler(SingleInstance<MapManager>.Instance.modelHandler.modelStandPoint.localRotation.eulerAngles - new Vector3(0.0f, Mathf.Clamp( dragDiff.x, -maxDragMagnitude, maxDragMagnitude) * dragMultiplier, 0.0f));
			}
			yield return null;
		}
	}

	public void initPanel(ResearchData rData, Transform newParent) {

		if(PropCardButtonParent == null || PropCardButtonParent != newParent) {
			PropCardButtonParent = newParent;
			validPropCardButtonsForThisPanel = new List<UI_PropCardButton> (PropCardButtonParent.GetComponentsInChildren<UI_PropCardButton> ());
		}

		// Cards are matched by ResearchData reference; an unknown card falls back to index 0.
		currentIndex = validPropCardButtonsForThisPanel.FindIndex (upcb => upcb.myResearchData == rData);

		if (currentIndex == -1) {
			currentIndex = 0;
		}

		propName.text = rData.getName();
		descriptionText.text = rData.getDescription();

		// A card with a condition shows it with the upgrade suffix and shows the progress group;
		// without a condition, the text is cleared and the group is hidden.
		if(!string.IsNullOrEmpty(rData.getCondition())) {
			conditionText.text = rData.getCondition() + TextDatabase.Instance.uielementData.upgradesuffix;
            if (progressGroup != null) {
                progressGroup.SetActive(true);
            }
		}
		else {
			conditionText.text = string.Empty;
            if(progressGroup != null) {
                progressGroup.SetActive(false);
            }
		}

        myRD = rData;
		researchLevel = GlobalGameController.Instance.CurrentPlayer.currentSave.getResearchLevel(rData.rType);
		// Clamped so the shown level and the index of the next bonus stay between 0 and the number
		// of upgrades.
		researchLevel = Mathf.Clamp(researchLevel, 0, rData.upgradeList.Length);
		myRMD = GlobalGameController.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Find(r => r.rType == rData.rType);

		// A card with no save entry gets a new one at level 0 with a zero amount, added to the
		// save so that later lookups, research and the upload find it; an existing entry is marked
		// as seen.
		if (myRMD == null) {
			researchMetaData rmd = new researchMetaData ();
			rmd.cardLevel = 0;
			rmd.isNew = true;
			rmd.rAmount = 0;
			rmd.rType = rData.rType;
			GlobalGameController.Instance.CurrentPlayer.currentSave.upData.researchSaveData.Add (rmd);
			myRMD = rmd;
		} else {
			myRMD.isNew = false;
		}

		// Progress counts only within the current level: with a previous threshold of 10, a next
		// threshold of 25 and an amount of 16, the bar shows 6 of 15.
		initProgressBar(myRMD.rAmount - myRMD.prevNeededAmount(rData.upgradeList), myRMD.neededAmount(rData.upgradeList) - myRMD.prevNeededAmount(rData.upgradeList));
        cardLevelText.text = string.Format(TextDatabase.Instance.uielementData.specificlevel, researchLevel);

        initBonusPanel();

		// The cost is the gold per unit times the units still missing for the next threshold; for
		// example, 50 × (25 − 16) = 450.
		initResearchCost(rData.goldCostPerUpgrade * (myRMD.neededAmount(rData.upgradeList) - myRMD.rAmount));

		Vector3 modelOffset;
		// The offset needs at least three entries; otherwise the model gets no offset.
		if (myRD.modelOffsetXYZ.Count > 2) {
			modelOffset = new Vector3 (myRD.modelOffsetXYZ [0], myRD.modelOffsetXYZ [1], myRD.modelOffsetXYZ [2]);
		}
		else {
			modelOffset = Vector3.zero;
		}

		// Without a prefab path, no model is loaded or activated here.
		if (!string.IsNullOrEmpty(myRD.prefabPath)) {
			SingleInstance<MapManager>.Instance.modelHandler.setPropModel (myRD.prefabPath, modelOffset, myRD.scale);
			SingleInstance<MapManager>.Instance.modelHandler.activate ();
		}
	}

	/// <summary>
	/// Refreshes the level, cost, progress and bonuses after the loaded card's amount changes; it
	/// reuses myRD and myRMD, so initPanel must have run first.
	/// </summary>
	public void updatePanel () {
		researchLevel = GlobalGameController.Instance.CurrentPlayer.currentSave.getResearchLevel(myRD.rType);
		researchLevel = Mathf.Clamp(researchLevel, 0, myRD.upgradeList.Length);

		cardLevelText.text = string.Format(TextDatabase.Instance.uielementData.specificlevel, researchLevel);
		initResearchCost(myRD.goldCostPerUpgrade * (myRMD.neededAmount(myRD.upgradeList) - myRMD.rAmount));
		initProgressBar (myRMD.rAmount - myRMD.prevNeededAmount (myRD.upgradeList), myRMD.neededAmount (myRD.upgradeList) - myRMD.prevNeededAmount (myRD.upgradeList));
		initBonusPanel ();
	}

	public void initBonusPanel() {

        int i = 0;

        if (useAdvVersion) {

            advPanel.SetActive(true);
            simplePanel.SetActive(false);
            clearPanel(currentBonusPanel);
            clearPanel(nextBonusPanel);

            // Upgrades the saved amount has reached are listed as current in activeColor; of the
            // rest, the one at index researchLevel is shown as next in nextColor, and the others
            // use deactiveColor.
            foreach (ConditionUpgrade cu in myRD.upgradeList) {
                if (myRMD != null && myRMD.rAmount >= cu.needed) {
                    addPropBonus(cu, currentBonusPanel, activeColor);
                }
                else if (i == researchLevel) {
                    addPropBonus(cu, nextBonusPanel, nextColor);
                }
                else {
                    addPropBonus(cu, nextBonusPanel, deactiveColor);
                }
                i++;
            }
        }
        else {
            advPanel.SetActive(false);
            simplePanel.SetActive(true);
            currentBonusText.text = string.Empty;
            nextBonusText.text = string.Empty;

            List<ConditionUpgrade> allUpgrades = new List<ConditionUpgrade>();

            // An unlocked upgrade replaces an earlier entry with the same paramEnum, so each
            // parameter keeps only its highest unlocked bonus. An upgrade's index is that of the
            // first upgrade with the same needed value.
            foreach (ConditionUpgrade cu in myRD.upgradeList) {

                int index = CustomMethods.FindIndexInArray<ConditionUpgrade>(myRD.upgradeList, cui => cui.needed == cu.needed);
                if (myRMD != null && myRMD.cardLevel > index && allUpgrades.Find(c => c.paramEnum == cu.paramEnum) != null) {
                    allUpgrades.Remove(allUpgrades.Find(c => c.paramEnum == cu.paramEnum));
                }

                allUpgrades.Add(cu);
            }


            // Example with upgrades A (param X), B (param Y) and C (param X): with cardLevel 3, C
            // replaces A, and B and C are both current; with cardLevel 2, A and B are current and
            // C becomes the only next bonus.
            foreach (ConditionUpgrade cu in allUpgrades) {
                int index = CustomMethods.FindIndexInArray<ConditionUpgrade>(myRD.upgradeList, cui => cui.needed == cu.needed);
                if (myRMD != null && myRMD.cardLevel > index) {
                    currentBonusText.text += propDescriptionColorReplacer(cu.getDescription()) + "\n" ;
                }
                else if (string.IsNullOrEmpty(nextBonusText.text)) {
                    nextBonusText.text += propDescriptionColorReplacer(cu.getDescription());
                }
                i++;
            }

			// With nothing unlocked, the current text falls back to the no-bonus label.
			if (string.IsNullOrEmpty (currentBonusText.text)) {
				currentBonusText.text = TextDatabase.Instance.uielementData.nobonus;
			}
        }
    }

	/// <summary>
	/// Wraps each bracketed span in the color tag and drops the brackets, so "Gain [10%] gold"
	/// becomes the same text with 10% inside the tag. Moving i past the inserted tag stops the loop
	/// from reading it again, and the brackets are removed only at the end, so they still act as
	/// markers during the scan.
	/// </summary>
	public string propDescriptionColorReplacer(string theText)
	{
		for (int i = 0; i < theText.Length; i++)
		{
			if (theText[i] == '[')
			{
				string colorStart = "<color=#00ff00ff>";
				theText = theText.Insert(i, colorStart);
				i += colorStart.Length;
			}
			if (theText[i] == ']')
			{
				theText = theText.Insert(i + 1, "</color>");
			}
		}
		theText = theText.Replace("[", string.Empty);
		theText = theText.Replace("]", string.Empty);
		return theText;
	}

	public void initProgressBar(int currentAmount, int maximumAmount) {
		// The fill is computed before the clamp, and a maximum of zero makes this float division
		// infinite or NaN. The clamp only keeps the remaining-count text from going negative: 12
		// of 10 shows 0 remaining, and 3 of 10 shows 7.
		progressBar.fillAmount = (float) currentAmount / maximumAmount;
		if(currentAmount > maximumAmount) {
			currentAmount = maximumAmount;
		}
		progressText.text = string.Format(TextDatabase.Instance.uielementData.zombietonextlv, maximumAmount - currentAmount);
    }

    public void clearPanel(Transform panel) {
        foreach (Transform t in panel) {
            // Destroy takes effect at the end of the frame, so the old children still exist until
            // then.
            Destroy(t.gameObject);
        }
    }

    public void addPropBonus(ConditionUpgrade cu, Transform panel, Color col) {
        GameObject newPropBonus = Instantiate(propBonusPrefab, Vector3.zero, Quaternion.identity);
        newPropBonus.transform.SetParent(panel);
        // The scale is reset because SetParent keeps the world scale by default.
        newPropBonus.transform.localScale = Vector3.one;

        newPropBonus.GetComponent<UI_PropBonus>().setText(cu.name, cu.description, cu.getDescription());
        newPropBonus.GetComponent<UI_PropBonus>().setColor(col);
    }

    public void initResearchCost(int cost) {

        // A negative cost, where the saved amount already passes the threshold, is treated as
        // free.
        if(cost < 0) {
            cost = 0;
        }

        // A card at or past its last upgrade shows the maxed label and hides both the cost and the
        // progress bar.
        if (myRMD.cardLevel >= myRD.upgradeList.Length) {
            researchCostObject.SetActive(false);
            researchCostText.text = string.Empty;
            researchButtonTextDisabled.text = TextDatabase.Instance.uielementData.maxed;
            researchButtonDisabled.SetActive (true);
            researchButtonEnabled.SetActive (false);
            progressBarObject.SetActive(false);
            Debug.Log("set progress bar to unactive");
        } else {
            Debug.Log("set progress bar to active");
            progressBarObject.SetActive(true);

            currentCost = cost;
            researchCostText.text = cost.ToString ();
			researchCostObject.SetActive(true);
            // A cost above the player's gold shows the disabled button with the cost in the
            // too-poor color; otherwise the enabled button is shown.
            if (cost > GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gold]) {
                researchButtonDisabled.SetActive(true);
                researchButtonEnabled.SetActive(false);
                researchButtonTextDisabled.text = TextDatabase.Instance.uielementData.upgradenow;
                researchCostText.color = SingleInstance<UI_Global_PriceColorImage>.Instance.tooPoorColor;
            }
            else {
                researchButtonDisabled.SetActive(false);
                researchButtonEnabled.SetActive(true);
                researchButtonTextEnabled.text = TextDatabase.Instance.uielementData.upgradenow;
                researchCostText.color = Color.white;
            }
        }
    }

    public void research() {
        
        // The local bank must hold at least currentCost gold; otherwise nothing happens.
        if (currentCost <= GlobalGameController.Instance.CurrentPlayer.bank[ItemType.gold]) {
            if (myRMD != null) {
                {
					if (currentCost > 0) {
                        // The callback is subscribed before the request so the reply is caught; a
                        // zero cost skips PlayFab and applies the upgrade directly.
                        PlayFabManager.onSubtractCurrencyCallback += subCallback;
                        PlayFabManager.Instance.subtractCurrency("GC", currentCost, true);
                    } else {
                        subCallback(string.Empty, 0, true);
                    }
                }
            } else {
                Debug.LogError("Could not find the prop card to research");
            }
        }
    }

	public void onPressInfoButton(){
        SingleInstance<UI_CanvasOverlay>.Instance.PropInfoPanel.Show();
        SingleInstance<UI_CanvasOverlay>.Instance.PropInfoPanel.initProp(myRD);

    }

    public void subCallback(string _code, int _amount, bool successful) {
        if (successful) {
            // Adds exactly the amount still missing for the next threshold, never a negative
            // amount, then refreshes this panel and the laboratory panels and uploads the whole
            // upgrade save as JSON under the "upgrades" key.
            int temp = myRMD.neededAmount (myRD.upgradeList) - myRMD.rAmount;
            if (temp < 0) {
                temp = 0;
            }
            myRMD.upgradeAmount (temp, myRD.upgradeList);

            updatePanel ();

            SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updatePropPanel ();
            SingleInstance<MapCanvas>.Instance.LaboratoryPanel.updateShipPanel ();

			string result = JsonUtility.ToJson(GlobalGameController.Instance.CurrentPlayer.currentSave.upData, false);
			PlayFabTitleDataManager.Instance.uploadCurrentUserTitleData(new Dictionary<string, string>(1){ {"upgrades", result} });
        }

        // The callback is removed after both success and failure, so one request applies at most
        // one upgrade; after a direct call, this removal changes nothing.
        PlayFabManager.onSubtractCurrencyCallback -= subCallback;
    }

    public void showPanel () {
		base.showPanel ();
		// Starting the drag coroutine here means the model turns only while the panel is shown.
		StartCoroutine (updateCoroutine ());
	}

	public void hidePanel() {
		base.hidePanel ();
		// Hiding the panel also turns off the model that initPanel shows.
		SingleInstance<MapManager>.Instance.modelHandler.deactivate ();
	}


}
