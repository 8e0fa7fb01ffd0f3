/*
 * Holds inspector settings for an antigrav power-up: per-entry arrays of lift counts, lift
 * durations and thresholds, a fever duration, a controller prefab, and private controller and
 * damage modifier slots.
 */
using UnityEngine;

public class PowerUpAntigrav : PowerUp
{
    public AttributeModifierAlgorithmType attackModAlgorithm = AttributeModifierAlgorithmType.Addition;
    public int[] numberLifted;
    public float[] liftDuration;
    public float[] antigravThresholds;
    public float feverModeDuration = 8.0f;
    public GameObject controllerPrefab;

    private DroneAntigravController droneControllerInstance = null;
    private AttributeModifier damageMod;
    private const float defaultDamageValue = 1f;
}
