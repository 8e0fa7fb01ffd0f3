using System.IO;
using UnityEngine;

/// <summary>
/// JSON to and from files and strings, with the engine's serializer rules (public and
/// [SerializeField] fields).
/// </summary>
public static class JsonIO
{
    /// <summary>
    /// Null for null or empty text.
    /// </summary>
    public static T Deserialization<T>(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return default(T);
        }
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// Writes the fields the text holds over the object; fields it lacks keep their values.
    /// </summary>
    public static void DeserializationAndOverride(object target, string json)
    {
        JsonUtility.FromJsonOverwrite(json, target);
    }

    /// <summary>
    /// The file's text, or null when there is no such file.
    /// </summary>
    public static string ImportJsonFromFile(string path)
    {
        if (!File.Exists(path))
        {
            Debug.LogError("No json file at path: " + path);
            return null;
        }
        return File.ReadAllText(path);
    }

    /// <summary>
    /// Writes the object as JSON, making the folder when needed and replacing any old file.
    /// </summary>
    public static void ExportObjectToJsonFile(object obj, string path, bool prettyPrint)
    {
        string folder = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
        File.WriteAllText(path, JsonUtility.ToJson(obj, prettyPrint));
    }
}
