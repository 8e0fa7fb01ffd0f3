using UnityEngine;
using System.Xml.Serialization;


/// <summary>
/// Data describing a group of zombies.
/// </summary>
public class ZombieGroupData : ScriptableObject {

    public string groupName = string.Empty;

    public bool doFaceRandomDirection = true;

    public float moveSpeedMultiplier = 1f;
    public float idleTimeMultiplier = 1f;
    public float wanderTimeMultiplier = 1f;
    public float stimReactTimeMultiplier = 1f;
    public float stimInterestTimeMultiplier = 1f;
    public float collisionTurningSpeedMultiplier = 1f;

    public float followShipStartTurnTime = 0;

    public float groupHitpoint = 100f;
    public Material groupMaterial;

    public Color groupColor = Color.white;

    public int animBehaviorNum = 0;

    public int groupNumber = 0;

    public bool behindGate;
}
#if UNITY_EDITOR
public class ZombieGroupDatabase : ScriptableObject
{
    [UnityEditor.MenuItem("Window/Zombie/ZombieGroupData")]
    public static void CreateZombieGroupData()
    {
        ZombieGroupData asset = ScriptableObject.CreateInstance<ZombieGroupData>();
        
        UnityEditor.AssetDatabase.CreateAsset(asset, UnityEditor.AssetDatabase.GenerateUniqueAssetPath("Assets/Resources/ZombieGroupData.asset"));
        UnityEditor.AssetDatabase.SaveAssets();
    }
}
#endif
