/*
 * Drops a treasure chest onto the stage and ties its lifecycle into the battle flow. A spawn
 * method creates the chest ten units above (0, 0, -10) and tweens it down over one second. It also
 * fills the chest's drop list and subscribes to its land, open and disappear events. On landing,
 * the hero's ball is retrieved, the camera focuses on the chest, and only then can a hit open it.
 * When the chest disappears the camera defocuses, and OnCameraDefocused resumes play by advancing
 * the stage phase.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(FocusPropCinematic))]
public class SurvivalModeChestSpawner : MonoBehaviour {
	public GameObject chestPrefab;
	public List<DropItemInfo> dropItemInfoList;
	public DropItemInfo dropItemInfo_gem;
	/// <summary>
	/// Gem cap and running count. droppedGemTimes is never reset in this class, so the cap is
	/// shared by every chest this component fills.
	/// </summary>
	private int maxDroppedGemTimes;
	private int droppedGemTimes;
	private FocusPropCinematic focusPropCinematic;
	public float dropItemMultiplierToDifficultyRatio = 1.0f;

	private List<GameObject> chestList = new List<GameObject>();

	void Awake() {
		focusPropCinematic = GetComponent<FocusPropCinematic>();
	}

	public void SetDropItemLogicDeathList(DropItemLogic dropItemLogic) {
		// The death list is rebuilt from scratch, so a chest holds either the single gem entry or
		// the full list, never both.
		dropItemLogic.dropItemOnDeathList.Clear();
		int currentTier = Singleton<GlobalGameController>.Instance.currentSurvivalModeTier;
		// Tier 24 and up allows 3 gem chests, 12 and up allows 2, 6 and up allows 1. Below tier 6
		// the cap keeps its previous value, which is 0 on a fresh component. Example: at tier 13
		// the first two chests drop a gem and the third gets the whole dropItemInfoList.
		if (currentTier >= 24) {
			maxDroppedGemTimes = 3;
		}
		else if (currentTier >= 12) {
			maxDroppedGemTimes = 2;
		}
		else if (currentTier >= 6) {
			maxDroppedGemTimes = 1;
		}

		if (droppedGemTimes < maxDroppedGemTimes) {
			droppedGemTimes++;
			dropItemLogic.dropItemOnDeathList.Add(dropItemInfo_gem);
		}
		else {
			for (int i = 0; i < dropItemInfoList.Count; i++) {
				DropItemInfo dropItemInfo = dropItemInfoList[i];
				dropItemLogic.dropItemOnDeathList.Add(dropItemInfo);
			}
		}
	}

	public bool SpawnChestWithRandomDrop () {
		// Only the newest chest is tracked. Clearing here drops earlier references without
		// destroying those chests, so ClearAllChest removes only this one.
		chestList.Clear();
		var spawnPosition = new Vector3(0, 0, -10);
		if (chestPrefab == null) {
			return false;
		}
		
		var clone = Instantiate(
			chestPrefab,
			spawnPosition + Vector3.up * 10,
			chestPrefab.transform.rotation
		);
		
		iTween.MoveBy(clone, iTween.Hash("y", -10, "time", 1f, "easetype", iTween.EaseType.easeInOutExpo, "oncomplete", "OnLand", "oncompletetarget", clone));
		
		DropItemLogic dropItemLogic = clone.GetComponent<DropItemLogic>();
		if (dropItemLogic != null) {
			SetDropItemLogicDeathList(dropItemLogic);
		}

		TreasureLogic treasureLogic = clone.GetComponent<TreasureLogic>();
		// Opening is off while the chest falls; OnTreasureChestLand turns it back on.
		treasureLogic.openOnHit = false;
		treasureLogic.delegateOnTreasureChestLand += OnTreasureChestLand;
		treasureLogic.delegateOnTreasureDisappeared += OnTreasureChestDisappeared;
		treasureLogic.delgateOnTreasureOpened += OnTreasureChestOpened;
		
		// The chest deals a fixed 100 damage to destructable-layer objects it touches.
		DamagableOnTouch damagableOnTouch = clone.AddComponent<DamagableOnTouch>();
		damagableOnTouch.SetDamage(100);
		damagableOnTouch.damageMode = DamagableOnTouch.DamageMode.fix;
		damagableOnTouch.damagableLayerWhenTouching = GlobalSettings.destructable;
		
		Collider collider = clone.GetComponent<Collider>();
		// As a trigger, contacts raise trigger events instead of physical collisions.
		collider.isTrigger = true;
		

		chestList.Add(clone);
		return true;
	}

	/// <summary>
	/// Same flow as the random drop, but the chest drops the given item through
	/// specifiedDropOnDeath, and the gem counters are left untouched.
	/// </summary>
	public bool SpawnChestOfSpecifiedItem(DropItemInfo dropItemInfo) {
		chestList.Clear();
		var spawnPosition = new Vector3(0, 0, -10);

		var clone = Instantiate(
			chestPrefab,
			spawnPosition + Vector3.up * 10,
			chestPrefab.transform.rotation
		);
		iTween.MoveBy(clone, iTween.Hash("y", -10, "time", 1f, "easetype", iTween.EaseType.easeInOutExpo, "oncomplete", "OnLand", "oncompletetarget", clone));

		DropItemLogic dropItemLogic = clone.GetComponent<DropItemLogic>();
		if (dropItemLogic != null) {
			dropItemLogic.specifiedDropOnDeath = true;
			dropItemLogic.specifiedDropItemInfo = dropItemInfo;
		}

		TreasureLogic treasureLogic = clone.GetComponent<TreasureLogic>();
		treasureLogic.openOnHit = false;
		treasureLogic.delegateOnTreasureChestLand += OnTreasureChestLand;
		treasureLogic.delgateOnTreasureOpened += OnTreasureChestOpened;
		treasureLogic.delegateOnTreasureDisappeared += OnTreasureChestDisappeared;
		
		DamagableOnTouch damagableOnTouch = clone.AddComponent<DamagableOnTouch>();
		damagableOnTouch.SetDamage(100);
		damagableOnTouch.damageMode = DamagableOnTouch.DamageMode.fix;
		damagableOnTouch.damagableLayerWhenTouching = GlobalSettings.destructable;
		
		Collider collider = clone.GetComponent<Collider>();
		collider.isTrigger = true;

		chestList.Add(clone);
		return true;
	}

	public void ClearAllChest () {
		for (int i = 0; i < chestList.Count; i++) {
			Destroy(chestList[i].gameObject);
		}
		chestList.Clear();
	}
	
	/// <summary>
	/// Play halts here: fever pauses and the current hero's ball is retrieved before the camera
	/// focuses on the chest.
	/// </summary>
	private void OnTreasureChestLand (TreasureLogic chest) {
		SingleInstance<BattleController>.Instance.feverManager.PauseFever();
		SingleInstance<BattleController>.Instance.RetrieveBall(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall, false, false);
		focusPropCinematic.FocusOnThisObject();
		chest.openOnHit = true;
	}
	
	private void OnTreasureChestOpened (GameObject sender, GameObject droppedItem) {
		
	}

	private void OnTreasureChestDisappeared (TreasureLogic treasure) {
		focusPropCinematic.Defocus(true);
	}

	public void OnCameraDefocused () {
		SingleInstance<BattleController>.Instance.CurrentStage.EnterNextPhase();
		SingleInstance<BattleController>.Instance.UnlockCannon();
		SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
	}
}
