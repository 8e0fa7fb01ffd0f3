/*
 * Loads the nova particle prefab on the first cast and reuses it afterwards, then spawns one copy
 * 15 units toward -z from the current stage's position, using the prefab's own rotation.
 */
using UnityEngine;

public class UltimateSkill_Nova : UltimateSkill
{
    private GameObject particle_nova_prefab;

    private Vector3 novaCenter;

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);

        if (particle_nova_prefab == null)
        {
            particle_nova_prefab = Resources.Load("Prefabs/Particles/Particle_Nova") as GameObject;
        }

        novaCenter = SingleInstance<BattleController>.Instance.CurrentStage.transform.position - Vector3.forward * 15f;

        GameObject.Instantiate(particle_nova_prefab, novaCenter, particle_nova_prefab.transform.rotation);
    }
}
