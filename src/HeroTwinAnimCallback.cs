/*
 * Animation event that makes the twin caster spawn its lightning projectiles.
 */
using UnityEngine;

public class HeroTwinAnimCallback : HeroAnimCallback
{
    public void Hero_Twin_ExecuteSkill()
    {
        ((HeroTwinSpellCaster)spellCaster).SpawnLightningProjectile();
    }
}
