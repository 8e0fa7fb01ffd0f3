using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A fire totem holding totemCount charges stacked on it. Whenever something on
/// triggerExplodeLayer touches it, at most once per minTriggerInterval seconds, one charge goes off
/// as the explosion of a bomb, without the totem going away; the last chargeIndexWithMoreDamage
/// charges can deal bonus damage. The totem is gone with its last charge.
/// </summary>
public class TotemLogic : GenericBomb
{
    public Transform collisionRingVFX;
    public GameObject chargePrefab;
    public float chargeHeight = 0.5f;
    public float minTriggerInterval = 1f;
    public int totemCount;
    public bool dealBonusDamage;
    public float bonusDamageMultiplier = 1f;
    public int chargeIndexWithMoreDamage;
    public LayerMask triggerExplodeLayer;

    readonly List<GameObject> chargeList = new List<GameObject>();
    float lastTriggerTime = -99f;

    public new Character owner
    {
        get { return base.owner; }
        set { base.owner = value; }
    }

    /// <summary>
    /// Stacks count charges on the totem.
    /// </summary>
    public void createTotems(int count)
    {
        foreach (GameObject charge in chargeList)
            Destroy(charge);
        chargeList.Clear();
        totemCount = count;
        if (chargePrefab == null)
            return;
        for (int i = 0; i < count; i++)
        {
            GameObject charge = Instantiate(chargePrefab, transform);
            charge.transform.localPosition = Vector3.up * chargeHeight * i;
            chargeList.Add(charge);
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (totemCount <= 0 || Time.time - lastTriggerTime < minTriggerInterval || !CustomMethods.HasLayer(other.gameObject, triggerExplodeLayer.value))
            return;
        lastTriggerTime = Time.time;
        TriggerCharge();
    }

    void TriggerCharge()
    {
        float baseDamage = damageParam.baseDamage;
        if (dealBonusDamage && totemCount <= chargeIndexWithMoreDamage)
            damageParam.baseDamage *= bonusDamageMultiplier;
        if (explosionFxPrefab != null)
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionFxPrefab, transform.position + explosionPositionOffset, explosionFxPrefab.transform.rotation);
        validExplodedTargetNum = CheckAviableTargetsInArea();
        ExecuteExplosionToAllTargets();
        damageParam.baseDamage = baseDamage;

        totemCount--;
        if (chargeList.Count > 0)
        {
            Destroy(chargeList[chargeList.Count - 1]);
            chargeList.RemoveAt(chargeList.Count - 1);
        }
        if (totemCount <= 0)
            Destroy(gameObject);
    }
}
