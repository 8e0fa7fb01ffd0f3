// Stand-in for the Android expansion-file (OBB) downloader plugin: the game runs on no Android device here, and the expansion folder is a folder of the run.
using System.IO;

public static class GooglePlayDownloader
{
    public static bool RunningOnAndroid()
    {
        return UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android;
    }

    public static string GetExpansionFilePath()
    {
        return Path.Combine(UnityEngine.Application.persistentDataPath, "obb");
    }

    /// <summary>The main expansion file in the folder, or null when there is none.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (!Directory.Exists(expansionFilePath))
        {
            return null;
        }
        string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
        return files.Length > 0 ? files[0] : null;
    }

    /// <summary>The download lands the main expansion file in the expansion folder (no network here: it is written empty).</summary>
    public static void FetchOBB()
    {
        string folder = GetExpansionFilePath();
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "main.1.obb"), new byte[0]);
    }
}
