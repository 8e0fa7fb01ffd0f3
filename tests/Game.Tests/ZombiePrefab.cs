using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A zombie as the pool spawns it: the prefab's components woken together with their inspector
/// values, then its data handed over through IAttributeContainerReference (as ZombiePool.Spawn does).
/// </summary>
static class ZombiePrefab
{
    public static GameObject Spawn(ZombieData data, out Zombie zombie)
    {
        GameObject go = new GameObject(data.name);
        // Built inactive, so the inspector values are in place when it wakes.
        go.SetActive(false);
        go.layer = LayerMask.NameToLayer("Enemy");
        go.AddComponent<Rigidbody>();
        go.AddComponent<CapsuleCollider>();
        go.AddComponent<EffectableObject>().immunedElementType = new List<ElementType>();
        go.AddComponent<ElementOwner>();
        go.AddComponent<BasicCharacterMove>();
        go.AddComponent<NormalBounceLogic>();
        ZombieLogic logic = go.AddComponent<ZombieLogic>();
        logic.fx_elite_eyes = new GameObject[0];
        logic.tier_2_objects = new GameObject[0];
        logic.tier_3_objects = new GameObject[0];
        DamagableZombieLogic damagable = go.AddComponent<DamagableZombieLogic>();
        damagable.canBeDamagedByBall = true;
        damagable.enrageThreshold = new float[0];
        // No floating damage text: the battle UI is not part of these tests.
        damagable.doShowDamage = false;
        go.SetActive(true);

        Zombie loaded = zombie = new Zombie(data.name);
        zombie.LoadData(data);
        ExecuteEvents.Execute<IAttributeContainerReference<Character>>(go, null, (x, y) => x.SetClassInstance(loaded));
        return go;
    }
}
