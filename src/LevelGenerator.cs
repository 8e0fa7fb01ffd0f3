using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the stage scenes a level names, beside the battle scene, and adds their stages to the
/// scene group.
/// </summary>
public class LevelGenerator
{
    private ScenesGroup scenesGroup;

    public LevelGenerator(ScenesGroup scenesGroup)
    {
        this.scenesGroup = scenesGroup;
    }

    public IEnumerator GeneateLevels(DynamicLevelGenerationData data)
    {
        int count = Mathf.Min(data.fixedLevelAmount, data.SpecifiedLevels.Count);
        for (int i = 0; i < count; i++)
        {
            string sceneName = data.SpecifiedLevels[i].name;
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            for (int s = SceneManager.sceneCount - 1; s >= 0; s--)
            {
                Scene scene = SceneManager.GetSceneAt(s);
                if (scene.name == sceneName)
                {
                    scenesGroup.Add(scene);
                    break;
                }
            }
        }
    }
}
