/*
 * Builds and keeps three button areas on the hero screen from the current player's save: the
 * battle deck, the recruited heroes not in the deck, and the hidden-extras panel. loadAllCoroutine
 * fills them in that order. loadRecruited waits on battledeckLoaded, so it always compares against
 * the sequence that loadBattleDeck has just rebuilt. Deck edits go through addToBattleDeck and
 * updatePlayerSave, which write hero IDs and powerup indices back into the save and reinitialise
 * the player's hero sequence. Event handlers keep the areas in step when a hero is gained or a
 * powerup moves between deck heroes, and setHeroRating refreshes the battle level text after each
 * change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

public class UI_HeroPanelContentFiller : MonoBehaviour {

	//Panel references
	[Header("Panels")]
	public GameObject BattleDeckPanel;
	public GameObject RecruitedPanel;
	public GameObject ToFindPanel;
	public UI_Ark_SkillBookButton skillBookButton;

	[Header("Dividers")]
	public GameObject BattleDeckDivider;
	public GameObject RecruitedDivider;
	public GameObject ToFindDivider; 

	//Management Lists
	List<GameObject> battleDeckList = new List<GameObject> ();
	List<GameObject> recruitedList = new List<GameObject> ();
	List<GameObject> toFindList = new List<GameObject> ();

	//Prefabs
	[Header("Prefabs")]
	public GameObject BattleDeckPrefab;
	public GameObject HeroButtonPrefab;
	public GameObject SkillBookPrefab;

	[Header("Other")]
	public Text heroPowerText;
	public GameObject replacementBackground;

	/// <summary>
	/// Set by beginReplacingBattleDeck while the player picks a deck hero to swap out, and cleared
	/// by endReplacingBattleDeck.
	/// </summary>
	[HideInInspector] public bool isReplacingBattleDeck = false;
	/// <summary>
	/// Becomes true only after all three loads in loadAllCoroutine finish, and the powerup handler
	/// ignores events until then.
	/// </summary>
	[HideInInspector] public bool isLoaded = false;
	[HideInInspector] public int replacementID;
	[HideInInspector] public PowerUp.Genre replacementGenre;

	Player player;

	public enum listName
	{
		BattleDeck,
		Recruited,
		Hidden
	}

	/// <summary>
	/// Set false when loadBattleDeck starts and true when it ends, so loadRecruited can poll it.
	/// </summary>
	bool battledeckLoaded = false;

	/// <summary>
	/// Change flags read by updateCoroutine to reload only the flagged areas. loadBattleDeck and
	/// loadRecruited reset their own flag when they finish.
	/// </summary>
	public bool battledeckWasChanged = false;
	public bool heroInventoryWasChanged = false;
	public bool heroHiddenWasChanged = false;

	public void loadAll()
	{
		StartCoroutine (loadAllCoroutine ());
	}

	public IEnumerator loadAllCoroutine()
	{
		// Each load is awaited before the next starts, and the loads yield between heroes, so
		// building the buttons is spread across frames.
		yield return StartCoroutine(loadBattleDeck ());
		yield return StartCoroutine(loadRecruited ());
		yield return StartCoroutine(loadHidden ());
		isLoaded = true;
	}

	public void loadInventory()
	{
		StartCoroutine(updateCoroutine());        
	}
    
	//make sure that everything is correctly input into the necessary lists so that the panel has the correct list
	public IEnumerator updateCoroutine()
	{
		// The deck is reloaded before the recruited list because loadRecruited filters against the
		// freshly rebuilt player.heroSequence.
		if (battledeckWasChanged) {
			UnityEngine.Debug.Log(string.Format("<color=red>[Hero Panel]</color> Hero Panel detected a change in battledeck"));
			yield return StartCoroutine (loadBattleDeck ());
		}
		if (heroInventoryWasChanged) {
			UnityEngine.Debug.Log(string.Format("<color=red>[Hero Panel]</color> Hero Panel detected a change in recruited, update recruited"));
			yield return StartCoroutine (loadRecruited ());
		}
		if (heroHiddenWasChanged) {
			UnityEngine.Debug.Log (string.Format ("<color=red>[Hero Panel]</color> Hero Panel detected a change in hidden, update hidden"));
			yield return StartCoroutine (loadHidden ());
		}
        
	}

	/// <summary>
	/// Runs when a hero is gained. It removes any tracked hidden button with that hero's ID and
	/// adds a recruited button for it.
	/// </summary>
	public void playerGetsNewHero(Player p, Hero h)
	{
		removeFromList (h, toFindList);
		addToRecruited (h.ID);
	}

	void Awake()
	{
		player = GlobalGameController.Instance.CurrentPlayer;
	}

	/// <summary>
	/// Paired with OnDisable, so the panel receives no events while it is inactive.
	/// </summary>
	void OnEnable()
	{
		UI_PowerupSelectionPanel.OnPowerupReplaced += UI_PowerupSelectionPanel_OnPowerupReplaced;
		Player.OnPlayerAddHero += playerGetsNewHero;
	}

	void OnDisable()
	{
		UI_PowerupSelectionPanel.OnPowerupReplaced -= UI_PowerupSelectionPanel_OnPowerupReplaced;
		Player.OnPlayerAddHero -= playerGetsNewHero;
	}

	/// <summary>
	/// Gives a powerup to at most one deck hero. Every other deck button whose powerup compares
	/// equal to pmd is reset to an empty powerup. For example, if B held P and P is given to A, B
	/// gets none. The save is rewritten only when some hero lost its powerup, but the rating is
	/// refreshed either way.
	/// </summary>
	void UI_PowerupSelectionPanel_OnPowerupReplaced (UI_Ark_HeroButton heroButton, PowerupMetaData pmd)
	{
		if (!isLoaded)
			return;

		bool replaced = false;

		foreach (Transform child in BattleDeckPanel.transform) {

			UI_Ark_HeroButton c = child.GetComponent<UI_Ark_HeroButton> ();

			if (c == heroButton)
				continue;
			if (c.myHero.powerupData == pmd) {
				replaced = true;
				c.setPowerup(new PowerupMetaData (PowerUp.Genre.none));
			}
		}
		
		if (replaced)
			updatePlayerSave ();

		setHeroRating ();
	}

	/// <summary>
	/// Has two sources. With no saved sequence, the first three heroes of the save's hero list form
	/// the deck and are dropped from the recruited buttons. Otherwise the saved IDs are resolved
	/// through heroInventory, and IDs with no hero are skipped. For example, IDs {4,9,7} with 9
	/// unknown give the sequence {4,7} in slots 0 and 1, with the powerups saved for slots 0 and 2.
	/// </summary>
	public IEnumerator loadBattleDeck()
	{
		battledeckLoaded = false;

		if (player.currentSave.heroData.heroSequenceIDs == null || player.currentSave.heroData.heroSequenceIDs.Length == 0) {

			destroyAndClearList (battleDeckList, BattleDeckPanel);

			for (int i = 0; i < player.currentSave.heroData.heros.Count && i < 3; i++) {
				HeroMetaData heroMeta = player.currentSave.heroData.heros [i];
				addToBattleDeck (heroMeta.id, i, false);
				removeFromList (heroMeta.id, recruitedList);
				yield return null;
			}
		} else {

			destroyAndClearList (battleDeckList, BattleDeckPanel);
			player.heroSequence.heros.Clear ();
			List<int> slots = new List<int> ();

			if (player.heroSequence != null) {
				//Set this up so the sequence only loads when a hero is succesfuly input
				for (int i = 0; i < player.currentSave.heroData.heroSequenceIDs.Length; i++) {
					int id = player.currentSave.heroData.heroSequenceIDs [i];
					Hero h = player.heroInventory.GetHero (id);
					if (h != null) {
						player.heroSequence.heros.Add (h);
						slots.Add (i);
					}
					yield return null;
				}
			}
			int index = 0;
			foreach (Hero h in player.heroSequence.heros) {

				if (h != null) {
					addToBattleDeck (h.ID, slots [index], false);
				} 
				index++;
				yield return null;
			}

		}

		setHeroRating ();
		battledeckWasChanged = false;
		battledeckLoaded = true;
	}

	/// <summary>
	/// Clears the area first, then waits for the deck, so a saved hero gets a button only when its
	/// ID is absent from player.heroSequence.
	/// </summary>
	public IEnumerator loadRecruited()
	{
		destroyAndClearList (recruitedList, RecruitedPanel);

		while (!battledeckLoaded)
			yield return null;

		foreach (HeroMetaData hero in player.currentSave.heroData.heros) {
			bool exists = false;
			foreach (Hero c in player.heroSequence.heros) 
			{
				if (hero.id == c.ID) 
				{
					exists = true;
				}
			}

			if (!exists) {
				addToRecruited (hero.id);
			}
			yield return null;
		}
		heroInventoryWasChanged = false;
	}

	public IEnumerator loadHidden()
	{
		// The skill book and princess buttons are added fresh on each load and are not tracked in
		// toFindList.
		destroyAndClearList (toFindList, ToFindPanel);

		Transform panel = ToFindPanel.transform;

		addSkillBook (panel);

		addPrincess(panel);

		yield return null;
	}
    
    

	public void removeFromList(Hero h, List<GameObject> theList)
	{
		removeFromList(h.ID, theList);
	}

	/// <summary>
	/// Matches are collected first and removed afterwards, because removing from theList inside its
	/// own foreach would throw. Every entry must carry a UI_Ark_HeroButton.
	/// </summary>
	public void removeFromList(int id, List<GameObject> theList)
	{
		List<GameObject> removeGO = new List<GameObject> ();
		foreach (GameObject GO in theList) {
			if (GO.GetComponent<UI_Ark_HeroButton> ().myID == id)
				removeGO.Add (GO);
		}

		foreach (GameObject GO in removeGO) 
		{
			theList.Remove(GO);
			Destroy(GO);
		}
	}

	/// <summary>
	/// With fewer than three deck buttons, the hero takes the next slot, is saved at once, and the
	/// recruited area is rebuilt without it. With a full deck it enters replace mode: deck buttons
	/// and the chosen recruited button quiver, other recruited buttons are destroyed, and the
	/// hidden area and dividers are hidden. endReplacingBattleDeck undoes all of this.
	/// </summary>
	public void beginReplacingBattleDeck(int id, PowerUp.Genre genre)
	{
		if (battleDeckList.Count < 3) {
			AnalyticsManager.addToDeckTutorial(id);
			addToBattleDeck (id, battleDeckList.Count, true).loadHeroReplacer(id, UI_HeroInformationPanel.infoType.battleDeck);
			StartCoroutine (loadRecruited ());
		} 
		else 
		{
			isReplacingBattleDeck = true;
			replacementID = id;
			replacementGenre = genre;
			RecruitedPanel.GetComponent<GridLayoutGroup> ().childAlignment = TextAnchor.UpperCenter;

			foreach (GameObject GO in battleDeckList) 
			{
				GO.GetComponent<UI_Ark_HeroButton>().beginQuiver();
			}

			for (int i = 0; i < recruitedList.Count; i++) {
				if (recruitedList[i].GetComponent<UI_Ark_HeroButton> ().myHero.ID != replacementID) {
					Destroy (recruitedList[i].gameObject);
				}
				else
				{
					recruitedList[i].GetComponent<UI_Ark_HeroButton>().beginQuiver();
				}
			}

			RecruitedDivider.SetActive (false);
			ToFindDivider.SetActive (false);
			ToFindPanel.SetActive (false);
			replacementBackground.GetComponent<UI_ToggleGameObject> ().Activate ();
		}
	}

	/// <summary>
	/// Rebuilding the recruited area from player.heroSequence restores the buttons that were
	/// destroyed during replace mode.
	/// </summary>
	public void endReplacingBattleDeck()
	{
		isReplacingBattleDeck = false;
		RecruitedPanel.GetComponent<GridLayoutGroup> ().childAlignment = TextAnchor.UpperLeft;

		foreach (GameObject GO in battleDeckList) 
		{
			GO.GetComponent<UI_Ark_HeroButton>().endQuiver();
		}
		StartCoroutine (loadRecruited ());

		RecruitedDivider.SetActive (true);
		ToFindDivider.SetActive (true);
		ToFindPanel.SetActive (true);
		replacementBackground.GetComponent<UI_ToggleGameObject> ().Deactivate ();

		setHeroRating ();
	}

	/// <summary>
	/// Destroys every child of the panel, not only tracked ones, so untracked buttons such as the
	/// skill book and princess go too. It then destroys the tracked entries and empties the list.
	/// </summary>
	public void destroyAndClearList(List<GameObject> theList, GameObject thePanel)
	{
		foreach (Transform child in thePanel.transform) {
			GameObject.Destroy (child.gameObject);
		}

		if(theList != null){

			foreach (GameObject go in theList) 
			{
				if (go != null)
					GameObject.Destroy (go);
			}
			theList.Clear ();
		}
		else
			theList = new List<GameObject> ();
	}
		
	/// <summary>
	/// Scale is reset after SetParent because parenting keeps the world transform by default, which
	/// can change the scale under a scaled canvas.
	/// </summary>
	public void addToRecruited(int id)
	{
		GameObject temp = Instantiate (HeroButtonPrefab, transform.position, transform.rotation);
		temp.transform.SetParent (RecruitedPanel.transform);
		recruitedList.Add (temp);
		temp.transform.localScale = Vector3.one;
		temp.GetComponent<UI_Ark_HeroButton> ().loadHero (id, UI_HeroInformationPanel.infoType.recruited);
	}

	/// <summary>
	/// The slot index selects an entry in powerupSequence. A non-negative entry that lies inside
	/// powerupsSaveData picks that saved powerup; a missing or negative entry gives an empty
	/// powerup. For example, with sequence {2,-1}, slot 0 gets powerupsSaveData[2] and slot 1 gets
	/// none. The button is returned so callers can chain calls on it.
	/// </summary>
	public UI_Ark_HeroButton addToBattleDeck(int id, int index, bool save)
	{
		GameObject battleDeckObj = Instantiate (BattleDeckPrefab, transform.position, transform.rotation);
		battleDeckObj.transform.SetParent (BattleDeckPanel.transform);
		battleDeckList.Add (battleDeckObj);
		battleDeckObj.transform.localScale = Vector3.one;
		battleDeckObj.GetComponent<UI_Ark_HeroButton> ().loadHero (id, UI_HeroInformationPanel.infoType.battleDeck);

		//make sure new hero has a powerup
		if (player.currentSave.upData.powerupSequence == null)
			player.currentSave.upData.powerupSequence = new int[0];

		if (index < player.currentSave.upData.powerupSequence.Length && player.currentSave.upData.powerupSequence [index] >= 0) 
		{
			int powerNum = player.currentSave.upData.powerupSequence [index];
			if (powerNum >= 0 && powerNum < player.currentSave.upData.powerupsSaveData.Count)
				battleDeckObj.GetComponent<UI_Ark_HeroButton> ().myHero.powerupData = player.currentSave.upData.powerupsSaveData [powerNum];
		}
		else
		{
			battleDeckObj.GetComponent<UI_Ark_HeroButton> ().myHero.powerupData = new PowerupMetaData(PowerUp.Genre.none);
		}

		battleDeckObj.GetComponent<UI_Ark_HeroButton> ().setPowerup ();

		if (save)
			updatePlayerSave ();

		return battleDeckObj.GetComponent<UI_Ark_HeroButton>();
	} 

	/// <summary>
	/// Rebuilds both save arrays at the length of createHeroArray, which is always three. Empty
	/// slots store hero ID 0 and powerup -1. Filled slots store the hero ID and the powerup's
	/// IndexOf in powerupsSaveData. For example, one hero 4 holding saved powerup 1 gives IDs
	/// {4,0,0} and powerups {1,-1,-1}.
	/// </summary>
	public void updatePlayerSave()
	{
		//updates player save with new heros
		Hero[] container = createHeroArray ();

		player.currentSave.heroData.heroSequenceIDs = new int[container.Length];
		player.currentSave.upData.powerupSequence = new int[container.Length];

		for (int i = 0; i < player.currentSave.upData.powerupSequence.Length; i++) 
		{
			player.currentSave.heroData.heroSequenceIDs[i] = 0;	
			player.currentSave.upData.powerupSequence [i] = -1;
		}

		for (int i = 0; i < container.Length; i++) 
		{
			if (container [i] != null) 
			{
				player.currentSave.heroData.heroSequenceIDs [i] = container [i].ID;
				player.currentSave.upData.powerupSequence [i] = player.currentSave.upData.powerupsSaveData.IndexOf (container [i].powerupData);
			}
		}
		player.InitHeroSequence ();
    }

	/// <summary>
	/// Unlike addToRecruited, this button is not tracked in any list, so only the child sweep in
	/// destroyAndClearList removes it.
	/// </summary>
	public void addPrincess(Transform parentPanel)
	{
		GameObject temp = Instantiate (HeroButtonPrefab, transform.position, transform.rotation);
		temp.transform.SetParent (parentPanel);
		temp.transform.localScale = Vector3.one;
		temp.GetComponent<UI_Ark_HeroButton> ().loadHero (10000, UI_HeroInformationPanel.infoType.recruited);
	}

	//adds the skill book button to the given panel
	public void addSkillBook(Transform parentPanel)
	{
        // skillBookButton is overwritten with the newest instance on each load.
        GameObject go = Instantiate(SkillBookPrefab, transform.position, transform.rotation);
		go.transform.SetParent (parentPanel);
        go.transform.localScale = Vector3.one;

		skillBookButton = go.GetComponent<UI_Ark_SkillBookButton> ();
        }

	/// <summary>
	/// Tracked in toFindList so that playerGetsNewHero can remove it. The button shows stars, hides
	/// the level and friend shields, and is greyed along with every child greyscale component. A
	/// missing greyscale component is logged instead of stopping the setup.
	/// </summary>
	public void addToHidden(int id)
	{
		GameObject temp = Instantiate (HeroButtonPrefab, transform.position, transform.rotation);
		temp.transform.SetParent (ToFindPanel.transform);
		toFindList.Add (temp);
		temp.transform.localScale = Vector3.one;

		UI_Ark_HeroButton h = temp.GetComponent<UI_Ark_HeroButton>();
		h.displayStars = true;
		h.loadHero (id, UI_HeroInformationPanel.infoType.hidden);
		h.levelShieldObject.SetActive (false);
		h.HeroLevelTMP.gameObject.SetActive (false);
		h.friendShieldObject.SetActive (false);
		h.setHiddenHero (true);
		temp.GetComponent<Button> ().interactable = true;
		try {
			temp.GetComponent<UIToggleImageGreyScale>().SetGreyScale(1f);
			foreach (UIToggleImageGreyScale uiGreyScaleComponent in h.GetComponentsInChildren<UIToggleImageGreyScale>()) {
				uiGreyScaleComponent.SetGreyScale(1f);
			}
		} catch (System.NullReferenceException) {
			Debug.LogErrorFormat("Failed to find UIToggleImageGreyScale on hero icon {0}", id);
		}
        
    }

	/// <summary>
	/// Always returns three entries, and slots beyond the deck button count stay null. It assumes
	/// at most three deck buttons.
	/// </summary>
	public Hero[] createHeroArray()
	{
		Hero[] container = new Hero[3];
		for (int i = 0; i < battleDeckList.Count; i++) {
			container [i] = battleDeckList [i].GetComponent<UI_Ark_HeroButton> ().myHero;
		}
		return container;
	}
		
	/// <summary>
	/// The rating comes from player.heroSequence, so it matches the shown deck only after
	/// loadBattleDeck or InitHeroSequence has refreshed that sequence.
	/// </summary>
	public void setHeroRating()
	{
		heroPowerText.text = string.Format("{0}:{1}", Singleton<TextDatabase>.Instance.uielementData.yourbattlelevel, player.heroSequence.Rating);
	}

}
