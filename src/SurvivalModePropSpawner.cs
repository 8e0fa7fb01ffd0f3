/*
 * Chooses and runs one obstacle pattern per call, taken from the normal patterns under this object
 * or the boss patterns under bossPropPatternsGroup. Spawn wraps the work in a cinematic and walks
 * the chosen array in round-robin order, starting from the index left by the previous call. It
 * runs the first pattern whose CanSpawn passes as a coroutine on that pattern and waits for it.
 * Clear undoes only the most recent pattern.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class SurvivalModePropSpawner : MonoBehaviour {
	public enum Mode {
		normal,
		boss
	}
	public SurvivalModeSpawnerAttribute attribute;
	public List<SurvivalModeSpawnableObject> spawnableObjects;
	private SurvivalModePropPattern[] bossPropPatternList;
	private SurvivalModePropPattern[] propPatternList;

	public GameObject bossPropPatternsGroup;

	private int pattern_id;
	private List<StageCoordinatePoint> validCoordinatePoints;
	private SurvivalModePropPattern lastPropPattern;
	public SurvivalModeStageController StageController {
		get {
			return (SurvivalModeStageController)SingleInstance<BattleController>.Instance.CurrentStage;
		}
	}

	void Start () {
		// Patterns are sorted once here so their units spawn bottom-up.
		propPatternList = GetComponentsInChildren<SurvivalModePropPattern>();
		if (bossPropPatternsGroup != null) {
			bossPropPatternList = bossPropPatternsGroup.GetComponentsInChildren<SurvivalModePropPattern>();
		}

		if (propPatternList == null)
			propPatternList = new SurvivalModePropPattern[1];
		if (bossPropPatternList == null)
			bossPropPatternList = new SurvivalModePropPattern[0];
		
		for (int i = 0; i < propPatternList.Length; i++) {
			SurvivalModePropPattern pattern = propPatternList[i];
			if (pattern != null) {
				pattern.Sort();
			}
		}

		for (int i = 0; i < bossPropPatternList.Length; i++) {
			SurvivalModePropPattern pattern = bossPropPatternList[i];
			if (pattern != null) {
				pattern.Sort();
			}
		}

		validCoordinatePoints = new List<StageCoordinatePoint>();
	}

	public IEnumerator Spawn (Mode mode = Mode.normal) {
		SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);

		// Survival-capable grid points are gathered on the first call only and kept for the
		// component's lifetime.
		if (validCoordinatePoints.Count == 0) {
			StageArea stageArea = SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea;
			for (int i = 0; i < stageArea.pointList.Count; i++) {
				StageCoordinatePoint point = stageArea.pointList[i];
				if ((point.supportedMode & StageCoordinatePoint.Mode.survival) > 0) {
					validCoordinatePoints.Add(point);
				}
			}
		}

		SurvivalModePropPattern[] patterns = null;
		if (mode == Mode.normal) {
			patterns = propPatternList;
		}
		else if (mode == Mode.boss) {
			patterns = bossPropPatternList;
		}
		
		if (patterns.Length > 0) {
			if (pattern_id >= patterns.Length) {
				pattern_id = 0;
			}
			int last_pattern_id = pattern_id;
			// Each call tests each pattern at most once. Example with 3 patterns and pattern_id 2:
			// index 2 is tried, then the index wraps to 0 and the array is reshuffled before
			// indices 0 and 1 are tried. When the index returns to 2 with no check passed, no
			// pattern is spawned.
			while (pattern_id < patterns.Length) {
				if (pattern_id == 0) {
					CustomMethods.ShuffleArray(patterns);
				}
				SurvivalModePropPattern pattern = patterns[pattern_id];
				pattern_id++;
				if (pattern_id >= patterns.Length) {
					pattern_id = 0;
				}
				if (pattern.CanSpawn) {
					lastPropPattern = pattern;
					break;
				}
				if (pattern_id == last_pattern_id) {
					lastPropPattern = null;
					break;
				}
			}
			if (lastPropPattern != null) {
				yield return lastPropPattern.StartCoroutine(lastPropPattern.Spawn(SingleInstance<BattleController>.Instance.CurrentStage.MyStageArea));
			}
		}
		
		GC.Collect();

		SingleInstance<BattleController>.Instance.ExitCinematic();
	}

	public void Clear () {
		if (lastPropPattern != null) {
			lastPropPattern.Clear();
			lastPropPattern = null;
		}
	}
}
