using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Only settings and private state live here; Unity fills the public arrays and prefabs from the
/// inspector.
/// </summary>
public class PowerupThorn : PowerUp
{
    public AttributeModifierAlgorithmType attackModAlgorithm = AttributeModifierAlgorithmType.Addition;
    public float[] damageValues;
    public float feverModeDuration = 8.0f;
    public GameObject controllerPrefab;
    public GameObject dronePrefab;

    private DroneThornController droneControllerInstance = null;
    private System.Collections.Generic.List<GameObject> powerUpFxInstanceList = null;
    private AttributeModifier damageMod;
    private const float defaultDamageValue = 1f;
}
