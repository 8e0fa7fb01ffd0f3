/*
 * Keeps the current player's progress in memory: a PlayerSave, owned items, a currency bank, the
 * hero inventory and battle sequence, energy, skills and zombie cards. Awake builds the empty
 * containers and the AES instance, and Init must follow it: Init calls LoadData, rebuilds heroes
 * from save metadata, builds the battle sequence from saved ids, then grants or equips story
 * skills by map progress and uploads skill data if anything changed. During play, handlers
 * subscribed in OnEnable react to battle, scene-load and death events, collect coins and gems as
 * in-memory ciphertext, and commit them in playerFinishLevel. AddItem and RemoveItem only send
 * PlayFab requests and leave the local items list alone; the UpdateLocalItem overloads and
 * AddLocalItem are what change it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PlayFab;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZombieRollerz;
using System.Linq;
using System.Security.Cryptography;

public class Player : MonoBehaviour {
	// meta data
	public PlayerMetaInfo metaInfo;
	public PlayerSave currentSave;
	/// <summary>
	/// Each entry pairs a catalog id with an inventory instance id and a remaining amount. Every
	/// lookup by catalog id in this class returns the first matching entry.
	/// </summary>
	public List<ItemMetaData> items = new List<ItemMetaData>(); //item id and amount
	public HeroSequence heroSequence;

	public delegate void OnPlayerLoadData();
	/// <summary>
	/// Raised at the very end of LoadData, after the save is in place and the quest, activity,
	/// research and statistics pools have been started.
	/// </summary>
	public static event OnPlayerLoadData onPlayerLoadData;

	public delegate void OnTemporaryCurrencyChanged(Player player, ItemType currency, int currentAmount);
	/// <summary>
	/// Raised from the TemporarilyUsedGold and TemporarilyUsedGem setters and carries the value
	/// after clamping, not the raw value that was assigned.
	/// </summary>
	public static event OnTemporaryCurrencyChanged onTemporaryCurrencyChanged;

	public HeroInventory heroInventory;
	public EnergyInventory energyInventory;

	/// <summary>
	/// Keyed by ItemType. Awake seeds nine currencies with 0, and LoadData re-seeds them with
	/// starting values. getFromBank subtracts the temporary reservations for gold and gems, so
	/// callers should read through it rather than index this dictionary directly.
	/// </summary>
	public Dictionary<ItemType, int> bank;
	private int temporarilyUsedGold = 0;
	private int temporarilyUsedGem = 0;
	/// <summary>
	/// The count exists only as AES ciphertext of its decimal text. The getter decrypts and parses
	/// it and returns 0 when the text does not parse; the setter re-encrypts. For example,
	/// assigning 25 stores the encryption of "25". Both directions use the aes instance created in
	/// Awake, so this property cannot be used before Awake has run.
	/// </summary>
	public int collectedCoins {
		get{
			int coinAmount = 0;
			Int32.TryParse(CustomMethods.DecryptStringFromBytes_Aes(encryptedCollectedCoin, aes.Key, aes.IV), out coinAmount);
			return coinAmount;
		}
		set{ encryptedCollectedCoin = CustomMethods.EncryptStringToBytes_Aes(value.ToString(), aes.Key, aes.IV);}
	}
	/// <summary>
	/// Same scheme as collectedCoins, using its own ciphertext field and the same key and IV.
	/// </summary>
	public int collectedDiamonds{
		get{
			int diamondAmount = 0;
			Int32.TryParse(CustomMethods.DecryptStringFromBytes_Aes(encryptedCollectedDiamond, aes.Key, aes.IV), out diamondAmount);
			return diamondAmount;
		}
		set{ encryptedCollectedDiamond = CustomMethods.EncryptStringToBytes_Aes(value.ToString(), aes.Key, aes.IV);}
	}
	public int KilledZombiesAmount {
		get {
			return killedZombiesAmount;
		}
	}
	public int ValueToDate {
		get;
		set;
	}
	public int maxCoins;
	/// <summary>
	/// Set in HandleOnBattleOver. A win stores the battle's total stage count; a loss raises it to
	/// the current stage id plus one, but only if that is larger than the stored value.
	/// </summary>
	public int maxLevel;
	/// <summary>
	/// Sums non-currency rewards picked up during a battle, keyed by catalog item id. Only
	/// PickRewardInBattle writes to it.
	/// </summary>
	public Dictionary<string, int> tempRewardInBattle;

	// Aes encryption algorithm. For resisting cheat engine.
	private Aes aes;
	/// <summary>
	/// Written only by the collectedCoins setter. It stays null until the first assignment, which
	/// HandleOnBattleBegan makes with zero.
	/// </summary>
	private byte[] encryptedCollectedCoin;
	private byte[] encryptedCollectedDiamond;

	// Use Hero instances	   
	public Hero CurrentHero {
		// Returns null when no sequence exists yet, so callers such as AddEnergy must check for
		// null before using the hero.
		get{ 
			if (heroSequence == null) {
				return null;
			}
			return heroSequence.CurrentHero;
		}
	}

	/// <summary>
	/// Sums the n field over levels whose status is hasFinished; unfinished levels add nothing. Two
	/// finished levels with n = 3 and n = 2 give 5.
	/// </summary>
	public int NormalStarsCount {
		get {
			int stars = 0;
			foreach (LevelPointProgressData progress in currentSave.mapData.mapLevelProgressList) {
				if (progress.st == LevelStatus.hasFinished) {
					stars += progress.n;
				}
			}
			return stars;
		}
	}

	/// <summary>
	/// Adds both the e and c fields of each finished level. For example, a finished level with e =
	/// 2 and c = 1 contributes 3.
	/// </summary>
	public int EliteStarsCount {
		get {
			int stars = 0;
			foreach (LevelPointProgressData progress in currentSave.mapData.mapLevelProgressList) {
				if (progress.st == LevelStatus.hasFinished) {
					stars += progress.e;
					stars += progress.c;
				}
			}
			return stars;
		}
	}

	/// <summary>
	/// Reads the prologue flag through the global CurrentPlayer rather than this instance. The
	/// result is true only while that flag is unset and the init data asks for prologue stages.
	/// </summary>
	public bool ShouldPlayPrologueLevel {
		get {
			return !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel && Singleton<GlobalGameController>.Instance.m_initData.playPrologueStages;
		}
	}

	/// <summary>
	/// True when any owned item has this fixed id. The UpdateLocalItem overloads that take an
	/// instance id keep an entry with this id even when its amount reaches zero, so the result
	/// stays true after its uses run out.
	/// </summary>
	public bool isVIP {
		get {
			return items.FindIndex((ItemMetaData x) => {
				return x.id.Equals("com.landetra.pinballquest.adsremoval");
			}) >= 0;
		}
	}

	/// <summary>
	/// Tests only that an entry exists; its amount is ignored, so an entry with amount 0 still
	/// counts as owned.
	/// </summary>
	public bool ownsBundleItem(string bundleID) {
		return items.FindIndex((ItemMetaData x) => {
			return x.id.Equals(bundleID);
		}) >= 0;
	}

	/// <summary>
	/// The setter clamps negative values to 0 before notifying listeners. getFromBank subtracts
	/// this reservation: with 100 gold banked and 30 reserved, it reports 70.
	/// </summary>
	public int TemporarilyUsedGold {
		get {
			return temporarilyUsedGold;
		}
		set {
			temporarilyUsedGold = Mathf.Max(0, value);
			if (onTemporaryCurrencyChanged != null) {
				onTemporaryCurrencyChanged(this, ItemType.gold, temporarilyUsedGold);
			}
		}
	}

	/// <summary>
	/// Same clamping and notification as TemporarilyUsedGold, reported under ItemType.gems.
	/// </summary>
	public int TemporarilyUsedGem {
		get {
			return temporarilyUsedGem;
		}
		set {
			temporarilyUsedGem = Mathf.Max(0, value);
			if (onTemporaryCurrencyChanged != null) {
				onTemporaryCurrencyChanged(this, ItemType.gems, temporarilyUsedGem);
			}
		}
	}

	// Player State
	public int maxHP = 1000;
	/// <summary>
	/// Reset to 0 in HandleOnBattleBegan. It is incremented once per death on the enemy layer, and
	/// only after the prologue flag has been set.
	/// </summary>
	private int killedZombiesAmount;

	// Events
	public static event Action<Player, Reward> OnPlayerGetReward;
	public static event Action<Player, int> OnPlayerAddEnergy;
	public static event Action<Player, int> OnPlayerMaxEnergyChanged;
	/// <summary>
	/// Raised from AddEnergy when current energy covers the cost of the current hero's selected
	/// skill. Its argument is the amount just added, not the total energy.
	/// </summary>
	public static event Action<Player, int> OnPLayerHasEnergyForSkill;
	public static event Action<Player, int> OnPlayerLoseEnergy;
	public static event Action<Player> OnPlayerKilled;
	public static event Action<Player, Hero> OnPlayerAddHero; // Only triggered on adding Hero instance, not on instantiating prefab.

	// Level Revive
	public float passLevelReviveHPMultiplier = 0.1f;

	// PreLevel Item
	public List<PrebattleItem> purchaseBeforeBattle = new List<PrebattleItem>();

	// Init
	private void OnEnable() {
		// Every subscription here has a matching removal in OnDisable, so a disabled Player
		// receives no battle or scene events. Any handler added here needs its mirror added there.
		GlobalGameController.OnLoadSceneFinished += GlobalGameController_OnLoadSceneFinished;
		BattleController.OnBattleBegan += HandleOnBattleBegan;
		BattleController.OnStageFinished += HandleOnLevelFinished;
		BattleController.OnBattleOver += HandleOnBattleOver;
		BattleController.OnBattleQuit += BattleController_OnBattleQuit;
		DamagableLogic.OnDamagableObjectDie += HandleOnDamagableObjectDie;
		BattleButtonReload.OnReloadButtonClicked += HandleOnReloadButtonClicked;
		DamagableHeroLogic.OnHeroDead += HandleOnHeroDead;
	}

	private void OnDisable() {
		GlobalGameController.OnLoadSceneFinished -= GlobalGameController_OnLoadSceneFinished;
		BattleController.OnBattleBegan -= HandleOnBattleBegan;
		BattleController.OnStageFinished -= HandleOnLevelFinished;
		BattleController.OnBattleOver -= HandleOnBattleOver;
		BattleController.OnBattleQuit -= BattleController_OnBattleQuit;
		DamagableLogic.OnDamagableObjectDie -= HandleOnDamagableObjectDie;
		BattleButtonReload.OnReloadButtonClicked -= HandleOnReloadButtonClicked;
		DamagableHeroLogic.OnHeroDead -= HandleOnHeroDead;
	}

	/// <summary>
	/// The bank must exist before the setBank calls. setBank also reads ActivityPool.Instance, so
	/// that singleton must be reachable this early. The aes instance is created last, so the
	/// encrypted currency properties cannot be used before Awake finishes.
	/// </summary>
	void Awake(){
		heroInventory = new HeroInventory ();
		heroSequence = new HeroSequence (3);
		energyInventory = new EnergyInventory ();
		// The meta info is read from disk now, while currentSave is only an empty placeholder
		// until LoadData replaces or fills it.
		metaInfo = PlayerSaveIO.LoadMeta ();
		currentSave = new PlayerSave ();
		tempRewardInBattle = new Dictionary<string, int>();
		items = new List<ItemMetaData>();
		bank = new Dictionary<ItemType, int> (8);
		setBank (ItemType.gold, 0);
		setBank (ItemType.gems, 0);
		setBank (ItemType.vitality, 0);
		setBank (ItemType.survivalTicket, 0);
		setBank (ItemType.weeklyTicket, 00);
	    setBank(ItemType.dailyScore, 0);
        setBank(ItemType.questScore, 0);
		setBank (ItemType.realMoney, 0);
	    setBank(ItemType.skillDust, 0);
		aes = Aes.Create();
	}

	/// <summary>
	/// Returns false only when LoadData fails, which happens when the server fetch fails; in that
	/// case heroes and the sequence are not rebuilt. ResetData calls it with false so that LoadData
	/// keeps the freshly created save instead of fetching one.
	/// </summary>
	public bool Init(bool loadServerData = true) {
		// Load Meta Data
		var initialized = LoadData(loadServerData);
		if(!initialized) {
			return false;
		}

		// Init Hero Inventory
		InitHeros ();

		// Init Hero Sequence
		InitHeroSequence ();

		// skill mech init after data loaded.
		// skill migration
		var needToGrindSkills = false;
		// The story skill steps below are keyed on farthestLevelPointId. Exactly at a threshold
		// level, the skill is granted if needed and equipped on that story hero; past it,
		// ownership is only restored and nothing is equipped. For example, farthest 1 equips
		// Ignite on 10001, while farthest 5 only makes sure Ignite, Meteor, Chill and IceWall are
		// owned.
		if(currentSave.mapData.farthestLevelPointId == 1) {
			// unlock normal bead (ignite) after level 1
			string beadName = typeof(BallModifier_Ignite).ToString();
			// InitHeros has already put metadata for hero 10001 into the save, and the inventory
			// has been rebuilt from that metadata before this lookup.
			Hero bearHero = heroInventory.GetHero(10001);
			// An equipped level of 0 or less is treated as not equipped, and GetSkillLevel returns
			// -1 for a skill the player does not own. Ownership is therefore fixed before
			// equipping.
			if (bearHero.GetrEquippedSkillLevel(beadName) <= 0) {
				// non eqiupped in bear
				if(GetSkillLevel(beadName) < 0) {
					// non ownership in skillInventory.
					AddSkill(beadName, 1);
				}
				// Across this method, ball modifiers pass 0 and ultimates pass 1 as the third
				// EquipSkill argument, and every skill is equipped at level 1.
				bearHero.EquipSkill(beadName, SkillMetaData.Genre.ballModifier, 0, 1);
				needToGrindSkills = true;
			}
		} else if (currentSave.mapData.farthestLevelPointId > 1) {
			if (GetSkillLevel(typeof(BallModifier_Ignite).ToString()) < 0) {
				// lost ownership when finished prologue
				AddSkill(typeof(BallModifier_Ignite).ToString(), 1);
				needToGrindSkills = true;
			}
		} // don't handle the exception when farthestLevelPointId < 1
		// Meteor is equipped only when farthest is exactly 2 and the firstGatcha flag is set. At 2
		// without the flag, this step does nothing for Meteor.
		if (currentSave.mapData.farthestLevelPointId == 2 && currentSave.tutorialData.firstGatcha) {
            // bear: unlock meteor after level 1-1 or open firsdt gatcha follow by finishing 1-1
            string meteorName = typeof (UltimateSkill_Meteor).ToString();
            if (heroInventory.GetHero(10001).GetrEquippedSkillLevel(meteorName) <= 0) {
                if(GetSkillLevel(meteorName) < 0) {
					AddSkill(meteorName, 1);
				}
                heroInventory.GetHero(10001).EquipSkill(meteorName, SkillMetaData.Genre.ultimate, 1, 1);                
                needToGrindSkills = true;
            }
        } else if (currentSave.mapData.farthestLevelPointId > 2) {
			if (GetSkillLevel(typeof(UltimateSkill_Meteor).ToString()) < 0) {
				// lost ownership when finished prologue
				AddSkill(typeof(UltimateSkill_Meteor).ToString(), 1);
				needToGrindSkills = true;
			}
		}
		// unlock icewall ulti and chill after level 1-3: bear
		if (currentSave.mapData.farthestLevelPointId >= 3) {
			// From farthest 3 upward, hero 10002 is created if the inventory lacks it, so the
			// equip step below has an instance to work on.
			Hero bearHero = heroInventory.GetHero(10002);
			if (bearHero == null) {
				bearHero = AddHero(new HeroMetaData() {
					id = 10002, ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID
				});
			}
			if (currentSave.mapData.farthestLevelPointId == 3) {
				// equip when first finish 1_3
				string chillName = typeof(BallModifier_Chill).ToString();
				string wallName = typeof(UltimateSkill_IceWall).ToString();
				if (bearHero.GetrEquippedSkillLevel(chillName) <= 0) {
					// non eqiupped in bear
					if(GetSkillLevel(chillName) < 0) {
						// non ownership in skillInventory.
						AddSkill(chillName, 1);
					}
					bearHero.EquipSkill(chillName, SkillMetaData.Genre.ballModifier, 0, 1);
					needToGrindSkills = true;
				}
				if (bearHero.GetrEquippedSkillLevel(wallName) <= 0) {
					if(GetSkillLevel(wallName) < 0) {
						AddSkill(wallName, 1);
					}
					bearHero.EquipSkill(wallName, SkillMetaData.Genre.ultimate, 1, 1);
					needToGrindSkills = true;
				}
			} else if (currentSave.mapData.farthestLevelPointId > 3) {
				// calibration
				if(GetSkillLevel(typeof(BallModifier_Chill).ToString()) < 0) {
					AddSkill(typeof(BallModifier_Chill).ToString(), 1);
					needToGrindSkills = true;
				}
				if(GetSkillLevel(typeof(UltimateSkill_IceWall).ToString()) < 0) {
					AddSkill(typeof (UltimateSkill_IceWall).ToString(), 1);
					needToGrindSkills = true;
				}
			}
		}
		// Same pattern as hero 10002, for hero 10003 from farthest 6 upward, with Rehit and Dance
		// at exactly 6.
		if (currentSave.mapData.farthestLevelPointId >= 6) {
			Hero clownHero = heroInventory.GetHero(10003);
			if (clownHero == null) {
				clownHero = AddHero(new HeroMetaData() {
					id = 10003, ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID
				});
			}
			if (currentSave.mapData.farthestLevelPointId == 6) {
				// equip when first unlock 1_6
				string beadName = typeof (BallModifier_Rehit).ToString();
				string ultiName = typeof (UltimateSkill_Dance).ToString();
				if (clownHero.GetrEquippedSkillLevel(beadName) <= 0) {
                    // non eqiupped in clown
                    if(GetSkillLevel(beadName) < 0) {
						// non ownership in skillInventory.
						AddSkill(beadName, 1);
					}
					clownHero.EquipSkill(beadName, SkillMetaData.Genre.ballModifier, 0, 1);
					needToGrindSkills = true;
				}
				if (clownHero.GetrEquippedSkillLevel(ultiName) <= 0) {
					if(GetSkillLevel(ultiName) < 0) {
						AddSkill(ultiName, 1);
					}
					clownHero.EquipSkill(ultiName, SkillMetaData.Genre.ultimate, 1, 1);
					needToGrindSkills = true;
				}
			} else if (currentSave.mapData.farthestLevelPointId > 6) {
				if(GetSkillLevel(typeof(BallModifier_Rehit).ToString()) < 0) {
					AddSkill(typeof(BallModifier_Rehit).ToString(), 1);
					needToGrindSkills = true;
				}
				if(GetSkillLevel(typeof(UltimateSkill_Dance).ToString()) < 0) {
					AddSkill(typeof (UltimateSkill_Dance).ToString(), 1);
					needToGrindSkills = true;
				}
			}
		}
		// Runs after every story skill check above.
		if (needToGrindSkills) {
			UploadSkillData();
		}
		return true;
	}

	/// <summary>
	/// Returns null only when a non-borrowed hero with the same id is already owned; borrowed
	/// heroes are added even when their id is present. The metadata is appended to the save before
	/// HeroPool supplies the instance. After adding, it reports the count of non-borrowed heroes to
	/// collect quests, fires OnPlayerAddHero, and marks the map hero panel dirty.
	/// </summary>
	public Hero AddHero(HeroMetaData heroMetaData){
		if (heroInventory.ContainsHero(heroMetaData.id) && !heroMetaData.isBorrowed) {
			return null;
		}

		if (heroMetaData.isBorrowed) {
			// careful! This will change the data stored on disk
			// there is nothing wrong about this, but this behaviour should be taken into consideration if changes were to be made in the future.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.heroData.borrowedHero = true;
		} else
			Debug.Log(string.Format("Player adds a new hero: {0}", heroMetaData.id));

		currentSave.heroData.heros.Add (heroMetaData);
		Hero hero = Singleton<HeroPool>.Instance.GetHero (heroMetaData);
		if (heroMetaData.isBorrowed) {
			// A borrowed hero takes its XP from the metadata that was passed in, because the
			// server lookup below runs only for heroes that are not borrowed.
			hero.CurXP = heroMetaData.currentXP;
		}
		heroInventory.Heros.Add (hero);
		if (!Singleton<GlobalGameController>.Instance.offlineMode && !hero.IsBorrowed) {
			// Hero 10002, for example, is read from the user-data key "10002_xp". A missing key or
			// JSON that fails to parse leaves tier 0 and XP 0, and both are still written to the
			// hero.
			string xpDataKey = hero.ID + "_xp";
			PlayFab.ClientModels.UserDataRecord xpData = null;
			int xp = 0;
			int tier = 0;
			if (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData.TryGetValue(xpDataKey, out xpData)) {
				try {
					HeroXpTier hxt = JsonUtility.FromJson<HeroXpTier>(xpData.Value);
					xp = hxt.xp;
					tier = hxt.tier;
				} catch (Exception) {
					
				}
			}
			hero.SetTier(tier);
			hero.CurXP = xp;
		}
		if (GlobalGameController.initialized) {
			// The quest receives the total number of non-borrowed heroes, not an increment. Three
			// owned heroes plus one borrowed hero pass 3.
			Singleton<QuestPool>.Instance.advanceCollectQuests(collectQuest.collectType.hero, heroInventory.Heros.FindAll(delegate(Hero heroI){
				return !heroI.IsBorrowed;
			}).Count);
		}


		if (OnPlayerAddHero != null) {
			OnPlayerAddHero (this, hero);
		}

		// MapCanvas is not present in every scene, which is why both it and its filler are checked
		// before the dirty flags are set.
		if (SingleInstance<MapCanvas>.Instance != null && SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller != null) {
			SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroInventoryWasChanged = true;
			SingleInstance<MapCanvas>.Instance.HeroPanelContentFiller.heroHiddenWasChanged = true;
		}

		return hero;
	}
	/// <summary>
	/// Acts only if this exact instance is in the inventory. It removes the first metadata entry
	/// with the same id, then clears every sequence slot holding that id to 0, which leaves gaps
	/// that InitHeroSequence skips.
	/// </summary>
	public void RemoveHero (Hero hero){
		if (heroInventory.Heros.Contains (hero)) {
			int metaDataIndex = currentSave.heroData.heros.FindIndex((HeroMetaData h) => {
				return h.id == hero.ID;
			});
			if (metaDataIndex > -1) {
				currentSave.heroData.heros.RemoveAt(metaDataIndex);
			}

			heroInventory.Heros.Remove (hero);

			for(int i = 0; i < currentSave.heroData.heroSequenceIDs.Length; i++) {
				if (currentSave.heroData.heroSequenceIDs[i] == hero.ID) {
					currentSave.heroData.heroSequenceIDs[i] = 0;
				}
			}
		}
	}

	/// <summary>
	/// Makes sure hero 10001 has metadata and drops the first entry with id 10000. It then rebuilds
	/// the inventory from the save, skipping metadata that HeroPool returns no hero for. Online,
	/// outside guest mode, it also reconciles equipped skills with owned skills and loads XP and
	/// tier for each hero that is not borrowed.
	/// </summary>
	public void InitHeros(){
		Debug.Log ("Start init heros");
		// Get all heroes from meta info and instantiate them.

		// Default Hero
		if (!currentSave.heroData.heros.Exists ((HeroMetaData hmd) => {
			return hmd.id == 10001;
		})) {
			HeroMetaData hmd = new HeroMetaData (10001, 1);
			currentSave.heroData.heros.Add (hmd);
		}

		// [BACKWARDS COMPATIBILITY] We no longer allow hero 10000 in the save data!
		int deprecatedHeroIndex = currentSave.heroData.heros
			.FindIndex((HeroMetaData hmd) => {
				return hmd.id == 10000;
			});
		if (deprecatedHeroIndex > -1) {
			currentSave.heroData.heros.RemoveAt(deprecatedHeroIndex); // Hero 10,000 is deprecated
		}

		// Instantiate
		heroInventory.ClearHeros();
		for (int i = 0; i < currentSave.heroData.heros.Count; i++) {
			var hmd = currentSave.heroData.heros [i];
			// A missing owner id is filled from the saved id, but only when a saved id exists;
			// otherwise the empty value is kept.
			if (string.IsNullOrEmpty(hmd.ownerId) && !string.IsNullOrEmpty(metaInfo.savedID)) {
				hmd.ownerId = metaInfo.savedID;
			}
			var hero = Singleton<HeroPool>.Instance.GetHero(hmd);
            if (hero != null) {
                heroInventory.Heros.Add(hero);
            } else {
                continue;
            }

			if (!Singleton<GlobalGameController>.Instance.offlineMode && !Singleton<PlayFabManager>.Instance.isGuestMode && !hero.IsBorrowed) {
				// ensure that all the skills we've equipped exists in our inventory
				for (var j = 0; j < hero.Skills.Length; j++) {
					// An equipped skill the player owns at level 3 has its slot set to 3, while an
					// equipped skill the player does not own (-1) is unequipped.
					if (!string.IsNullOrEmpty(hero.Skills[j].id)) {
						var oldSkillLevel = GetSkillLevel(hero.Skills[j].id);
						if (oldSkillLevel < 0) {
							hero.UnequipSkill(hero.Skills[j].id);
						} else {
							hero.Skills[j].level = oldSkillLevel;
						}
					}
				}

				// now grab the xp and tiers!
				string xpDataKey = hero.ID + "_xp";
				PlayFab.ClientModels.UserDataRecord xpData = null;
				int xp = 0;
				int tier = 0;
				if (Singleton<PlayFabManager>.Instance.combinedPlayerInfo.UserData.TryGetValue(xpDataKey, out xpData)) {
					try {
						HeroXpTier hxt = JsonUtility.FromJson<HeroXpTier>(xpData.Value);
						xp = hxt.xp;
						tier = hxt.tier;
						// Unlike AddHero, tier and XP are written only when the key exists and its
						// JSON parses; otherwise the hero is left as HeroPool returned it.
						hero.SetTier(tier);
						hero.CurXP = xp;
					} catch (Exception) {
						
					}
				}
			}
		}
		// Backwards Compatibility for random hero item stored in player character inventory
		StartCoroutine(CheckAndFillMissingHeroInTitleData());
	}

	/// <summary>
	/// Waits for ItemPool to initialize, then walks the owned items once. Each hero item grants its
	/// hero if it is missing and available in the pool. Each bundle with custom data grants the
	/// skills listed in its catalog entry. The skill data is uploaded once at the end, and only if
	/// a skill actually changed.
	/// </summary>
	IEnumerator CheckAndFillMissingHeroInTitleData(){
		bool needUploadSkills = false;
		yield return new WaitUntil(delegate {
			return Singleton<ItemPool>.Instance.initialized;
		});
		for(int i = 0; i < items.Count; i++) { // Run this for once.
			ZombieRollerz.Item item = Singleton<ItemPool>.Instance.items.Find(delegate(ZombieRollerz.Item search) {
				return search.ItemId.Equals(items[i].id);
			});
			if (item == null) {
				Debug.LogErrorFormat("Found an invalid item in player inventory with id <{0}>", items[i].id);
				continue;
			}
			if (item is ZombieRollerz.HeroItem) {
				HeroItem heroItem = (HeroItem)item;
				if (!heroInventory.ContainsHero(heroItem.heroID) && Singleton<HeroPool>.Instance.HasAvailableHero(heroItem.heroID)) {
					AddHero(new HeroMetaData { id = heroItem.heroID, ownerId = this.metaInfo.savedID});
				}
			} else if (item.Bundle != null && item.Bundle.BundledItems != null && item.Bundle.BundledItems.Count > 0 && !string.IsNullOrEmpty(item.CustomData)) {
				PlayFab.ClientModels.CatalogItem catalogItem = Singleton<PlayFabManager>.Instance.getCatalogItem(item.ItemId);
				if(catalogItem == null) {
					continue;
				}
				var customData = PlayFabManager.deserializeString(catalogItem.CustomData);
				string skillsData;
				if (customData.TryGetValue("skills", out skillsData)) {
					// The "skills" value is read as comma-separated "id@level" entries; empty
					// pieces and pieces without exactly one "@" are skipped.
					var skills = skillsData.Split(',');
					if (skills != null) {
						foreach (var skill in skills) {
							if (skill.Length <= 0) {
								continue;
							}
							var values = skill.Split('@');
							if (values.Length != 2) {
								continue;
							}
							var skillId = values[0];
							var skillLevelStr = values[1];
							var skillLevel = 1;
							// TryParse sets the value to 0 when parsing fails, and the clamp then
							// lifts it to 1. For example, "x@abc" gives 1 and "x@9" gives 5.
							Int32.TryParse(skillLevelStr, out skillLevel);
							// Cap the skill level to 5
							skillLevel = Mathf.Clamp(skillLevel, 1, 5);

							var skillMeta = Singleton<SkillPool>.Instance.GetSkill(skillId);
							// Because GetSkillLevel returns -1 for an unowned skill, any level
							// qualifies for a new skill, while an owned skill changes only when
							// the bundle's level is higher.
							if (skillMeta != null && GetSkillLevel(skillMeta) < skillLevel) {
								AddSkill(skillId, skillLevel);
								needUploadSkills = true;
							}
						}
					}
				}
			}
		}
		if (needUploadSkills) {
			Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData(new Dictionary<string, string>() {
				{"skill", JsonUtility.ToJson(currentSave.skillData)}
			});
		}
	}

	/// <summary>
	/// Rebuilds the battle sequence in saved order, skipping 0 slots and ids not in the inventory,
	/// and stops at MAX_HERO_NUM. Saved ids [10002, 0, 10001] give the sequence 10002 then 10001.
	/// </summary>
	public void InitHeroSequence() {
		Debug.Log ("Start init hero sequence.");
		heroSequence.heros.Clear();
		int initNum = 0;
		for (int i = 0; i < currentSave.heroData.heroSequenceIDs.Length; i++) {
			int id = currentSave.heroData.heroSequenceIDs [i];
			if (id == 0)
				continue;
			Hero tempHero = heroInventory.GetHero (id);
			if (tempHero != null) {
				heroSequence.heros.Add (tempHero);
				++initNum;
				if (initNum >= HeroSequence.MAX_HERO_NUM) {
					break;
				}
			}
		}
		heroSequence.initilalized = true;
	}
	public void ChooseNextHero() {
		if(heroSequence.HasAvailableHero()) {
			heroSequence.ChooseNextHero ();
		}
	}
	/// <summary>
	/// Sends IRevive to each sequence hero's GameObject with the HP multiplier. The default of 1 is
	/// a full revive, and stage changes pass passLevelReviveHPMultiplier instead.
	/// </summary>
	public void ReviveAll(float reviveHPMultiplier=1f) {
		for (int i = 0; i < heroSequence.heros.Count; i++) {
			Hero hero = heroSequence.heros[i];
			ExecuteEvents.Execute<IRevive> (hero.MyGameObject, null, (x, y) => x.Revive(reviveHPMultiplier));
		}
	}

	/// <summary>
	/// The int cast truncates the multiplied gold or gem amount, and the result is written back
	/// into the reward before listeners see it. For example, 7 gold with a 1.5 multiplier becomes
	/// 10. Other types are summed into tempRewardInBattle without any event, and are dropped when
	/// ItemPool maps them to no item.
	/// </summary>
	public void PickRewardInBattle(Reward reward) {
		if (reward.myRewardType == ItemType.unset){
			return;
		}
		if (reward.myRewardType == ItemType.gems) { //Add to dictionary using ItemType.gems.ToString() as key
			reward.amount = (int)(reward.amount * SingleInstance<BattleController>.Instance.gemMultiplier);
			collectedDiamonds += reward.amount;
			if (OnPlayerGetReward != null) {
				OnPlayerGetReward (this, reward);
			}
		} else if (reward.myRewardType == ItemType.gold) {
			reward.amount = (int)(reward.amount * SingleInstance<BattleController>.Instance.coinMultiplier);
			collectedCoins += reward.amount;
			if (OnPlayerGetReward != null) {
				OnPlayerGetReward (this, reward);
			}
		} else {
			var item = Singleton<ItemPool>.Instance.RewardToItem(reward);

			if(item != null) {
				if(!tempRewardInBattle.ContainsKey(item.ItemId)) {
					tempRewardInBattle.Add(item.ItemId, reward.amount);
				} else {
					tempRewardInBattle[item.ItemId] = tempRewardInBattle[item.ItemId] + reward.amount;
				}
			}
		}
	}
	/// <summary>
	/// Grants a reward outside battle. The chain tests exact currency and stone types first, then
	/// substrings of the enum name, so the first test that matches decides the branch. Each random
	/// type repeats its roll once per unit of amount and adds one reward panel entry per unit when
	/// the panel exists. When no stone can be rolled, the fallback both calls this method with a
	/// gem reward and adds the gem currency item.
	/// </summary>
	public void PickRewardPermantently(Reward reward){
		if (reward.myRewardType == ItemType.unset){
			return;
		}
		// For currencies, the panel icon and name come from the first ItemPool item of the same
		// type. The server add runs only when the type maps to a non-empty virtual currency code.
		if (reward.myRewardType == ItemType.gems || reward.myRewardType == ItemType.gold || reward.myRewardType == ItemType.vitality || reward.myRewardType == ItemType.dailyScore || reward.myRewardType == ItemType.survivalTicket || reward.myRewardType == ItemType.weeklyTicket) { // === ItemType.vitality / survivalTicket, or as a currency in ItemPool with a valid playfab virtual currency key
			var cString = PlayFabManager.ItemTypeToVirtualCurrency (reward.myRewardType);
            if (SingleInstance<UI_RewardPanel>.Instance != null)
            {
                SingleInstance<UI_RewardPanel>.Instance.addList(
                    new UI_RewardPanel.IconName(
                    Singleton<ItemPool>.Instance.items.Find(delegate (ZombieRollerz.Item iitem) { return iitem.getType() == reward.myRewardType; }).GetIconSprite(),
                Singleton<TextDatabase>.Instance.uielementDict[Singleton<ItemPool>.Instance.items.Find(delegate (ZombieRollerz.Item iitem) { return iitem.getType() == reward.myRewardType; }).ItemId + "_n"],
                        reward.amount,false));
            }
			if (!string.IsNullOrEmpty (cString)) {
				Singleton<PlayFabManager>.Instance.addCurrency (cString, reward.amount);
			}
		} else if (reward.myRewardType == ItemType.powerupStone || reward.myRewardType == ItemType.xpPotion || reward.myRewardType == ItemType.soulStone) {
			// im currency and can be consumed as such like unlimited stand, so its not really a item as much as it is a currency in disguise 
			var itemReward = Singleton<ItemPool>.Instance.RewardToItem (reward);
			if (itemReward != null) {
				if (SingleInstance<UI_RewardPanel>.Instance != null)
				{
					SingleInstance<UI_RewardPanel>.Instance.addList(
						new UI_RewardPanel.IconName(
							itemReward.GetIconSprite(),
							Singleton<TextDatabase>.Instance.uielementDict[itemReward.ItemId + "_n"],
							reward.amount,false));
				}

				AddItem(itemReward.ItemId, reward.amount);
			}
		} else if (reward.myRewardType == ItemType.randomHeroStone) {
			for (int i = 0; i < reward.amount; i++) {
				var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone(reward.param_1);
				if (SingleInstance<UI_RewardPanel>.Instance != null)
				{
					SingleInstance<UI_RewardPanel>.Instance.addList(
						new UI_RewardPanel.IconName(
							randomStone.GetIconSprite(),
							Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
				}
				AddItem(randomStone.ItemId, 1);
			}
		} else if (reward.myRewardType == ItemType.randomHeroStone_Owned) {
			//change into stone for hero that player has already owned
			for (int i = 0; i < reward.amount; i++) {
				var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone_Owned(reward.param_1);
				if (randomStone != null)
				{
					if (SingleInstance<UI_RewardPanel>.Instance != null)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(
							new UI_RewardPanel.IconName(
								randomStone.GetIconSprite(),
								Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
					}
					AddItem(randomStone.ItemId, 1);
				} 
			}
		} else if (reward.myRewardType == ItemType.randomHeroStone_Upgradeable) {
			
			for (int i = 0; i < reward.amount; i++) {
				var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone_Upgradeable(reward.param_1);
				if (randomStone != null)
				{
					if (SingleInstance<UI_RewardPanel>.Instance != null)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(
							new UI_RewardPanel.IconName(
								randomStone.GetIconSprite(),
								Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
					}
					AddItem(randomStone.ItemId, 1);
				} else {
					//change to gems when no stone is available
					Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
					AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
				}
			}
		} else if (reward.myRewardType.ToString().Contains("randomPUStone")) {
			for (int i = 0; i < reward.amount; i++) {
				var powerup_Stone = getRandomPUStone(reward);
				if (SingleInstance<UI_RewardPanel>.Instance != null)
				{
					SingleInstance<UI_RewardPanel>.Instance.addList(
						new UI_RewardPanel.IconName(
							powerup_Stone.GetIconSprite(),
							Singleton<TextDatabase>.Instance.uielementDict[powerup_Stone.ItemId + "_n"],1,true));
				}
				AddItem(powerup_Stone.ItemId, 1);
			}
		} else if (reward.myRewardType.ToString().Contains("randomHeroPUStone")) {
			for (int i = 0; i < reward.amount; i++) {
				// Random.Range with int bounds excludes the upper bound, so it returns 0 or 1 and
				// each branch has an even chance.
				bool randomChoose = UnityEngine.Random.Range (0, 2) == 0 ? false : true;
				if (randomChoose) { //50% chance to change into random hero stone
					var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone(reward.param_1);
					if (randomStone != null)
					{
						if (SingleInstance<UI_RewardPanel>.Instance != null)
						{
							SingleInstance<UI_RewardPanel>.Instance.addList(
								new UI_RewardPanel.IconName(
									randomStone.GetIconSprite(),
									Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
						}
						AddItem(randomStone.ItemId, 1);

					} else {
						//change to gems when no stone is available
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				} else { // 50% chance to change into power up stone.
					var powerup_Stone = getRandomPUStone(reward);
					if (powerup_Stone != null)
					{
						if (SingleInstance<UI_RewardPanel>.Instance != null)
						{
							SingleInstance<UI_RewardPanel>.Instance.addList(
								new UI_RewardPanel.IconName(
									powerup_Stone.GetIconSprite(),
									Singleton<TextDatabase>.Instance.uielementDict[powerup_Stone.ItemId + "_n"],1,true));
						}
						AddItem(powerup_Stone.ItemId, 1);
					} else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
			}
		} else if (reward.myRewardType.ToString().Contains("randomOwnedPUStone")) {
			for (int i = 0; i < reward.amount; i++) {
				bool randomChoose = UnityEngine.Random.Range (0, 2) == 0 ? false : true;
				if (randomChoose) { //50% chance to change into random stone for hero that already existed
					var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone_Owned(reward.param_1);
					if (randomStone != null)
					{
						if (SingleInstance<UI_RewardPanel>.Instance != null)
						{
							SingleInstance<UI_RewardPanel>.Instance.addList(
								new UI_RewardPanel.IconName(
									randomStone.GetIconSprite(),
									Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
						}
						AddItem(randomStone.ItemId, 1);
					} else { // no stone available, change to gems
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				} else {//50% chance to change into power up stone
					var powerup_Stone = getRandomPUStone(reward);
					if (powerup_Stone != null)
					{
						if (SingleInstance<UI_RewardPanel>.Instance != null)
						{
							SingleInstance<UI_RewardPanel>.Instance.addList(
								new UI_RewardPanel.IconName(
									powerup_Stone.GetIconSprite(),
									Singleton<TextDatabase>.Instance.uielementDict[powerup_Stone.ItemId + "_n"],1,true));
						}
						AddItem(powerup_Stone.ItemId, 1);
					} else {
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				}
			}
		} else if (reward.myRewardType.ToString().Contains("randomUpgradeablePUStone")){
			for (int i = 0; i < reward.amount; i++) {
				bool randomChoose = UnityEngine.Random.Range (0, 2) == 0 ? false : true;
				if (randomChoose) { //50% chance to change into random upgradeable stone
					var randomStone = Singleton<ItemPool>.Instance.RandomHeroStone_Upgradeable(reward.param_1);
					if (randomStone != null)
					{
						if (SingleInstance<UI_RewardPanel>.Instance != null)
						{
							SingleInstance<UI_RewardPanel>.Instance.addList(
								new UI_RewardPanel.IconName(
									randomStone.GetIconSprite(),
									Singleton<TextDatabase>.Instance.uielementDict[randomStone.ItemId + "_n"],1,true));
						}
						AddItem(randomStone.ItemId, 1);
					} else { // no stone available, change to gems
						Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE));
						AddItem(Singleton<ItemPool>.Instance.CurrencyItem(ItemType.gems).ItemId, Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROSTONE);
					}
				} else {//50% chance to change into power up stone
					var powerup_Stone = getRandomPUStone(reward);
					if (SingleInstance<UI_RewardPanel>.Instance != null)
					{
						SingleInstance<UI_RewardPanel>.Instance.addList(
							new UI_RewardPanel.IconName(
								powerup_Stone.GetIconSprite(),
								Singleton<TextDatabase>.Instance.uielementDict[powerup_Stone.ItemId + "_n"],1,true));
					}
					AddItem(powerup_Stone.ItemId, 1);
				}
			}
		} else if(reward.myRewardType.ToString().Contains("randomHeroCharacter")){
			// addRandomHero is called only inside the panel check, so no hero is rolled or granted
			// when the reward panel is absent.
			for (int i = 0; i < reward.amount; i++) {
				if (SingleInstance<UI_RewardPanel>.Instance != null)
				{
					var ret = addRandomHero(reward);
					if(ret != null) SingleInstance<UI_RewardPanel>.Instance.addList(ret);
				}
			}
		}
	}
    /// <summary>
    /// Reads bounds from the reward type's enum name: a name of the form X_2_4 gives a level range
    /// of 2 to 4. Names that do not split into exactly three parts on "_" use the unfiltered roll,
    /// and Int32.Parse throws when a part is not numeric.
    /// </summary>
    public static ZombieRollerz.Item getRandomPUStone(Reward reward) {
		var rewardTypeSplit = reward.myRewardType.ToString ().Split ('_');
		if (rewardTypeSplit.Length != 3) {
			return Singleton<ItemPool>.Instance.randomPUStone();
		}
		var minLevelStr = rewardTypeSplit [1];
		var maxLevelStr = rewardTypeSplit [2];
		int minLevel;
		int maxLevel;
		minLevel = Int32.Parse (minLevelStr);
		maxLevel = Int32.Parse (maxLevelStr);
		return Singleton<ItemPool>.Instance.randomPUStone(minLevel, maxLevel);
	}
	/// <summary>
	/// Reads a star range from the enum name in the same way, then rolls a star inclusively; the +1
	/// is there because the int Range excludes its upper bound. It picks a random unowned,
	/// available, non-borrowed hero of that star, grants its HeroItem through PlayFab and adds the
	/// hero locally. It returns null, granting nothing, when no HeroItem maps to the hero.
	/// </summary>
	public UI_RewardPanel.IconName addRandomHero(Reward reward) {
		var rewardTypeSplit = reward.myRewardType.ToString ().Split ('_');
		if (rewardTypeSplit.Length != 3) {
			return new UI_RewardPanel.IconName(null,"Parse Error",1);
		}
		var minStarStr = rewardTypeSplit [1];
		var maxStarStr = rewardTypeSplit [2];
		int minStar;
		int maxStar;
		minStar = Int32.Parse (minStarStr);
		maxStar = Int32.Parse (maxStarStr);
		int randomStar = UnityEngine.Random.Range (minStar, maxStar + 1);
        var heroCandidates = Singleton<HeroPool>.Instance.GetAllHeros().FindAll(delegate(Hero h) {
            return h.Star == randomStar 
            && !h.IsBorrowed
            && !heroInventory.ContainsHero(h.ID)
            && h.IsAvailable;
        });
        if (heroCandidates.Count > 0) {
            var razzledDazzle = heroCandidates[UnityEngine.Random.Range(0, heroCandidates.Count)];
            HeroMetaData hmd = new HeroMetaData { id = razzledDazzle.ID, 
                ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID };
			if (heroInventory.ContainsHero(hmd.id)) {
				Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, razzledDazzle.Star * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROPERSTAR));
				return null;
			}
            // also grant the item providing this hero
            var heroItems = Singleton<ItemPool>.Instance.items
                .FindAll(tempItem => tempItem is HeroItem)
                .Find(hItem => (hItem as HeroItem).heroID == hmd.id);
            if (heroItems != null) {
                string[] targetItem;
                targetItem = new string[] { heroItems.ItemId };

                Singleton<PlayFabManager>.Instance.GrantItem(targetItem, 1);
                Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero(hmd);
            } else {
                return null;
            }
            string heroName = "";
            // The lookup key is the hero name reduced by KeepAlphabeticalAndTransToLower; when no
            // entry is found, the raw name is shown.
            if(!Singleton<TextDatabase>.Instance.uielementDict.TryGetValue(CustomMethods.KeepAlphabeticalAndTransToLower(razzledDazzle.Name), out heroName)) {
                heroName = razzledDazzle.Name;
            }
            return new UI_RewardPanel.IconName(
                               razzledDazzle.DialogIcon,
                               heroName, 1, true);
		} else { //if player has all heros, change to gems instead.
			// The gem amount is based on maxStar, not on the star that was rolled. A range of 3 to
			// 5 that rolls 4 with no 4-star hero left pays 5 times GEMREWARDFORMAXHEROPERSTAR.
			Singleton<GlobalGameController>.Instance.CurrentPlayer.PickRewardPermantently(new Reward(ItemType.gems, maxStar * Singleton<GlobalGameController>.Instance.CurrentGlobalSetting.GEMREWARDFORMAXHEROPERSTAR));
			return null;
		}
	}

	/// <summary>
	/// Rolls one star between min and max inclusive and picks an unrecruited hero of that star
	/// without granting it. It returns 0 when none of that star remain, even if heroes of other
	/// stars in the range do.
	/// </summary>
	public int GetOneUnrecruitedHeroId(int min=2 , int max=3) {		
		int randomStar = UnityEngine.Random.Range (min, max + 1);
        var heroCandidates = Singleton<HeroPool>.Instance.GetAllHeros().FindAll(delegate (Hero h) {
			return h.Star == randomStar
				&& !h.IsBorrowed
				&& !heroInventory.ContainsHero(h.ID)
                && h.IsAvailable;
		});
		if (heroCandidates.Count > 0) {
			Hero h = heroCandidates[UnityEngine.Random.Range(0, heroCandidates.Count)];
			if (!heroInventory.ContainsHero(h.ID)) {
				return h.ID;
			}
		} 
		return 0;
	}
	/// <summary>
	/// Adds to the amount, creating the key if it is missing. Activity counting and the luck quests
	/// run only once ActivityPool has initialized, so amounts loaded earlier are not counted as
	/// collected.
	/// </summary>
	public void addToBank(ItemType item, int amount){		
		if (bank.ContainsKey (item)) {
			bank [item] += amount;
		} else {
			bank.Add (item, amount);
		}
		if (!Singleton<ActivityPool>.Instance.initialized) {
			return;
		}
		Activity.collectItem_Add (item, amount);
		checkLuck (item);
	}
	/// <summary>
	/// An unknown key is ignored entirely, and no lower bound is applied to the result. The
	/// bankrupt quests fire only when the value lands exactly on 0, and the all-currencies check
	/// indexes both gold and gems, which Awake seeds.
	/// </summary>
	public void subFromBank(ItemType item, int amount){		
		if (bank.ContainsKey (item)) {
			bank [item] -= amount;
			if (!Singleton<ActivityPool>.Instance.initialized) {
				return;
			}
			Activity.consumeItem_Add (item, amount);
			checkLuck (item);
            if (bank[item] == 0 && (item == ItemType.gems
                || item == ItemType.gold)) {
                Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(1, SpecialUniqueQuest.countType.BankruptOneCurrency);
            }
            if (bank[ItemType.gems] == 0 && bank[ItemType.gold] == 0) {
                Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(1, SpecialUniqueQuest.countType.BankruptAllCurrencies);
            }
		}
	}
	/// <summary>
	/// Overwrites or creates the amount and never reaches the activity or luck tracking that
	/// addToBank and subFromBank perform.
	/// </summary>
	public void setBank(ItemType item, int amount){		
		if (bank.ContainsKey (item)) {
			bank [item] = amount;
		} else {
			bank.Add (item, amount);
		}
		if (!Singleton<ActivityPool>.Instance.initialized) {
			return;
		}

	}
	/// <summary>
	/// Gold and gems are reported minus their temporary reservation, so the result can be negative
	/// when more is reserved than banked. A missing key returns 0 without subtracting anything.
	/// </summary>
	public int getFromBank(ItemType itemType){
		int tempUsed = 0;
		if (itemType == ItemType.gold) {
			tempUsed = TemporarilyUsedGold;
		} else if (itemType == ItemType.gems) {
			tempUsed = TemporarilyUsedGem;
		}
		int actual = 0;
		if (bank.TryGetValue (itemType, out actual)) {
			return	actual - tempUsed;
		}
		return 0;
	}
	/// <summary>
	/// Passes the digits of gold and of gems to the lucky check with 4, then the concatenation of
	/// both with 8. For example, 777 gold and 12 gems are checked as "777", "12" and "77712".
	/// </summary>
	public void checkLuck(ItemType item){		
		int luck;
		var gold = bank[ItemType.gold];
		luck = SpecialUniqueQuest.checkLuckyCondition(gold.ToString(), 4);
		Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(luck, SpecialUniqueQuest.countType.LuckyDigitOneCurrency);
		var gems = bank[ItemType.gems];
		luck = SpecialUniqueQuest.checkLuckyCondition(gems.ToString(), 4);
		Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(luck, SpecialUniqueQuest.countType.LuckyDigitOneCurrency);
		if (bank.ContainsKey (ItemType.gold) && bank.ContainsKey (ItemType.gems)) {
			var gc = bank[ItemType.gold];
			luck = SpecialUniqueQuest.checkLuckyCondition(gc.ToString() + bank[ItemType.gems].ToString(), 8);
			Singleton<QuestPool>.Instance.advanceSpecialUniqueQuests(luck, SpecialUniqueQuest.countType.LuckyDigitAllCurrencies);
		}
	}
	/// <summary>
	/// Offline, the battle's collected coins and gems go straight into the bank; online, both are
	/// passed to PlayFabManager.finishLevel. Quests and statistics advance in both cases, and each
	/// read decrypts the current value.
	/// </summary>
	public void playerFinishLevel() {
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			addToBank (ItemType.gold, collectedCoins);
			addToBank (ItemType.gems, collectedDiamonds);
		} else {
			Singleton<PlayFabManager>.Instance.finishLevel (collectedCoins, collectedDiamonds);
		}

		Singleton<QuestPool>.Instance.advanceCollectQuests (collectQuest.collectType.gold, collectedCoins);
		Singleton<QuestPool>.Instance.advanceCollectQuests (collectQuest.collectType.gems, collectedDiamonds);
        Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gems_Collected, collectedDiamonds);
        Singleton<Statistics>.Instance.addValue(Statistics.trackedStatistic.S_Gold_Collected, collectedCoins);
	}
	/// <summary>
	/// Re-seeds the bank first, with 5 vitality and 3 of each ticket, so stale values never survive
	/// a reload. A failed server fetch returns false at that point, before the pools below are
	/// initialized. After loading, it patches older saves, sets tutorial flags from finished level
	/// ids 10 and 22, unlocks level 58 once 57 is finished, and sorts the known zombie cards.
	/// </summary>
	public bool LoadData(bool loadServerData = true) {
		// clear old item data
		setBank (ItemType.gold, 0);
		setBank (ItemType.gems, 0);
		setBank (ItemType.vitality, 5);
		setBank (ItemType.survivalTicket, 3);
		setBank (ItemType.weeklyTicket, 3);
		setBank (ItemType.dailyScore, 0);
		setBank (ItemType.questScore, 0);
		setBank (ItemType.realMoney, 0);
	    setBank(ItemType.skillDust, 0);

		// Offline or with a local save, the save is read through PlayerSaveIO. With loadServerData
		// false, the current save is kept as is, which ResetData relies on.
		if (Singleton<GlobalGameController>.Instance.offlineMode || Singleton<GlobalGameController>.Instance.m_initData.useLocalPlayerSave) {
			currentSave = PlayerSaveIO.Load ();
		} else if(loadServerData) { //load from server
		    var result = Singleton<PlayFabManager>.Instance.updateCurrentUserTitleData();
		    if (!result) {
		        return false;
		    }
		}

		// quest data
		Singleton<QuestPool>.Instance.Init();
		// activity data	
		Singleton<ActivityPool>.Instance.StartCoroutine (Singleton<ActivityPool>.Instance.Init ());

		Singleton<ResearchPool>.Instance.Init();
		Singleton<Statistics>.Instance.Init();

		// backwards compatibility.
		if (currentSave.basicData.refreshLimitedStoreTimesLeft < 0) {
			currentSave.basicData.refreshLimitedStoreTimesLeft = GlobalSettings.MAX_REFRESH_LIMITED_TIMES;
		}
		if (currentSave.basicData.refreshMissionTimesLeft < 0) {
			currentSave.basicData.refreshMissionTimesLeft = GlobalSettings.MAX_REFRESH_MISSION_TIMES;
		}
		// ---
		if (!Singleton<GlobalGameController>.Instance.enableAds) {
			currentSave.tutorialData.doubleloot = true;
		}

		int index = -1;
		// Each flag is derived from whether the level with that id has status hasFinished; a
		// missing entry gives index -1 and leaves the flag unchanged.
		index = currentSave.mapData.mapLevelProgressList.FindIndex(x => x.id == 10);
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			currentSave.tutorialData.getHeroStone = true;
		}
		index =  currentSave.mapData.mapLevelProgressList.FindIndex(x => x.id == 22);
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			currentSave.tutorialData.getpustone = true;
		}

		//load zombie cards level 1.5
		index = currentSave.mapData.mapLevelProgressList.FindIndex(x => x.id == 57);
		if (index >= 0 && currentSave.mapData.mapLevelProgressList[index].st == LevelStatus.hasFinished) {
			index = currentSave.mapData.mapLevelProgressList.FindIndex(x => x.id == 58);
			// Level 58 gets a justUnlocked entry only when no entry exists yet, so existing
			// progress on it is never overwritten.
			if (index < 0) {
				currentSave.mapData.GetOrAddLevelProgressData(58, LevelStatus.justUnlocked);
			}
		}

		if (currentSave != null && currentSave.zombieData != null && currentSave.zombieData.knownZombies != null) {
			currentSave.zombieData.knownZombies.Sort(ZombieCardMetaData.CompareTo);
		}

		if (onPlayerLoadData != null) {
			onPlayerLoadData ();
		}
		return true;
	}

	/// <summary>
	/// The meta info is always written to disk. Quest data, the current level id, hero metadata and
	/// activity data are then copied into the save. Online, the save is uploaded when requested and
	/// is not written locally; offline, it is written locally.
	/// </summary>
	public void SaveData(bool uploadToServer = true) {
		if (metaInfo == null || currentSave == null) {
			Debug.LogError("Failed to save data, there is no valid meta info nor player save");
			return;
		}
		PlayerSaveIO.Save (metaInfo);

		Singleton<QuestPool>.Instance.savePlayerQuestData ();
		try {
			if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null) {
				currentSave.mapData.currentLevelPointID = Singleton<GlobalGameController>.Instance.currentLevelPointData.id;
			}
		} catch (NullReferenceException e) {
			Debug.LogError(e);
		}

		// Copies state from the hero instances back into the save metadata, so it has to run
		// before the save is uploaded or written.
		UpdateHeroMetaDataFromHeros ();
		Singleton<ActivityPool>.Instance.savePlayerActivityData();

		if (!Singleton<GlobalGameController>.Instance.offlineMode) {
			// save player data every time we save
			if (uploadToServer) {
				Singleton<PlayFabManager>.Instance.uploadCurrentUserTitleData();
			}
		} else {
			PlayerSaveIO.Save (currentSave);
		}
	}

	/// <summary>
	/// Clears local state, deletes the local save and starts over with a fresh PlayerSave and reset
	/// meta info. Online, it requests a server data reset and an inventory reset and waits for each
	/// callback, then calls Init(false) so that the new save is not replaced by a server fetch. It
	/// must be run as a coroutine.
	/// </summary>
	public IEnumerator ResetData() {
        bank.Clear();
        items.Clear();
        heroInventory.Heros.Clear();
		heroSequence.heros.Clear();
		Singleton<GlobalGameController>.Instance.startGameTime = (int)Time.time;
		PlayerSaveIO.DeleteSave();
		currentSave = new PlayerSave();
		Singleton<QuestPool>.Instance.resetData();
		AnalyticsManager.analyticToggleList.Clear();
		metaInfo.analyticToggleList = new List<string>();
		metaInfo.timeInvestment = 0f;
		metaInfo.realTimeCreation = (DateTime.Now - new DateTime(1970,1,1)).TotalSeconds;
		Singleton<DialogEventManager>.Instance.ReInit();


		if (!Singleton<GlobalGameController>.Instance.offlineMode) {
			PlayFabManager.OnResetData += PlayFabManager_OnResetData;
			Singleton<PlayFabManager>.Instance.ResetData ();
			Singleton<PlayFabManager>.Instance.displayLoadingPanel(true);
			// wait until we have confirmation that data has been reset
			float timer = 10f;
			// The timer counts down by Time.deltaTime each frame, so the 10 seconds follow scaled
			// game time. On success the flag is cleared for the next reset; on timeout an error is
			// shown and the reset continues anyway.
			yield return new WaitUntil(() => {
				if (timer > 0) {
					if (isDataReset) {
						isDataReset = false;
						return true;
					} else {
						timer -= Time.deltaTime;
						return false;
					}
				} else {
					Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_resetCurrency);
					return true;
				}
			});

			Singleton<PlayFabManager>.Instance.ResetInventory();
			PlayFabManager.OnResetInventory += PlayFabManager_OnResetInventory;
			timer = 10f;
			yield return new WaitUntil(() => {
				if (timer > 0) {
					if (isInventoryReset) {
						isInventoryReset = false;
						return true;
					} else {
						timer -= Time.deltaTime;
						return false;
					}
				} else {
					Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.error_resetInventory);
					return true;
				}
			});
		}
		Init(false);
		yield return null;
		Singleton<PlayFabManager>.Instance.hideLoadingPanel();
		Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.resetData);

		yield break;
	}

	private bool isDataReset = false;
	/// <summary>
	/// Both handlers unsubscribe themselves after one call. A false success leaves the flag false,
	/// so the wait in ResetData runs until its timeout.
	/// </summary>
	private void PlayFabManager_OnResetData(bool success) {
		isDataReset = success;
		PlayFabManager.OnResetData -= PlayFabManager_OnResetData;
	}

	private bool isInventoryReset = false;
	private void PlayFabManager_OnResetInventory(bool success) {
		isInventoryReset = success;
		PlayFabManager.OnResetInventory -= PlayFabManager_OnResetInventory;
	}

	/// <summary>
	/// Each hero instance is matched to the first metadata entry with the same id, and the code
	/// assumes such an entry exists; AddHero and InitHeros both keep the inventory built from that
	/// list.
	/// </summary>
	public void UpdateHeroMetaDataFromHeros() {
		// Update Hero Meta Data
		List<HeroMetaData> metaDatas = currentSave.heroData.heros;
		foreach (Hero hero in heroInventory.Heros) {
			// Find Corres. Meta Data
			HeroMetaData correspondingMetaData = metaDatas.Find((HeroMetaData meta) => {
				return meta.id == hero.ID;
			});
			correspondingMetaData.UpdateFromHero (hero);
		}
	}

	/// <summary>
	/// Increments the death count, marks the revive booster as unlocked, and then notifies
	/// OnPlayerKilled listeners.
	/// </summary>
	public void Die() {
		this.currentSave.basicData.deathCount++;

		if (!this.currentSave.tutorialData.unlockPbRevive)
		{
			this.currentSave.tutorialData.unlockPbRevive = true;
		}

		if (OnPlayerKilled != null) {
			OnPlayerKilled (this);
		}
	}

	// Timeline
	public int CurrentEnergy {
		get {
			return energyInventory.currentEnergy;
		}
	}
	/// <summary>
	/// Clamped at 0. AddEnergy subtracts the amount it adds, so a potential of 5 followed by adding
	/// 8 gives 0, and HandleOnBattleOver resets it.
	/// </summary>
	private int potentialEnergy = 0;
	public int PotentialEnergy {
		get {
			return potentialEnergy;
		}
		set {
			potentialEnergy = Mathf.Max (0, value);
		}
	}
	/// <summary>
	/// After adding, it checks the current hero's HeroSpellCaster and raises
	/// OnPLayerHasEnergyForSkill only when a skill is selected and current energy covers its cost.
	/// </summary>
	public void AddEnergy(int amount) {
		PotentialEnergy -= amount;
		energyInventory.Add(amount);
		if (OnPlayerAddEnergy != null) {
			OnPlayerAddEnergy(this, amount);
		}
		if (CurrentHero != null) {
			HeroSpellCaster spellCaster = CurrentHero.MyGameObject.GetComponent<HeroSpellCaster>();
			if (spellCaster.CurrentSkill != null && CurrentEnergy >= spellCaster.CurrentSkill.EnergyCost) {
				if (OnPLayerHasEnergyForSkill != null) {
					OnPLayerHasEnergyForSkill.Invoke(this, amount);
				}
			}
		}
	}

	/// <summary>
	/// All or nothing: with 4 energy, a request to lose 5 returns false and nothing is deducted or
	/// announced.
	/// </summary>
	public bool LoseEnergy(int amount) {
		if (energyInventory.currentEnergy >= amount) {
			energyInventory.Lose(amount);
			if (OnPlayerLoseEnergy != null) {
				OnPlayerLoseEnergy(this, amount);
			}
			return true;
		}
		return false;
	}

	public void AddMaxEnergyModifier(AttributeModifier mod) {
		energyInventory.MaxEnergyAttribute.AddModifier(mod);
	}
	public void RemoveMaxEnergyModifier(AttributeModifier mod) {
		energyInventory.MaxEnergyAttribute.RemoveModifier(mod);
	}

	public bool CanAfford(int amount) {
		return energyInventory.CanAfford(amount);
	}

	// Meet new zombies
	public static List<Action<Player, string, int>> OnPlayerMetNewZombieCallbackList = new List<Action<Player, string, int>>(50);
	/// <summary>
	/// Records each new name and tier pair once and invokes every callback in
	/// OnPlayerMetNewZombieCallbackList in list order.
	/// </summary>
	public void MeetNewZombie(string zombie, int tier, bool boss) {
		if (!currentSave.tutorialData.prologueLevel) {
			// ignore meeting zombies while we do tutorials
			return;
		}

		if (!KnowZombie(zombie, tier)) {
			currentSave.zombieData.knownZombies.Add(new ZombieCardMetaData(zombie, tier, boss));
			for (int i = 0; i < OnPlayerMetNewZombieCallbackList.Count; i++) {
				OnPlayerMetNewZombieCallbackList[i](this, zombie, tier);
			}
		}
	}

	/// <summary>
	/// Searches the global CurrentPlayer's save rather than this instance, matching on both name
	/// and tier.
	/// </summary>
	public bool KnowZombie(string zombie, int tier) {
		for (int i=0;i<Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies.Count;i++) {
			ZombieCardMetaData zmd = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.zombieData.knownZombies[i];
			if (zmd.zombieName == zombie && tier == zmd.zombieTier) {
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Sums bonuses over the tiers of the named zombie whose card type matches and whose card the
    /// player knows. A card at level L adds valuePerUpgrade[L-1], capped at the last entry, and
    /// level 0 adds nothing. With values [0.1, 0.2, 0.3], level 2 adds 0.2 and level 5 adds 0.3.
    /// </summary>
    public float GetTotalZombieCardMultiplier(string zombieName, ZombieData.ZombieCardType zct) {
        float dmgMultiplier = 0.0f;
        foreach(Zombie zomb in Singleton<ZombiePool>.Instance.zombies) {	
            foreach(ZombieData.ZombieCardStructure zcs in zomb.BaseData.tiers) {
                if (zcs.type == zct) {
                    if (zomb.Name.Equals(zombieName) && (currentSave.getZombieCardMetaData(zomb.Name, zcs.associatedTier) != null)) { // if it's within list, if null then we don't know this zombie yet so defaults to zero.
                        var tmpLvl = currentSave.getZombieCardMetaData(zomb.Name, zcs.associatedTier).cardLevel;
                        int finalLvl = tmpLvl - 1;
                        if (finalLvl < 0) { continue; }
                        if (finalLvl < zcs.valuePerUpgrade.Count) {
                            dmgMultiplier += zcs.valuePerUpgrade[finalLvl]; }
                            else {
                            dmgMultiplier += zcs.valuePerUpgrade[zcs.valuePerUpgrade.Count - 1]; }
                        }
                }
            }				
        }
        return dmgMultiplier;
    }

    /// <summary>
    /// Same lookup and capping as the named overload, summed over every zombie in ZombiePool
    /// instead of only one name.
    /// </summary>
    public float GetTotalZombieCardMultiplier(ZombieData.ZombieCardType zct) {
		float dmgMultiplier = 0.0f;	
		foreach(Zombie zomb in Singleton<ZombiePool>.Instance.zombies) {	
			foreach(ZombieData.ZombieCardStructure zcs in zomb.BaseData.tiers) {
				if (zcs.type == zct) {
					if (currentSave.getZombieCardMetaData(zomb.Name, zcs.associatedTier) != null) { // if it's within list, if null then we don't know this zombie yet so defaults to zero.
                        var tmpLvl = currentSave.getZombieCardMetaData(zomb.Name, zcs.associatedTier).cardLevel;
						int finalLvl = tmpLvl - 1;
						if (finalLvl >= 0) {
	                        if (finalLvl < zcs.valuePerUpgrade.Count) {
	                            dmgMultiplier += zcs.valuePerUpgrade[finalLvl]; }
	                        else {
	                            dmgMultiplier += zcs.valuePerUpgrade[zcs.valuePerUpgrade.Count - 1]; }
						}
                    }
				}
			}				
		}
		return dmgMultiplier;
	}


	/// <summary>
	/// ons controlling item inventory of the player.
	/// </summary>
	/// <returns>The item meta data by item identifier.</returns>
	/// <param name="itemId">Item identifier.</param>

	public ItemMetaData GetItemMetaDataByItemId (string itemId) {
		// Returns the first entry with this catalog id, or null when there is none.
		int index = items.FindIndex (delegate(ItemMetaData item) {
			return item.id.Equals (itemId);
		});
		if (index > -1) {
			return items [index];
		}
		return null;
	}

	/// <summary>
	/// Gets the item amount by item identifier.
	/// </summary>
	/// <returns>The item amount by item identifier.</returns>
	/// <param name="itemId">Item identifier.</param>
	public int GetItemAmountByItemId(string itemId) {
		int index = items.FindIndex (delegate(ItemMetaData item) {
			return item.id.Equals(itemId);
		});
		if (index > -1) {
			return items[index].amount;
		}
		return 0;
	}

	/// <summary>
	/// Gets the item amount by item instance identifier.
	/// especially for stackable items
	/// </summary>
	/// <returns>The item amount by item instance identifier.</returns>
	/// <param name="itemInstanceId">Item instance identifier.</param>
	public int GetItemAmountByItemInstanceId(string itemInstanceId) {
		// Matches on instance id rather than catalog id and returns 0 when no entry matches.
		int index = items.FindIndex (delegate(ItemMetaData item) {
			return item.instanceId.Equals(itemInstanceId);
		});
		if (index > -1) {
			return items[index].amount;
		}
		return 0;
	}
		
	/// <summary>
	/// Refused offline. An existing stack is grown through ModifyItemUses on its instance id;
	/// otherwise a new grant is requested. The local items list is not changed here.
	/// </summary>
	public void AddItem(string itemId, int amount) {
		
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			Debug.LogError("Failed to add item in offline mode.");
			return;
		}
		int index = items.FindIndex (delegate(ItemMetaData itm) {
			return itm.id.Equals (itemId);
		});
		if (index > -1) {
			Singleton<PlayFabManager>.Instance.ModifyItemUses (items[index].instanceId, amount);
		} else {
			Singleton<PlayFabManager>.Instance.GrantItem (new string[]{ itemId }, amount);
		}
	}
	/// <summary>
	/// Checks the local amount before sending a negative ModifyItemUses request. A true result
	/// means the request was sent, not that the server has confirmed it.
	/// </summary>
	public bool RemoveItem(string itemId, int amount) {
		if (Singleton<GlobalGameController>.Instance.offlineMode) {
			Debug.LogError("Failed to remove item in offline mode.");
			return false;
		}
		int index = items.FindIndex (delegate(ItemMetaData itm) {
			return itm.id.Equals (itemId);
		});
		if (index > -1) {
			if (items [index].amount >= amount) {
				Singleton<PlayFabManager>.Instance.ModifyItemUses (items[index].instanceId, -amount);
				return true;
			}
			Debug.LogErrorFormat ("There are not enough item {0} in players inventory.", itemId);
			return false;
		}
		Debug.LogErrorFormat ("Player doesn't have any item {0}.", itemId);
		return false;
	}

	/// <summary>
	/// Matches first by instance id, then by catalog id, where the entry adopts the new instance
	/// id, and otherwise appends a new entry. A null RemainingUses becomes 0. Unlike the other
	/// overloads, an amount of 0 does not remove the entry.
	/// </summary>
	public void UpdateLocalItem(PlayFab.ClientModels.ItemInstance itemInstance) {
		int index = items.FindIndex (delegate(ItemMetaData itm) {
			return itm.instanceId.Equals (itemInstance.ItemInstanceId);
		});
		if (index > -1) {
			items [index].amount = itemInstance.RemainingUses.GetValueOrDefault ();
		} else {
			index = items.FindIndex(delegate(ItemMetaData itm) {
				return itm.id.Equals(itemInstance.ItemId);
			});
			if (index > -1) {
				items[index].instanceId = itemInstance.ItemInstanceId;
				items [index].amount = itemInstance.RemainingUses.GetValueOrDefault ();
			} else {
				ItemMetaData imd;
				if (!itemInstance.Expiration.HasValue) {
					imd = new ItemMetaData (itemInstance.ItemId, itemInstance.ItemInstanceId, itemInstance.RemainingUses.GetValueOrDefault ());
				} else {
					imd = new ItemMetaData (itemInstance.ItemId, itemInstance.ItemInstanceId, itemInstance.RemainingUses.GetValueOrDefault (), itemInstance.Expiration);
				}
				items.Add (imd);
			}
		}
	}

	/// <summary>
	/// Removal at amount 0 happens only in the instance-id branch. An entry matched by catalog id
	/// takes the new instance id and amount, even when that amount is 0.
	/// </summary>
	public void UpdateLocalItem(ItemMetaData metaData) {
		int index = items.FindIndex (delegate(ItemMetaData itm) {
			return itm.instanceId.Equals (metaData.instanceId);
		});
		if (index > -1) {
			items [index].amount = metaData.amount;
			// used up items are removed, except the ads removal item
			if (metaData.amount == 0 && metaData.id != "com.landetra.pinballquest.adsremoval") {
				items.RemoveAt (index);
			}
		} else {
			index = items.FindIndex(delegate(ItemMetaData itm) {
				return itm.id.Equals(metaData.id);
			});
			if (index > -1) {
				items[index].instanceId = metaData.instanceId;
				items [index].amount = metaData.amount;
			} else {
				items.Add (metaData);
			}
		}
	}

	/// <summary>
	/// Only entries matched by instance id are updated; an unknown instance id is logged and
	/// nothing changes.
	/// </summary>
	public void UpdateLocalItem (string itemInstanceId, int remainedUses) {
		int index = items.FindIndex (delegate(ItemMetaData itm) {
			return itm.instanceId.Equals (itemInstanceId);
		});
		if (index > -1) {
			items [index].amount = remainedUses;
			// used up items are removed, except the ads removal item
			if (remainedUses == 0 && items[index].id != "com.landetra.pinballquest.adsremoval") { 
				items.RemoveAt (index);
			}
		} else {
			Debug.LogErrorFormat ("Failed to update local item: there is not a local item with instance id {0} in the player inventory", itemInstanceId);
		}
	}

	/// <summary>
	/// Merges by catalog id by summing amounts; when an entry already exists, the incoming entry's
	/// instance id is not used.
	/// </summary>
	public void AddLocalItem(ItemMetaData imd) {
		var idx = items.FindIndex((_imd) => {
			return _imd.id == imd.id;
		});
		if (idx < 0) {
			items.Add(imd);
		} else {
			items[idx].amount += imd.amount;
		}
	}

    // skill management
    public SkillMetaData.Genre GetSkillGenre(string id) {
        // Ids that SkillPool does not know are reported as Genre.unknown.
        var sMeta = Singleton<SkillPool>.Instance.GetSkill(id);
        if (sMeta != null) {
            return sMeta.SkillGenre;
		}
		return SkillMetaData.Genre.unknown;
	}
    /// <summary>
    /// Counts owned skills flagged as new whose SkillPool genre matches, looking each one up in the
    /// pool.
    /// </summary>
    public int GetNewSkillCount(SkillMetaData.Genre genre) {
        return currentSave.skillData.ownedSkills.FindAll((SkillMetaData.ProgressData pd) => {
            return pd.isNew && GetSkillGenre(pd.id) == genre;
        }).Count;
    }
    public int GetNewSkillCount() {
        return currentSave.skillData.ownedSkills.FindAll((SkillMetaData.ProgressData pd) => {
            return pd.isNew;
        }).Count;
    }
    /// <summary>
    /// Does nothing when the skill is not owned.
    /// </summary>
    public void SetSkillNovelty(SkillMetaData skillMeta, bool value) {
        int skillIndex = currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData s) => {
            return s.id == skillMeta.ID;
        });
        if (skillIndex > -1) {
            currentSave.skillData.ownedSkills[skillIndex].isNew = value;
        }
    }
    public bool GetSkillNovelty(SkillMetaData skillMeta) {
        int skillIndex = currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData s) => {
            return s.id == skillMeta.ID;
        });
        if (skillIndex > -1) {
            return currentSave.skillData.ownedSkills[skillIndex].isNew;
        }
        return false;
    }
	/*
	 * Return -1 If this skill is not owned by player
	 */
	public int GetSkillLevel(SkillMetaData skillMeta) {
        int skillIndex = currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData s) => {
			return s.id == skillMeta.ID;
		});
		if (skillIndex > -1) {
			return currentSave.skillData.ownedSkills [skillIndex].level;
		}
		return -1;
	}

	/*
	 * Return -1 If this skill is not owned by player
	 */
	public int GetSkillLevel(string skillId) {
		int skillIndex = currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData s) => {
			return s.id == skillId;
		});
		if (skillIndex > -1) {
			return currentSave.skillData.ownedSkills [skillIndex].level;
		}
		return -1;
	}

	/// <summary>
	/// Delegates to the string overload using the skill's ID.
	/// </summary>
	public bool AddSkill(SkillMetaData skillMeta, int _level) {
        return AddSkill(skillMeta.ID, _level);
	}

    /// <summary>
    /// Adds an unowned skill at the given level and returns true. An owned skill is only ever
    /// raised: owned at 2, a request for 1 returns false and a request for 3 sets 3. After a raise,
    /// every available, non-borrowed hero compares its equipped skills with the new level; a newly
    /// added skill skips that step.
    /// </summary>
    public bool AddSkill(string skillId, int _level) {
        int skillIndex = currentSave.skillData.ownedSkills.FindIndex((SkillMetaData.ProgressData s) => {
            return s.id == skillId;
        });
        if (skillIndex < 0) {
			currentSave.skillData.ownedSkills.Add(new SkillMetaData.ProgressData() {
                id = skillId,
                level = _level
            });
            return true;
        }
        if (currentSave.skillData.ownedSkills[skillIndex].level < _level) {
            currentSave.skillData.ownedSkills[skillIndex].level = _level;

            // find all the equipped heroes that have grinded this skill, and compare their level too
            // since this skill is auto-equipped, we have to loop over everything
			for (var i = 0; i < heroInventory.Heros.Count; i++) {
				var hero = heroInventory.Heros[i];
				if (hero.IsBorrowed || !hero.IsAvailable) {
					continue;
				}
				hero.CompareSkillWithEquippedSkills(skillId, _level);
			}
            return true;
        }
        return false;
    }

	/// <summary>
	/// Seconds since the Unix epoch, measured from local DateTime.Now, minus realTimeCreation,
	/// which ResetData sets with the same formula.
	/// </summary>
	public double getRealTimeInvestment() {
		return (DateTime.Now - new DateTime(1970,1,1)).TotalSeconds - metaInfo.realTimeCreation;
	}

	/// <summary>
	/// Unlike AddSkill, it sets the level exactly, so it can lower it, always returns true, and
	/// never updates equipped skills on heroes.
	/// </summary>
	public bool SetSkill(string skillId, int _level) {
		int skillIndex = currentSave.skillData.ownedSkills.FindIndex ((SkillMetaData.ProgressData s) => {
			return s.id == skillId;
		});
		if (skillIndex < 0) {
            currentSave.skillData.ownedSkills.Add(new SkillMetaData.ProgressData() {
                id = skillId,
                level = _level
            });
            return true;
		}
		currentSave.skillData.ownedSkills [skillIndex].level = _level;
		return true;
	}

	/// <summary>
	/// Returns the first non-borrowed hero, in inventory order, that has the skill in any slot, or
	/// 0 when none does.
	/// </summary>
	public int GetHeroIdWhoEquippedSkill(string skillId) {
		foreach (Hero hero in heroInventory.Heros) {
            if (hero.IsBorrowed) {
                continue;
            }
			for (var i = 0; i < hero.Skills.Length; i++) {
				if (hero.Skills[i].id == skillId) {
					return hero.ID;
				}
			}
		}

		return 0;
	}

	public void ClearSkills() {
		currentSave.skillData.ownedSkills.Clear ();
	}

	/// <summary>
	/// A revive booster bought before battle is used first. Without one, the sequence switches to
	/// the next hero when one is available and the current hero is dead; otherwise the player dies.
	/// </summary>
	private void HandleOnHeroDead (Hero hero)
	{
		var reviveItem = purchaseBeforeBattle.Find (delegate(PrebattleItem item) {
			return item is PrebattleItemRevive;
		});
		if (reviveItem != null && reviveItem.IsAvailable) {
			reviveItem.runBooster ();
			reviveItem.reset ();
		} else {
			if (heroSequence.HasAvailableHero ()) {
				if (CurrentHero.MyHealth.IsDead) {
					ChooseNextHero ();
				}
			} else {
				Die ();
			}
		}
	}

    /// <summary>
    /// Sets every pool skill with a non-empty ID to the given level, overriding both higher and
    /// lower existing levels.
    /// </summary>
    public void GetAllSkills(int level = 1) {
        foreach (SkillMetaData skill in Singleton<SkillPool>.Instance.GetSkills(delegate(SkillMetaData s) { return !string.IsNullOrEmpty(s.ID); })) {
			SetSkill(skill.ID, level);
		}
	}

	/// <summary>
	/// Stores zero in both encrypted currency fields, so the battle's counts start from a valid
	/// ciphertext.
	/// </summary>
	private void HandleOnBattleBegan(){
		// Clear Record from Last Level
		killedZombiesAmount = 0;
		int zero = 0; 
		collectedDiamonds = zero;
		collectedCoins = zero;

		heroSequence.OnBattleBegan ();
	}

	/// <summary>
	/// On BattleScene, it totals the prices of selected prebattle items by currency, purchases each
	/// one, and online sends the gem and gold totals. It then clears energy, builds a prologue
	/// sequence when one applies, auto-fills an empty or overridden sequence, and instantiates it.
	/// On MapCore, it removes an expired borrowed hero and consumes a leftover random hero item.
	/// </summary>
	private void GlobalGameController_OnLoadSceneFinished (string sceneName) {
		if (sceneName.Equals ("BattleScene")) {
			int gemFromPrebattle = 0;
			int goldFromPrebattle = 0;
			// Consume Items
			foreach (var element in purchaseBeforeBattle) {
				if (element.isSelected) {
					if (element.Currency == ItemType.gems) {
						gemFromPrebattle += element.Price;
					} else if (element.Currency == ItemType.gold) {
						goldFromPrebattle += element.Price;
					}
					element.purchase ();
				}
			}
			if (!Singleton<GlobalGameController>.Instance.offlineMode) {
				Singleton<CommunicationController>.Instance.SubtractVCPrebattle ("GM", gemFromPrebattle);
				Singleton<CommunicationController>.Instance.SubtractVCPrebattle ("GC", goldFromPrebattle);
			}

			energyInventory.Clear ();

			if (ShouldPlayPrologueLevel) {
				// When the game was started directly in BattleScene, the prologue is detected from
				// the names of loaded scenes instead of from level data.
				if (GlobalGameController.firstScene.Equals ("BattleScene")) {
                        for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; ++i) {
                            UnityEngine.SceneManagement.Scene nextScene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
                            if (nextScene.isLoaded) {
                                if(nextScene.name == "Pre_prologue_0_0" || nextScene.name == "Prologue_2ndGen") { // old and new prologues respectively
                                    heroSequence.GeneratePrologueLevelHeroSequence();
                                }
                            }
                        }
				} else {
					// User may just log in before visit map and enter a level.
					if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null) {
						if (Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 1) {
							heroSequence.GeneratePrologueLevelHeroSequence();
						}
					}
				}
			}
			if (heroSequence.heros.Count == 0
				|| Singleton<GlobalGameController>.Instance.useOverrideHeroSequence) {
				heroSequence.AutoFill ();
            }
			if (heroSequence.heros.Count > 0) {
				heroSequence.InstantiateAllHeros ();
			}

		} else if (sceneName.Equals("MapCore")) {
			// Once the borrowed uses reach zero, the first borrowed hero found is removed and its
			// id is stored in metaInfo.expiredBorrowedHero.
			if (currentSave.heroData.borrowedHeroRemainingUse <= 0) {
				Hero targetToRemove = null;
				foreach (Hero hero in heroInventory.Heros) {
					if (hero.IsBorrowed) {
						targetToRemove = hero;
						break;
					}
				}
				if (targetToRemove != null) {
					Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.expiredBorrowedHero = targetToRemove.ID;
					RemoveHero (targetToRemove);
				}
			}

			if (!Singleton<GlobalGameController>.Instance.offlineMode) {
				ItemMetaData gatchaAction = items.Find ((imd) => {
					return imd.id.Equals ("randomHeroCharacter");
				});

				if (gatchaAction != null) {
					//backwards compatibility for 1_6 character
					Singleton<PlayFabManager>.Instance.CosumeRandomHeroItem (gatchaAction.instanceId, 2, 2,false);
				}
			}
		}
	}

	/// <summary>
	/// Killing a higher tier also credits lower-tier cards that are known: a tier 2 kill adds 1 to
	/// tier 2 and 2 to tier 1, and a tier 3 kill adds 1, 2 and 3 to tiers 3, 2 and 1. A boss
	/// matches the first card with its name, whatever the tier. A prop adds 1 to the first card
	/// with its name.
	/// </summary>
	private void HandleOnDamagableObjectDie (DamagableLogic sender) {
		// record stats for bestiary purposes
		// to save some memory, we're only basically going to figure out killed monsters via ZombieCardMetaData list
		//		this is because we're running exclusive of the main story, so there is no way to handle "unknown" zombies
		if (!Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.prologueLevel) {
			return;
		}
		if (CustomMethods.HasLayer(sender.gameObject, GlobalSettings.enemyLayer)) {
			killedZombiesAmount++;
			// grab the zombie
			ZombieLogic zombLogic = sender.GetComponent<ZombieLogic>();
			if (zombLogic != null) {
				var found = currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmdf) => {
					return zcmdf.zombieName == zombLogic.zombieName && (zcmdf.zombieTier == zombLogic.Tier || zombLogic.isBoss);
				});
				if (found != null) {
					if (zombLogic.isBoss) {
						found.increaseKillCount(1, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(zombLogic.Tier));
					} else {
						// kill prereq, crude but it gets the job done
						if (zombLogic.Tier == 1) {
							found.increaseKillCount(1, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(1));
						}
						if (zombLogic.Tier == 2) {
							// a tier 2 kill also counts 2 kills for tier 1
							var tierOneCardMeta = currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmdf) => {
								return zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 1;
							});
							if (tierOneCardMeta != null) {
								tierOneCardMeta.increaseKillCount(2, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(1));
							}
							found.increaseKillCount(1, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(2));
						}
						if (zombLogic.Tier == 3) {
							var tierOneCardMeta = currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmdf) => {
								return zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 1;
							});
							var tierTwoCardMeta = currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmdf) => {
								return zcmdf.zombieName == zombLogic.zombieName && zcmdf.zombieTier == 2;
							});
							if (tierOneCardMeta != null) {
								tierOneCardMeta.increaseKillCount(3, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(1));
							}
							if (tierTwoCardMeta != null) {
								tierTwoCardMeta.increaseKillCount(2, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(2));
							}
							found.increaseKillCount(1, zombLogic.ZombieInstance.BaseData.getKillsPerUpgrade(3));
						}
					} 
				}
			} else {
				ZombiePropLogic zombPropLogic = sender.GetComponent<ZombiePropLogic>();
				if (zombPropLogic != null) {
					var found = currentSave.zombieData.knownZombies.Find((ZombieCardMetaData zcmdf) => {
						return zcmdf.zombieName == zombPropLogic.zombieName;
					});
					if (found != null) {
						found.increaseKillCount(1, zombPropLogic.ZombieInstance.BaseData.getKillsPerUpgrade(1));
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets the sequence order and potential energy. On a win, it records the survival tier, runs
	/// first-completion unlocks for level ids 1, 3, 6, 8 and 15, marks the level finished, advances
	/// farthestLevelPointId only in normal mode, and sets every pending unlock to justUnlocked,
	/// overwriting its previous status.
	/// </summary>
	private void HandleOnBattleOver (int curLevel, bool win){
		heroSequence.CurrentOrder = 0;
		potentialEnergy = 0;
        
		LevelPointProgressData finalLevelPointData = Singleton<GlobalGameController>.Instance.currentLevelPointData;
		if (win) {
			maxLevel = SingleInstance<BattleController>.Instance.TotalStageNum;
			// if the level we just finished is the highest tier
			if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.survival 
                && Singleton<GlobalGameController>.Instance.currentSurvivalModeTier > currentSave.basicData.survivalMaxTier) {
				currentSave.basicData.survivalMaxTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
            }

			try {
				if(finalLevelPointData.st != LevelStatus.hasFinished) {
					if(finalLevelPointData.id == 1) {
					//prologue done, by this time it's all known, but just in case.
                        currentSave.tutorialData.unlock_map = true;

						// we only trigger this once - as this is the final tutorial, we just dump it in the tutorialdata list
						currentSave.tutorialData.prologueLevel = true;

					} else if (finalLevelPointData.id == 3) {						
						//drag the map.
						currentSave.tutorialData.hasUnlockedMapDrag = true;
						if (!currentSave.tutorialData.addedbear) {
                            // Unlock Ice World
                            var heroMet = new HeroMetaData { id = 10002, ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID };
							Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero (heroMet);
							Hero targetHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero (10002);
							string ballModifierName = typeof(BallModifier_Chill).ToString ();
							string skillName = typeof(UltimateSkill_IceWall).ToString ();
							int skillLevel = GetSkillLevel (ballModifierName);
							if (skillLevel < 1) {
								skillLevel = 1;
								AddSkill (ballModifierName, 1);
							}
							targetHero.EquipSkill (ballModifierName, SkillMetaData.Genre.ballModifier, 0, skillLevel);
							skillLevel = GetSkillLevel (skillName);
							if (skillLevel < 1) {
								skillLevel = 1;
								AddSkill (skillName, 1);
							}
							targetHero.EquipSkill (skillName, SkillMetaData.Genre.ultimate, 1, skillLevel);

							UploadSkillData ();
                            
							currentSave.tutorialData.addedbear = true;
							currentSave.tutorialData.unlockPbEnergy = true; // and energy booster / ice cream
						}
					} else if (finalLevelPointData.id == 6) {
						if (!currentSave.tutorialData.addedclown) {
							// Unlock Sand World
							HeroMetaData heroMet = new HeroMetaData { id = 10003, ownerId = Singleton<GlobalGameController>.Instance.CurrentPlayer.metaInfo.savedID };
							Singleton<GlobalGameController>.Instance.CurrentPlayer.AddHero (heroMet);
							Hero targetHero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.GetHero (10003);
							string ballModifierName = typeof(BallModifier_Rehit).ToString ();
							string skillName = typeof(UltimateSkill_Dance).ToString ();
							int skillLevel = GetSkillLevel (ballModifierName);
							if (skillLevel < 1) {
								skillLevel = 1;
								AddSkill (ballModifierName, 1);
							}
							targetHero.EquipSkill (ballModifierName, SkillMetaData.Genre.ballModifier, 0, skillLevel);
							skillLevel = GetSkillLevel (skillName);
							if (skillLevel < 1) {
								skillLevel = 1;
								AddSkill (skillName, 1);
							}
							targetHero.EquipSkill (skillName, SkillMetaData.Genre.ultimate, 1, skillLevel);

                            UploadSkillData();

                            currentSave.tutorialData.addedclown = true;
						}
					} else if (finalLevelPointData.id == 8) {
						currentSave.tutorialData.unlockPbMercenary = true; // unlock shield
                        
					} else if (finalLevelPointData.id == 15) { 
						currentSave.basicData.lastRefreshLimitedShopTimeSeconds = 0; // reset limited shop refresh timer
					}
				}
				finalLevelPointData.st = LevelStatus.hasFinished;
				// The farthest level point is the highest one won on the map's levels.
				if (SingleInstance<BattleController>.Instance.CurrentLevelMode == LevelMode.normal && finalLevelPointData.id > currentSave.mapData.farthestLevelPointId) {
					currentSave.mapData.farthestLevelPointId = finalLevelPointData.id;
				}
                foreach(int i in Singleton<GlobalGameController>.Instance.pendingUnlockList) {
                    var unlockable = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.GetOrAddLevelProgressData(i, LevelStatus.locked);
                    unlockable.st = LevelStatus.justUnlocked;
				}

			} catch (NullReferenceException) {
				// A NullReferenceException anywhere in the win block ends up here, and only the
				// two null cases checked below are logged.
				if (finalLevelPointData == null) {
					Debug.LogError("Failed to find current level point data");
				} else if (Singleton<GlobalGameController>.Instance.pendingUnlockList == null) {
					Debug.LogError("Failed to find current level point pending unlock list");
				}
			}
		} else {
			// Keeps the larger of maxLevel and the current stage id plus one; with maxLevel 3 and
			// stage id 4 it becomes 5.
			maxLevel = SingleInstance<BattleController>.Instance.CurrentStageId + 1 <= maxLevel ? maxLevel : SingleInstance<BattleController>.Instance.CurrentStageId + 1;
		}
		for (int i = 0; i < purchaseBeforeBattle.Count; i++) {
            if (purchaseBeforeBattle[i].IsAvailable) {
                purchaseBeforeBattle[i].reset();
            }
		}
	}

    private void HandleOnReloadButtonClicked() {
        Singleton<QuestPool>.Instance.advanceSimpleCounterQuests(1, SimpleCounterQuest.countType.BallRetrieveCounter);

        SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall);
    }

	/// <summary>
	/// Finishing stage 1 of level 1 sets the prologue flag. Every stage except the final one
	/// revives the whole sequence at passLevelReviveHPMultiplier.
	/// </summary>
	private void HandleOnLevelFinished(int curLevel){
        if (Singleton<GlobalGameController>.Instance.currentLevelPointData != null 
            && Singleton<GlobalGameController>.Instance.currentLevelPointData.id == 1
            && SingleInstance<BattleController>.Instance.CurrentStageId == 1) {
            // unlock prologue
            currentSave.tutorialData.prologueLevel = true;
        }
		//revive hp.
		if (curLevel != SingleInstance<BattleController>.Instance.FinalStageId) { //if not last level
			ReviveAll(this.passLevelReviveHPMultiplier);
		}
	}

	private void BattleController_OnBattleQuit () {
		Singleton<GlobalGameController>.Instance.BackToMap();
    }

	/// <summary>
	/// Serializes basicData compactly with JsonUtility and uploads it under the "basic" key.
	/// </summary>
	public void UploadBasicData() {
		Dictionary<string, string> data = new Dictionary<string, string> {
			{ "basic", JsonUtility.ToJson(currentSave.basicData, false) }
		};
		Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(data);
	}

    /// <summary>
    /// Uploads skillData under the "skill" key through PlayFabTitleDataManager, while the coroutine
    /// above uploads through PlayFabManager.
    /// </summary>
    public void UploadSkillData() {
        Dictionary<string, string> data = new Dictionary<string, string> {
            { "skill", JsonUtility.ToJson(currentSave.skillData, false) }
        };
        Singleton<PlayFabTitleDataManager>.Instance.uploadCurrentUserTitleData(data);
    }

	// Nested Class
	public class HeroInventory {

		private List<Hero> m_Heros;

		public HeroInventory () {
			m_Heros = new List<Hero>();
		}

		public List<Hero> Heros {
			get{
				return m_Heros;
			}
		}

		/// <summary>
		/// Adds the Rating of each available hero, optionally skipping borrowed ones, plus 10 per
		/// tier for each saved power-up. Heroes rated 120 and 80 with power-up tiers 2 and 3 give
		/// 200 + 50 = 250.
		/// </summary>
		public int Rating(bool ignoreBorrowedHero) {
			int heroRating = 0;
			for (int i = 0; i < m_Heros.Count; i++) {
				Hero h = m_Heros [i];
				if (!h.IsAvailable) {
					continue;
				}
				if (ignoreBorrowedHero && h.IsBorrowed) {
					continue;
				}
				heroRating += h.Rating;
			}
			int puTierRating = 0;
			for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData.Count; i++) {
				var pum = Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.upData.powerupsSaveData[i];
				if (pum != null) {
					int tier = pum.tier;
					puTierRating += tier * 10;
				}
			}
			int rating = heroRating + puTierRating;
			return rating;
		}

		/// <summary>
		/// Returns null when the inventory is empty.
		/// </summary>
		public Hero FirstHero {
			get {
				if (Heros.Count > 0)
					return m_Heros [0];
				return null;
			}
		}

		public Hero GetHero(int id) {
			return m_Heros.Find((Hero h) => {
				return h.ID == id;
			});
		}

		public Hero GetHero(int id, Predicate<Hero> match) {
			return m_Heros.Find(match);
		}

		/// <summary>
		/// Returns false when the backing list is null rather than throwing.
		/// </summary>
		public bool ContainsHero(int heroID) {
			if (m_Heros == null)
				return false;
			return m_Heros.FindIndex((Hero h) => {
				return h.ID == heroID;
			}) > -1;
		}

		public bool HasBorrowedHero() {
			return m_Heros.FindIndex((Hero h) => {
				return h.IsBorrowed;
			}) > - 1;
		}

		public void ClearHeros() {
			m_Heros.Clear();
		}

        /// <summary>
        /// Returns the first hero, in inventory order, whose id is not in ids, or 0 when every hero
        /// is listed.
        /// </summary>
        public int GetUnusedHeroId(int[] ids) {
            var ret = Heros.Find((Hero h) => {
                return CustomMethods.FindIndexInArray(ids, h.ID) < 0;
            });
            if (ret != null) {
                return ret.ID;
            }
            return 0;
        }

		/// <summary>
		/// Like the overload above, but it also excludes id 10000 and requires match to accept the
		/// id.
		/// </summary>
		public int GetUnusedHeroId(int[] ids, Predicate<int> match) {
			var ret = Heros.Find((Hero h) => {
				return CustomMethods.FindIndexInArray(ids, h.ID) < 0 && h.ID != 10000 && match(h.ID);
			});
			if (ret != null) {
				return ret.ID;
			}
			return 0;
		}

		/// <summary>
		/// Compares by id against the given list, excludes 10000, and requires match; it returns
		/// the Hero itself, or null when none qualifies.
		/// </summary>
		public Hero GetUnusedHero(List<Hero> heros, Predicate<int> match) {
			var ret = Heros.Find((Hero h) => {
				return heros.FindIndex((_h) => {
					return _h.ID == h.ID;
				}) < 0 && h.ID != 10000 && match(h.ID);
			});
			return ret;
		}
	}
}
