/*
 * Gives a spawnable prop an adaptive selection weight and a simple drop-from-the-sky motion. The
 * weight starts at the attribute's initial value and moves by fixed steps whenever the prop is or
 * is not chosen, always clamped to the attribute's range. Spawning either clones the prop onto a
 * valid grid point, or reparents it to the current stage and occupies a given point. LiftAndDrop
 * raises it ten units and Update lets it fall back to height 0.
 */
using UnityEngine;
using System.Collections.Generic;

/**
This class holds the attributes of each object that can be spawned by StageController.
These attributes are used to calculate the probability for each object to be spawned.
*/
public class SurvivalModeSpawnableObject : MonoBehaviour {
	public GameObject fx_dropOnGround_prefab;
	public SurvivalModeSpawnerAttribute attribute;
	/**
	The speed of dropping from the sky to its designated position.
	 */
	private float speed;
	/**
	The weight of this object for when Spawn() gets
	called, which denotes the probability of chosing this object.
	*/
	protected float weight;
	/**
	The temporary weight of this object, which is changed
	by OnSelected and OnNotSelected to hold the probability for
	this object during the current roll.
	*/
	public float tempWeight {
		get {
			return weight;
		}
		set {
			weight = value;
			// Every write is clamped; for example, with range 1 to 5, a weight of 4.5 plus 2
			// becomes 5.
			weight = Mathf.Clamp(weight, attribute.minWeight, attribute.maxWeight);
		}
	}

	protected SurvivalModeStageController StageController {
		get {
			return (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
		}
	}

	private StageCoordinateOccupier coordinateOccupier;
	public StageCoordinateOccupier Occupier {
		get {
			if (coordinateOccupier == null) {
				coordinateOccupier = GetComponent<StageCoordinateOccupier>();
			}
			return coordinateOccupier;
		}
	}

	void Awake () {
		coordinateOccupier = GetComponent<StageCoordinateOccupier>();
		tempWeight = attribute.initWeght;
	}
	
	bool isOnGround = true;
	void Update () {
		if (!isOnGround) {
			Vector3 pos = transform.position;
			if (pos.y > 0) {
				// Speed gains twice gravity times the frame time and is applied as a velocity scaled
				// by the frame time. With gravity -9.81 and 0.02 s frames, the object moves about 0.008
				// units in the first frame and 0.016 in the second.
				speed += Physics.gravity.y * 2f * Time.deltaTime;
				transform.Translate(Vector3.up * speed * Time.deltaTime);
			}
			else if (transform.position.y <= 0) {
				// Any overshoot below ground is snapped to y 0 before the landing effect plays.
				transform.position = new Vector3(pos.x, 0, pos.z);
				OnGround();
			}
		}
	}

	/**
	Record on the object being selected for spawning.
	If that object is a positive/negitive prop, this will contribute to its
	weight increment/decrement.
	 */
	public void OnSelected () {
		tempWeight += attribute.weightChangeOnSuccess;
	}

	/**
	Record on the object being selected for spawning.
	If that object is a positive/negitive prop, this will contribute to its
	weight decrement/increment.
	 */
	public void OnNotSelected () {
		tempWeight += attribute.weightChangeOnFailure;
	}

	/**
	Actually spawns the object.
	This will take effect only when the object has valid coordinates among the given points.
	*/
	public void OnSpawn (List<StageCoordinatePoint> validPoints) {
		// Nothing spawns unless this template's occupier accepts one of validPoints. The clone is
		// placed at that occupier's coordinatePoint and occupies it through its own Occupier.
		if (coordinateOccupier.HasValidCoordinates(validPoints)) {
			SurvivalModeSpawnableObject spawnableObject = Instantiate(
				this,
				coordinateOccupier.coordinatePoint.position,
				transform.rotation
			);
			spawnableObject.gameObject.SetActive(true);
			spawnableObject.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
			spawnableObject.Occupier.Occupy();
		}
	}

	public void OnSpawn (StageCoordinatePoint point) {
		transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
		Occupier.Occupy(point);
	}

	public void LiftAndDrop () {
		// Objects with CollectiveItem stay where they are; anything else is raised ten units so
		// Update drops it back.
		if (GetComponent<CollectiveItem>() != null) {
			isOnGround = true;
		}
		else {
			isOnGround = false;
			transform.Translate(Vector3.up * 10.0f);
		}
	}

	void OnGround () {
		isOnGround = true;
		if (fx_dropOnGround_prefab != null) {
			SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_dropOnGround_prefab, transform.position);
		}
	}
}
