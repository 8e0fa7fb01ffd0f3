/*
 * Holds inspector settings for a mana drain power-up: energy, cooldown and threshold arrays, a
 * fever duration, a controller prefab, and private controller and damage modifier slots.
 */
using UnityEngine;

public class PowerUpManadrain : PowerUp
{
    public AttributeModifierAlgorithmType attackModAlgorithm = AttributeModifierAlgorithmType.Addition;
    public int[] energyValues;
    public float[] cooldownValues;
    public float[] energyThresholds;
    public float feverModeDuration = 8.0f;
    public GameObject controllerPrefab;

    private DroneManaDrainController droneControllerInstance = null;
    private AttributeModifier damageMod;
    private const float defaultDamageValue = 1f;
}
