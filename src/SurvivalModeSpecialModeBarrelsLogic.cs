/*
 * Runs a timed bonus round in which the player breaks a grid of barrels to reveal items.
 * GenerateStage clears the field, builds the grid one column per frame inside a cinematic, and
 * fences three sides with bouncy borders. It then hands control back with a countdown UI.
 * OnItemActivated holds revealed items in place and unpickable. When duration elapses, barrels and
 * borders are destroyed, the held items are picked up one every 0.1 seconds, and Finish is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class SurvivalModeSpecialModeBarrelsLogic : SurvivalModeSpecialModeController {

	public GameObject innerBarrelPrefab;
	public GameObject outterBarrelPrefab;
	private GameObject barrelPrefab;
	public GameObject borderPrefab;
	public Rect2D zone;
	public string ui_hint;
	public float padding = 1.5f;
	public float ui_hint_size = 2.0f;
	public SpawnedItem[] barrelSpawnItem;

	public GameObject timerPrefab;
	private UICountdown timerInstance;
	private GameObject timerGO;

	private List<GameObject> barrelList;
	private List<GameObject> borderList;
	private List<GameObject> spawnedObjects = new List<GameObject>();

	private WaitForSeconds waitForCollectRewards;

	void Awake () {
		barrelList = new List<GameObject>();
		borderList = new List<GameObject>();
		waitForCollectRewards = new WaitForSeconds(0.1f);
	}
	
	public override IEnumerator GenerateStage () {
	    if (SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather == Weather.rainy) {
	        SingleInstance<BattleController>.Instance.CurrentStage.CurrentWeather = Weather.sunny;
	    }
		ClearDamagableProps();
		if (SingleInstance<BattleController>.Instance.MainBall != null) {
			SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
		}
		SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
		SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
		
		yield return new WaitForSeconds(0.5f);

		bool spawnedSpecifiedItem = false;
		Vector3 pos = Vector3.zero;
		// Columns run toward -x and rows toward -z from (zone.left, zone.bottom). Example: left 4,
		// bottom 2 and padding 1.5 put barrel i 2, j 1 at x 1, z 0.5.
		for (int i = 0; i < zone.width; i++) {
			for (int j = 0; j < zone.height; j++) {
				spawnedSpecifiedItem = false;
				pos.Set(
					zone.left - i * padding,
					0,
					zone.bottom - j * padding
				);
				bool isOutterBarrel;
				// Perimeter barrels use the outer prefab and cannot be damaged; for example, a 5
				// by 4 zone has 14 outer and 6 inner barrels.
				if ((i == 0) || (i == zone.width - 1.0f) || (j == 0) || (j == zone.height - 1.0f)) {
					isOutterBarrel = true;
				}
				else {
					isOutterBarrel = false;
				}
				barrelPrefab = isOutterBarrel ? outterBarrelPrefab : innerBarrelPrefab;
				GameObject clone = Instantiate(barrelPrefab, pos, barrelPrefab.transform.rotation);
				barrelList.Add(clone);
				
				if (isOutterBarrel) {
					clone.GetComponent<DamagableLogic>().isDamagable = false;
				}
				else {
					SpawnItemLogic spawnItemLogic = clone.GetComponent<SpawnItemLogic>();
					if (spawnItemLogic != null) {
						// spawnedSpecifiedItem is reset to false for every cell, so each inner
						// barrel gets its own random pick from barrelSpawnItem.
						if (!spawnedSpecifiedItem) {
							if (barrelSpawnItem.Length > 0) {
								spawnItemLogic.specifiedItem = barrelSpawnItem[UnityEngine.Random.Range(0, barrelSpawnItem.Length)];	
							}
						}
						// Items are neither collected on reveal nor chosen randomly;
						// OnItemActivated takes them over.
						spawnItemLogic.collectSpawnedItemInstantly = false;
						spawnItemLogic.spawnRandomly = false;
						spawnItemLogic.OnItemActivated += OnItemActivated;
					}
				}
			}
			// Yielding once per column spreads the instantiation over several frames.
			yield return null;
		}

		// Corners sit half a unit beyond the outermost barrel centres, except along zone.bottom.
		// Borders run pos1 to pos2, pos2 to pos3 and pos3 to pos4, so no border is built between
		// pos4 and pos1. Example: height 4 with padding 1.5 makes the first border 5 units long.
		Vector3 pos1 = new Vector3(zone.left + 0.5f, 0, zone.bottom);
		Vector3 pos2 = new Vector3(zone.left + 0.5f, 0, zone.bottom - (zone.height - 1.0f) * padding - 0.5f);
		Vector3 pos3 = new Vector3(zone.left - (zone.width - 1.0f) * padding - 0.5f, 0, zone.bottom - (zone.height - 1.0f) * padding - 0.5f);
		Vector3 pos4 = new Vector3(zone.left - (zone.width - 1.0f) * padding - 0.5f, 0, zone.bottom);

		GameObject bordre1 = BuildBorder(pos1, pos2, borderPrefab);
		GameObject bordre2 = BuildBorder(pos2, pos3, borderPrefab);
		GameObject bordre3 = BuildBorder(pos3, pos4, borderPrefab);

		borderList.Add(bordre1);
		borderList.Add(bordre2);
		borderList.Add(bordre3);

		yield return new WaitForSeconds(1f);

		SingleInstance<BattleController>.Instance.ExitCinematic();
		
		SingleInstance<BattleController>.Instance.Cannon.SetActive(true);

		FindObjectOfType<BattleButtonSkill>().forceHidden = true;

		//显示QTE界面
		StartCountTime();
		isRunning = true;

		// From here the round lasts duration seconds, however many barrels are broken.
		yield return new WaitForSeconds(duration);

		for (int i = 0; i < barrelList.Count; i++) {
			var item = barrelList[i];
			if (item != null) {
				Destroy(item);
			}
		}
		barrelList.Clear();

		for (int i = 0; i < borderList.Count; i++) {
			Destroy(borderList[i]);
		}

		for (int i = 0; i < spawnedObjects.Count; i++) {
			var item = spawnedObjects[i];
			// Pickability is restored before OnPickup, reversing what OnItemActivated set.
			ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.IsPickable = true);
			ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.OnPickup());
			
			yield return waitForCollectRewards;
		}

		StopCountTime();

		FindObjectOfType<BattleButtonSkill>().forceHidden = false;

		yield return new WaitForSeconds(1f);

		Finish();
	}

	/// <summary>
	/// Centres a border between the two points, stretches its x scale to their distance and turns
	/// it to face the segment's horizontal normal, with high bounce-back.
	/// </summary>
	private GameObject BuildBorder (Vector3 pos1, Vector3 pos2, GameObject prefab) {
		GameObject clone = Instantiate(prefab, (pos1 + pos2) / 2, prefab.transform.rotation);
		
		Vector3 axisOfProp = pos2 - pos1;
		Vector3 direction = CustomMethods.HorizontalNormalVecotr(axisOfProp, 1);
		clone.transform.localScale = new Vector3(axisOfProp.magnitude, clone.transform.localScale.y, clone.transform.localScale.z);
		clone.transform.LookAt(clone.transform.position + direction, Vector3.up);
		
		NormalBounceLogic normalBounceLogic = clone.GetComponent<NormalBounceLogic>();
		normalBounceLogic.bounceBackStrength = BounceStrength.High;
		normalBounceLogic.canBounce = true;

		return clone;
	}

	void OnItemActivated (SpawnItemLogic spawnItemLogic, GameObject item) {
		if (item == null || !item.activeSelf) {
			return;
		}

		ExecuteEvents.Execute<IPickable>(item, null, (x, y) => x.IsPickable = false);
		var pos = item.transform.position;
		// Items are lifted to height 1.5 and recorded so GenerateStage can collect them after the
		// timer runs out.
		pos.y = 1.5f;
		item.transform.position = pos;
		spawnedObjects.Add(item);
	}

	public override void StartCountTime() {
		base.StartCountTime();
		
		// The countdown UI is parented to the centre QTE transform without keeping its world
		// position, and it counts down the same duration the round waits for.
		timerGO = Instantiate(timerPrefab);
		timerGO.transform.SetParent(SingleInstance<BattleUILogic>.Instance.qteUITransformCenter, false);
		timerGO.transform.localPosition = Vector3.zero;
		timerInstance = timerGO.GetComponentInChildren<UICountdown>();
		timerInstance.StartCountDown(duration);
	}
	
	public override void StopCountTime() {
		base.StopCountTime();
		
		if (timerGO != null) {
			Destroy(timerGO);
		}
	}
}
