using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Shared helpers: layer tests, horizontal (XZ plane) geometry, list shuffling and picking, AES for
/// values kept in memory, and the extension methods the scripts call on GameObjects and lists.
/// </summary>
public static class CustomMethods
{
    // ---- layers ----

    /// <summary>
    /// True when the layer mask holds the object's layer.
    /// </summary>
    public static bool HasLayer(this GameObject target, int layerMask)
    {
        return target != null && HasLayer(1 << target.layer, layerMask);
    }

    /// <summary>
    /// True when the two masks share a layer, e.g. (1 &lt;&lt; obj.layer, groundLayer).
    /// </summary>
    public static bool HasLayer(this int mask, int layerMask)
    {
        return (mask & layerMask) != 0;
    }

    // ---- components and events ----

    public static T GetOrAddComponent<T>(this Component target) where T : Component
    {
        T component = target.GetComponent<T>();
        return component != null ? component : target.gameObject.AddComponent<T>();
    }

    public static T GetOrAddComponent<T>(this GameObject target) where T : Component
    {
        T component = target.GetComponent<T>();
        return component != null ? component : target.AddComponent<T>();
    }

    /// <summary>
    /// Calls the action on every component of the object that is a T. True when one was.
    /// </summary>
    public static bool Execute<T>(this GameObject target, Action<T> action)
    {
        return ExecuteEvents.Execute<T>(target, null, (x, y) => action(x));
    }

    public static bool ExecuteEvent<T>(this GameObject target, ExecuteEvents.EventFunction<T> functor)
    {
        return ExecuteEvents.Execute<T>(target, null, functor);
    }

    public static Vector3 GetGameObjectPhysicTop(this GameObject target)
    {
        return ObjectPhysicScale.GetGameObjectPhysicTop(target);
    }

    // ---- geometry ----

    public static float GetHorizontalDistance(Vector3 a, Vector3 b)
    {
        return Mathf.Sqrt(GetSquaredHorizontalDistance(a, b));
    }

    public static float GetSquaredHorizontalDistance(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x;
        float dz = a.z - b.z;
        return dx * dx + dz * dz;
    }

    /// <summary>
    /// A random point on the XZ plane within radius of center, at the given height.
    /// </summary>
    public static Vector3 RandomHorizontalPointInsideUnit(this Vector3 center, float radius = 1f, float y = 0f)
    {
        Vector2 p = UnityEngine.Random.insideUnitCircle * radius;
        return new Vector3(center.x + p.x, y, center.z + p.y);
    }

    /// <summary>
    /// The horizontal normal of a direction (turned 90 degrees about Y), scaled to length.
    /// </summary>
    public static Vector3 HorizontalNormalVecotr(Vector3 direction, float length)
    {
        Vector3 normal = new Vector3(-direction.z, 0f, direction.x);
        return normal.normalized * length;
    }

    /// <summary>
    /// Launch speed for a projectile fired at angle (degrees) from height to land at distance away
    /// on the ground under gravity, scaled by mass over the time step as an impulse-per-step force.
    /// </summary>
    public static float CalculatgeProjectileForce(float deltaTime, float angle, float mass, float height, float distance)
    {
        float g = -Physics.gravity.y;
        float rad = angle * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float denominator = 2f * cos * cos * (distance * Mathf.Tan(rad) + height);
        if (denominator <= 0f)
        {
            return 0f;
        }
        float speed = Mathf.Sqrt(g * distance * distance / denominator);
        return speed * mass / deltaTime;
    }

    public static bool CompareFloat(float a, float b)
    {
        return Mathf.Abs(a - b) < 0.0001f;
    }

    public static bool IsEven(int value)
    {
        return value % 2 == 0;
    }

    public static int RandomSignValue()
    {
        return UnityEngine.Random.Range(0, 2) == 0 ? -1 : 1;
    }

    // ---- lists and arrays ----

    public static void ShuffleList<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            SwapListIndex(list, i, UnityEngine.Random.Range(0, i + 1));
        }
    }

    public static void ShuffleArray<T>(T[] array)
    {
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T tmp = array[i];
            array[i] = array[j];
            array[j] = tmp;
        }
    }

    /// <summary>
    /// Fills target with the items of source in random order; source is left as it is.
    /// </summary>
    public static void CopyAndShuffle<T>(List<T> target, List<T> source)
    {
        target.Clear();
        target.AddRange(source);
        ShuffleList(target);
    }

    public static void SwapListIndex<T>(List<T> list, int a, int b)
    {
        T tmp = list[a];
        list[a] = list[b];
        list[b] = tmp;
    }

    /// <summary>
    /// A random item, or the default value when the list is empty.
    /// </summary>
    public static T GetRandomItemFromList<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// A random item of those that match, or the default value when none does.
    /// </summary>
    public static T GetRandomItemFromList<T>(this List<T> list, Predicate<T> match)
    {
        return list == null ? default(T) : list.FindAll(match).GetRandomItemFromList();
    }

    public static T GetRandomItemFromArray<T>(this T[] array)
    {
        if (array == null || array.Length == 0)
        {
            return default(T);
        }
        return array[UnityEngine.Random.Range(0, array.Length)];
    }

    public static int FindIndexInArray<T>(T[] array, T value)
    {
        return Array.IndexOf(array, value);
    }

    public static int FindIndexInArray<T>(T[] array, Predicate<T> match)
    {
        return Array.FindIndex(array, match);
    }

    // ---- strings ----

    public static bool ContainsString(this string source, string value, StringComparison comparison)
    {
        return source != null && value != null && source.IndexOf(value, comparison) >= 0;
    }

    /// <summary>
    /// Keeps only the letters and lowers them: "Hot Sale!" gives "hotsale". Used to make text keys.
    /// </summary>
    public static string KeepAlphabeticalAndTransToLower(string text)
    {
        StringBuilder sb = new StringBuilder();
        foreach (char c in text)
        {
            if (char.IsLetter(c))
            {
                sb.Append(char.ToLowerInvariant(c));
            }
        }
        return sb.ToString();
    }

    // ---- game rules ----

    /// <summary>
    /// The survival score sent to the leaderboard: the rated battle score raised by the tier's
    /// reward multiplier, plus the tier's battle rating for each phase passed.
    /// </summary>
    public static int calculateSurvivalScore(float survivalScore, int tier, int phase)
    {
        float scaled = survivalScore * (1f + GlobalSettings.SurvivalModeRewardMultiplier(tier));
        return Mathf.RoundToInt(scaled) + Mathf.Max(0, phase) * GlobalSettings.SurvivalModeBattleRating(tier);
    }

    /// <summary>
    /// Counts the timer down by the frame time; true once it has run out. For WaitUntil.
    /// </summary>
    public static bool WaitForTimer(ref float timer)
    {
        timer -= Time.deltaTime;
        return timer <= 0f;
    }

    /// <summary>
    /// Cloud script parameters are sent as a JSON object.
    /// </summary>
    public static object DecorateRequestParameter(object parameter)
    {
        return PlayFab.Json.PlayFabSimpleJson.SerializeObject(parameter);
    }

    /// <summary>
    /// Writes the text to log.txt under persistentDataPath, appending or replacing, and optionally
    /// to the console.
    /// </summary>
    public static void WriteLog(string text, bool append, bool toConsole)
    {
        string path = Path.Combine(Application.persistentDataPath, "log.txt");
        if (append)
        {
            File.AppendAllText(path, text);
        }
        else
        {
            File.WriteAllText(path, text);
        }
        if (toConsole)
        {
            Debug.Log(text);
        }
    }

    // ---- AES ----

    public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] key, byte[] iv)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }
        }
    }

    /// <summary>
    /// Empty string for null or empty input (a value never written yet).
    /// </summary>
    public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
    {
        if (cipherText == null || cipherText.Length == 0)
        {
            return string.Empty;
        }
        using (Aes aes = Aes.Create())
        {
            aes.Key = key;
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherText, 0, cipherText.Length));
            }
        }
    }
}
