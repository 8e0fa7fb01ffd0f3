using UnityEngine;

/// <summary>
/// Where prefabs sit under Resources, by genre ("Prefabs/Particles/...", "Prefabs/Items/...",
/// "Prefabs/UI/...", "Prefabs/Props/..."), and loading them into the scene.
/// </summary>
public static class GlobalGameAssetManager
{
    public static string GetResourcePath(string prefabName, PrefabsGenre genre)
    {
        string folder;
        switch (genre)
        {
            case PrefabsGenre.Particles: folder = "Particles"; break;
            case PrefabsGenre.Items: folder = "Items"; break;
            case PrefabsGenre.UI: folder = "UI"; break;
            default: folder = "Props"; break;
        }
        return "Prefabs/" + folder + "/" + prefabName;
    }

    public static GameObject LoadAndInstantiate(string path)
    {
        return LoadAndInstantiate(path, Vector3.zero, null);
    }

    public static GameObject LoadAndInstantiate(string path, Vector3 position)
    {
        return LoadAndInstantiate(path, position, null);
    }

    /// <summary>
    /// Null (logged) when there is no prefab at the path.
    /// </summary>
    public static GameObject LoadAndInstantiate(string path, Vector3 position, Transform parent)
    {
        GameObject prefab = Resources.Load<GameObject>(path);
        if (prefab == null)
        {
            Debug.LogError("No prefab at path: " + path);
            return null;
        }
        GameObject instance = Object.Instantiate(prefab, position, Quaternion.identity);
        if (parent != null)
        {
            instance.transform.SetParent(parent, true);
        }
        return instance;
    }
}
