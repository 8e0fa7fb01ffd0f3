using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The stages of the battle: the LevelLogic of each stage scene loaded beside the battle scene, in
/// load order, each given its place in that order as its LevelID.
/// </summary>
public class ScenesGroup : MonoBehaviour
{
    public List<LevelLogic> stages = new List<LevelLogic>();

    public void Add(Scene scene)
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            foreach (LevelLogic stage in root.GetComponentsInChildren<LevelLogic>(true))
            {
                if (!stages.Contains(stage))
                {
                    stage.LevelID = stages.Count;
                    stages.Add(stage);
                }
            }
        }
    }
}
