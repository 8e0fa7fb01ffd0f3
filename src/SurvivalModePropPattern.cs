/*
 * Places one obstacle pattern, a list of prefab units laid out around a centre, onto a free grid
 * point of the stage. CanSpawn filters by phase and, as a side effect, picks a random preset whose
 * centre maps to an unlocked empty point. It stores that choice in center and currentSettingID, so
 * it must run before Spawn. Spawn occupies the point, rotates the pattern root by the preset angle
 * and adds the units one at a time as children, keeping their rigidbodies kinematic until all are
 * placed. Clear frees the point and kills or destroys what was spawned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

public class SurvivalModePropPattern : MonoBehaviour {
	[System.Serializable]
	public struct Settings {
		public IntVector2 center;
		public int angle;
	}

	[System.Serializable]
	public struct Unit {
		public GameObject prefab;
		public Vector3 positionOffset;
		public Vector3 rotation;
	}

	// 设置能触发障碍物模式的最低阶数
	public int minPhase;

	// 能触发断层时是否还能出现它。
	public bool enableInMinibossLevel = true;
	public bool enableInBossLevel = true;
	public float maxSpawnPropInterval = 0.2f;
	public float minSpawnPropInterval = 0.02f;
	public int maxPhase = 99;
	// 障碍物出现的中心点位置。
	[HideInInspector]
	public StageCoordinatePoint center;
	// 障碍物的预设置
	public List<Settings> preSettings;
	// 障碍物的配置列表。
	public List<Unit> list;
	// 是否是编辑模式
	public bool inEditMode;
	private List<GameObject> spawnedObjectsList;
	private List<Rigidbody> frozenRigidbodyList;

	public bool CanSpawn {
		get {
			LevelLogic level = SingleInstance<BattleController>.Instance.CurrentStage;
			if (level.CurrentPhase < minPhase || level.CurrentPhase > maxPhase) {
				return false;
			}

			// Every ninth phase counts as a boss phase and every third as a miniboss phase.
			// Because multiples of 9 are also multiples of 3, phase 9 is refused if either flag is
			// off.
			if (((level.CurrentPhase % 9) == 0) && !enableInBossLevel) {
				return false;
			}

			if (((level.CurrentPhase % 3) == 0) && !enableInMinibossLevel) {
				return false;
			}

			// Shuffling randomises which preset wins when several centres are free; the first
			// unlocked, empty point found is taken.
			CustomMethods.ShuffleList<Settings>(preSettings);
			for (int i = 0; i < preSettings.Count; i++) {
				Settings preSetting = preSettings[i];
				IntVector2 coordinate;
				if (level.MyStageArea.GetCoordinatePointOfWorldPosition(preSetting.center.ToVector3() + level.transform.position, out coordinate)) {
					StageCoordinatePoint point = level.MyStageArea.GetCoordinatePoint(coordinate.x, coordinate.z);
					if (point != null) {
						if (point.isUnlocked && point.currentState == StageCoordinatePoint.State.empty) {
							center = point;
							currentSettingID = i;
							return true;
						}
					}
				}
			}

			return false;
		}
	}

	void Awake () {
		spawnedObjectsList = new List<GameObject>();
		frozenRigidbodyList = new List<Rigidbody>();
	}

	/// <summary>
	/// Orders units by ascending local height, so lower units spawn before those stacked above
	/// them.
	/// </summary>
	public void Sort () {
		list.Sort((Unit x, Unit y) => {
			return x.positionOffset.y.CompareTo(y.positionOffset.y);
		});
	}

	private int currentSettingID;
	public IEnumerator Spawn (StageArea stageArea) {
		if (center == null) {
			yield break;
		}

		if ((list.Count == 0) || (center == null) || stageArea == null) {
			yield break;
		}

		center.currentState = StageCoordinatePoint.State.occupied;
		this.transform.position = center.position;
		// Rotation is about the vertical axis only; for example, angle 90 turns every unit offset
		// a quarter turn around the centre.
		this.transform.rotation = Quaternion.Euler(preSettings[currentSettingID].angle * Vector3.up);

		for (int i = 0; i < list.Count; i++) {
			Unit pattern = list[i];
			if (pattern.prefab == null) {
				continue;
			}

			try {
				var spawnedObject = Instantiate(pattern.prefab, pattern.prefab.transform.position, pattern.prefab.transform.rotation);
				spawnedObject.transform.SetParent(this.transform);
				spawnedObject.transform.localPosition = pattern.positionOffset;
				spawnedObject.transform.localRotation = Quaternion.Euler(pattern.rotation);
				spawnedObjectsList.Add(spawnedObject);
				Rigidbody rb = spawnedObject.GetComponent<Rigidbody>();
				// Bodies that are already kinematic are left out, so the final loop does not make
				// them dynamic.
				if (rb != null && !rb.isKinematic) {
					rb.isKinematic = true;
					frozenRigidbodyList.Add(rb);
				}
				
				SurvivalModeSpawnableObject spawnableObject = spawnedObject.GetComponent<SurvivalModeSpawnableObject>();
				if (spawnableObject != null) {
					spawnableObject.LiftAndDrop();
				}
			}
			catch (System.Exception exception) {
				Debug.LogErrorFormat("Failed to find a coordinate point for spawning prop pattern. " + exception);
			}
			// A random delay between minSpawnPropInterval and maxSpawnPropInterval (0.02 to 0.2
			// seconds by default) staggers the drops.
			yield return new WaitForSeconds((Random.Range(minSpawnPropInterval, maxSpawnPropInterval)));
		}

		try {
			// Physics is restored only after every unit is in place; until then the kinematic
			// bodies ignore forces from later units.
			for (int i = 0; i < frozenRigidbodyList.Count; i++) {
				frozenRigidbodyList[i].isKinematic = false;
			}
		}
		catch (System.Exception exception) {
			Debug.LogErrorFormat("Failed to find a coordinate point for spawning prop pattern. " + exception);
		}
	}

	public void Clear () {
		if (center != null) {
			center.currentState = StageCoordinatePoint.State.empty;
		}

		for (int i = 0; i < spawnedObjectsList.Count; i++) {
			GameObject go = spawnedObjectsList[i];
			if (go != null && go.activeSelf) {
				SpawnItemLogic spawnItemLogic = go.GetComponent<SpawnItemLogic>();
				if (spawnItemLogic != null) {
					spawnItemLogic.enabled = false;
				}

				// Objects that handle IDeath go through their own death with arguments 0 and true;
				// all others are destroyed. Inactive or destroyed entries are skipped.
				if (ExecuteEvents.CanHandleEvent<IDeath>(go)) {
					ExecuteEvents.Execute<IDeath>(go, null, (x, y) => x.OnDeath(0, true));
				}
				else {
					Destroy(go);
				}
			}
		}
		spawnedObjectsList.Clear();
		frozenRigidbodyList.Clear();
	}
}
