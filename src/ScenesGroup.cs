using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The stages of the battle: the LevelLogic of each stage scene loaded beside the battle scene, in
/// load order.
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
                    stages.Add(stage);
                }
            }
        }
    }
}
