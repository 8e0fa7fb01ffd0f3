using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A survival stage as its scene holds it: the controller on the stage's object with its area,
/// zombie spawners and prop spawner beneath, no special modes and no rain.
/// </summary>
static class SurvivalStage
{
    public static SurvivalModeStageController Add(GameObject go)
    {
        // The area wakes with the stage, with the points beneath it then.
        GameObject area = new GameObject("area");
        area.transform.SetParent(go.transform);
        area.AddComponent<StageArea>();
        new GameObject("zombie spawners").AddComponent<SurvivalModeZombieSpawnerManager>().transform.SetParent(go.transform);
        new GameObject("prop spawner").AddComponent<SurvivalModePropSpawner>().transform.SetParent(go.transform);
        SurvivalModeStageController survival = go.AddComponent<SurvivalModeStageController>();
        survival.specialModeList = new List<SurvivalModeSpecialModeController>();
        survival.spawnSpecialModeAttribute = new SurvivalModeSpawnerAttribute();
        survival.spawnChestAttribute = new SurvivalModeSpawnerAttribute();
        survival.rainyAttribute = new SurvivalModeSpawnerAttribute { minPhase = 99 };
        survival.specifiedRewardAtPhaseList = new List<SpecifiedRewardAtPhase>();
        survival.specifiedDaymomentAtPhaseList = new List<SpecifiedDaymomentAtPhase>();
        // Relative difficulty rising straight from 1 at the start of a period to 3 at its end.
        survival.difficultyCurve = new AnimationCurve(new Keyframe(1f, 1f) { inTangent = 0.25f, outTangent = 0.25f }, new Keyframe(9f, 3f) { inTangent = 0.25f, outTangent = 0.25f });
        return survival;
    }
}
