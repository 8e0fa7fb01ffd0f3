/*
 * Holds inspector settings for a lightning power-up: damage values, a fever duration, controller
 * and drone prefabs, and private slots for its controller, effect list and damage modifier.
 */
using System.Collections.Generic;
using UnityEngine;

public class PowerUpLightning : PowerUp
{
    public AttributeModifierAlgorithmType attackModAlgorithm = AttributeModifierAlgorithmType.Addition;
    public float[] damageValues;
    public float feverModeDuration = 8.0f;
    public GameObject ControllerPrefab;
    public GameObject dronePrefab;

    private DroneLightningController droneControllerInstance = null;
    private List<GameObject> powerUpFxInstanceList = null;
    private AttributeModifier damageMod;
    private const float defaultDamageValue = 1f;
}
