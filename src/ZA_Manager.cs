/*
 * Decorates a zombie with pooled attachment prefabs. Awake caches its attachment points, OnEnable
 * rolls for attachments unless the scene is MapCore, and OnDisable returns every spawned one to
 * the battle pool. Each spawn is parented to a random point, given a random tilt and shows one
 * random attachment.
 */
using UnityEngine;
using System.Collections.Generic;

public class ZA_Manager : MonoBehaviour{
	
	private static float attachmentAppearanceChance = 0.1f;
	private static float angleVariance = 20f;
	private static float rotationVariance = 45f;

	public GameObject attachmentPrefab;

	// Get this at Awake
	private ZA_AttachmentPoint[] points;
	public int maxAttachmentsOnAZombie = 1;
	private List<GameObject> currentAttachments = new List<GameObject> ();

	void OnEnable(){
		// Setting enabled to false also triggers OnDisable, which clears an empty list.
		if (GlobalGameController.currentScene.Equals ("MapCore")) {
			this.enabled = false;
			return;
		}
		this.generateAttachments ();
	}

	void OnDisable(){
		this.clearAttachments ();
	}

	public void clearAttachments() {
		foreach (var item in currentAttachments) {
			SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool (item);
		}
		currentAttachments.Clear ();
	}

	// Run only once
	void Awake(){
		// Includes inactive points. Awake runs before the first OnEnable, so points is ready for
		// it.
		points = this.GetComponentsInChildren<ZA_AttachmentPoint> (true);
	}

	// Use this for generating from a SaveController Object
	public void generateAttachments(int amount){
		// A single roll, true about 10% of the time, gates the whole batch. The check compares
		// existing attachments with amount, but a full amount more is then spawned.
		if (Random.Range (0f, 1f) <= attachmentAppearanceChance && currentAttachments.Count < amount) {
			int times = amount;
			for (int i = 0; i < times; i++) {
				// Points are drawn with replacement, so two attachments can share one point.
				var point = points [Random.Range (0, points.Length)];
				GameObject newAtt = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (attachmentPrefab, point.transform.position);
				newAtt.transform.SetParent (point.transform, true);
				newAtt.transform.localScale = Vector3.one;
				newAtt.transform.localPosition = Vector3.zero;
				// Adds a random tilt of up to 20 degrees on x and z and up to 45 degrees around y.
				newAtt.transform.localRotation = Quaternion.Euler (new Vector3 (Random.Range (-angleVariance, angleVariance), Random.Range (-rotationVariance, rotationVariance), Random.Range (-angleVariance, angleVariance)));
				newAtt.GetComponent<ZA_Attachment> ().enableAttachment ();
				currentAttachments.Add (newAtt);
			}
		}
	}

	// Use this at start of the game
	public void generateAttachments(){
		if (Random.Range (0f, 1f) <= attachmentAppearanceChance && currentAttachments.Count < maxAttachmentsOnAZombie) {
			// The int Range excludes its max, so a max of 3 gives 1 or 2, and a max of 1 gives 1.
			int times = Random.Range (1, maxAttachmentsOnAZombie);
			for (int i = 0; i < times; i++) {
				var point = points [Random.Range(0, points.Length)];
				GameObject newAtt = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn (attachmentPrefab, point.transform.position);
				newAtt.transform.SetParent (point.transform, true);
				newAtt.transform.localScale = Vector3.one;
				newAtt.transform.localPosition = Vector3.zero;
				newAtt.transform.localRotation = Quaternion.Euler (new Vector3 (Random.Range (-angleVariance, angleVariance), Random.Range (-rotationVariance, rotationVariance), Random.Range (-angleVariance, angleVariance)));
				newAtt.GetComponent<ZA_Attachment> ().enableAttachment ();
				currentAttachments.Add (newAtt);
			}
		}
	}

}
