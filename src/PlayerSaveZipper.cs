using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

/// <summary>
/// The large sections of the save (zombie cards, quest data) go up as GZip-compressed JSON in
/// Base64 text, to stay within the size of one user data value.
/// </summary>
public class PlayerSaveZipper
{
    public string ZipQuestBasicData()
    {
        return Zip(JsonUtility.ToJson(CurrentSave.questBasic));
    }

    public string ZipQuestProgressData()
    {
        return Zip(JsonUtility.ToJson(CurrentSave.questProgress));
    }

    public string ZipZombieData()
    {
        return Zip(JsonUtility.ToJson(CurrentSave.zombieData));
    }

    private static PlayerSave CurrentSave
    {
        get { return Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave; }
    }

    public static string Zip(string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        using (MemoryStream output = new MemoryStream())
        {
            using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress, true))
            {
                gzip.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string Unzip(string zipped)
    {
        using (MemoryStream input = new MemoryStream(Convert.FromBase64String(zipped)))
        using (GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
        using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
        {
            return reader.ReadToEnd();
        }
    }
}
