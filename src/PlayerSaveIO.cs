/*
 * Persists two JSON files in the app's persistent data folder: one holds the player save and one
 * holds meta settings, and each file name ends with the current platform. Each loader writes a
 * default file first when none exists, then reads the file back from disk. If the text is empty or
 * parses to null, the loader falls back to a fresh object. LoadMeta also picks a language from the
 * system language on first use and maps legacy boolean flags onto loginMethod.
 */
using UnityEngine;
using System.IO;


public static class PlayerSaveIO {

    /// <summary>
    /// Both paths are built once, when the class is first used, from the enum name of
    /// Application.platform, so each platform writes to its own pair of files.
    /// </summary>
    private static string path_meta = string.Format("{0}/player_meta_{1}.json", Application.persistentDataPath, Application.platform);
    private static string path = string.Format("{0}/playersave_{1}.json", Application.persistentDataPath, Application.platform);

    /// <summary>
    /// Writes the default save to disk before returning it, so a later Load finds the file.
    /// </summary>
    public static PlayerSave CreateNewSave()
    {
        Debug.Log("Create a new player save");
        PlayerSave newPlayerSave = new PlayerSave();
        Save(newPlayerSave);
        return newPlayerSave;
    }

    public static void DeleteMetaInfo()
    {
        // File.Delete does not treat a missing file as an error; other IO failures are only
        // logged, so callers get no signal.
        try
        {
            File.Delete(path_meta);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Failed to delete player meta save. Error: " + e);
        }
    }
    public static void DeleteSave()
    {
        try
        {
            File.Delete(path);
        }
        catch(System.Exception e)
        {
            Debug.LogError("Failed to delete player save. Error: " + e);
        }
    }
    public static void Save(PlayerSave playerSave)
    {
        JsonIO.ExportObjectToJsonFile(playerSave, path, true);
    }
    public static void Save(PlayerMetaInfo metaInfo)
    {
        JsonIO.ExportObjectToJsonFile(metaInfo, path_meta, true);
    }
    public static PlayerMetaInfo LoadMeta()
    {
        PlayerMetaInfo metaInfo = null;
        var fileInfo = new FileInfo(path_meta);
        // When no meta file exists, a default one is written first so the read below has a file to
        // open.
        if (!fileInfo.Exists)
        {
            Debug.Log("Create a new player meta info file");
            metaInfo = new PlayerMetaInfo();
            Save(metaInfo);
        }

        string json = JsonIO.ImportJsonFromFile(path_meta);
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                // If parsing throws ArgumentException, metaInfo keeps its earlier value: the fresh
                // default when the file was just written, otherwise null, which the check below
                // replaces.
                metaInfo = JsonUtility.FromJson<PlayerMetaInfo>(json);
            }
            catch (System.ArgumentException)
            {
                //Do nothing
            }
        }
        if (metaInfo == null)
        {
            metaInfo = new PlayerMetaInfo();
        }

        // Auto assign language for the first time
        if (!metaInfo.autoAssignedLanguage)
        {
            // LoadMeta never saves, so this flag and the chosen language persist only if the
            // caller passes the result to Save(PlayerMetaInfo).
            metaInfo.autoAssignedLanguage = true;

            SystemLanguage systemLanguage = Application.systemLanguage;
            // Chinese and ChineseSimplified both map to zhCN; any language without its own case,
            // such as Korean, falls to enUS.
            switch (systemLanguage)
            {
                case SystemLanguage.Chinese:
                case SystemLanguage.ChineseSimplified:
                    metaInfo.language = Language.zhCN;
                    break;
                case SystemLanguage.ChineseTraditional:
                    metaInfo.language = Language.zhTW;
                    break;
                case SystemLanguage.English:
                    metaInfo.language = Language.enUS;
                    break;
                case SystemLanguage.French:
                    metaInfo.language = Language.fr;
                    break;
                case SystemLanguage.German:
                    metaInfo.language = Language.de;
                    break;
                case SystemLanguage.Portuguese:
                    metaInfo.language = Language.ptPT;
                    break;
                case SystemLanguage.Russian:
                    metaInfo.language = Language.ru;
                    break;
                case SystemLanguage.Spanish:
                    metaInfo.language = Language.es;
                    break;
                case SystemLanguage.Thai:
                    metaInfo.language = Language.th;
                    break;
                case SystemLanguage.Japanese:
                    metaInfo.language = Language.ja;
                    break;
                default:
                    metaInfo.language = Language.enUS;
                    break;
            }
        }

        // for backwards compatibility
        if (metaInfo.useSocialAccount)
        {
            // useSocialAccount wins when both legacy flags are set; with neither set, the stored
            // loginMethod is kept as read.
            metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.nativeSocial;
        }
        else if (metaInfo.useDeviceId)
        {
            metaInfo.loginMethod = PlayerMetaInfo.LoginMethod.deviceId;
        }

        return metaInfo;
    }

    public static PlayerSave Load()
    {
        PlayerSave playerSave = null;
        var fileInfo = new FileInfo(path);
        if (!fileInfo.Exists)
        {
            CreateNewSave();
        }
        string json = JsonIO.ImportJsonFromFile(path);
        if (!string.IsNullOrEmpty(json))
        {
            // No exception from FromJson is caught here, so malformed save text reaches the
            // caller.
            playerSave = JsonUtility.FromJson<PlayerSave>(json);
        }
        if (playerSave == null)
        {
            playerSave = new PlayerSave();
        }
        
        string t = System.IO.File.ReadAllText(path);
        return playerSave;
    }
}
