/*
 * Drops a rain of swords on enemies carrying the exorcised effect. CastSkillBegan pre-fills the
 * pool with as many swords as the current level uses. SkillCoroutine ends the cast after one
 * frame, and the overridden CastSkillOver then starts spawnSwords. spawnSwords picks a random live
 * exorcised target for each sword and fires a pooled sword down onto it. Nothing spawns when no
 * active zombie is exorcised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UltimateSkill_MillionSword : UltimateSkill
{
    [Header("Level 1-5")]
    public GameObject swordPrefab;
    public float baseDamageScaling;
    public float damageScalingPerLevel;

    [Header("Million Sword")]
    public int swordHeight = 30;
    public int swordSpeed = 20;
    public float swordPositionOffset = 1;
    public int baseSwordAmount = 30;

    [Header("Level 3-5")]
    public int baseBonusSwordAmount = 10;
    public int bonusSwordAmount = 10;

    [Header("Level 5")]
    public float bonusPercentagePerSword = 0.01f;

    bool hasValidPosition = false;

    /// <summary>
    /// The inspector values are percentages; a base of 100 and 20 per level give (100 + 20 × 3) /
    /// 100 = 1.6 at level 4.
    /// </summary>
    protected float CalculatedDamageMultiplier {
        get {
            return (baseDamageScaling + damageScalingPerLevel * (Level - 1)) / 100f;
        }
    }

    /// <summary>
    /// From level 3 the base count gets a bonus that grows per level; with the defaults, level 3
    /// gives 40 swords and level 5 gives 60.
    /// </summary>
    protected int CalculatedSwordAmount {
        get {
            if (Level >= 3) {
                return baseSwordAmount + baseBonusSwordAmount + (Level - 3) * bonusSwordAmount;
            } else {
                return baseSwordAmount;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        base.CastSkillBegan(target, position);

        //Create pool
        SingleInstance<BattleController>.Instance.gameObjectPool.PushToPoolDictionary(new PooledObject(swordPrefab, CalculatedSwordAmount));
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return null;
        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();
        StartCoroutine(spawnSwords());
    }

    public IEnumerator spawnSwords()
    {
        // Swords start spawning only once time scale is back at 1 or above.
        while (Time.timeScale < 1f) {
            yield return null;
        }
        List<GameObject> alivedZombies = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies;
        List<GameObject> exorcisedZombies = new List<GameObject>();
        // Collects each active zombie with an exorcised effect once, even if it carries several
        // such effects.
        for (int x = 0; x < alivedZombies.Count; x++) {
            if (alivedZombies[x].GetComponent<EffectableObject>() != null) {
                List<BattleEffect> battleEffectList = alivedZombies[x].GetComponent<IEffectable>().List;
                for (int y = 0; y < battleEffectList.Count; y++) {
                    if (battleEffectList[y].EffectName == BattleEffectName.exorcised && alivedZombies[x].activeSelf) {
                        if (!exorcisedZombies.Contains(alivedZombies[x])) {
                            exorcisedZombies.Add(alivedZombies[x]);
                        }
                    }
                }
            }
        }

        float bonusPercentage = 1f;
        for (int i = 0; i < CalculatedSwordAmount && exorcisedZombies.Count > 0; i++) {
            GameObject target;

            // Keeps picking random targets and drops dead ones until a live one is found or none
            // remain. When none remain, the spawn is skipped and the loop ends.
            do {
                target = exorcisedZombies[Random.Range(0, exorcisedZombies.Count)];

                IHealth targetHealth = target.GetComponent<IHealth>();
                if (targetHealth.IsDead) {
                    exorcisedZombies.Remove(target);
                }
            } while (target.GetComponent<IHealth>().IsDead && exorcisedZombies.Count > 0);

            if (exorcisedZombies.Count > 0) {
                Vector3 spawnPos = target.transform.position;
                spawnPos.y += swordHeight;
                // The sword starts swordHeight above the target, jittered inside a sphere of
                // radius swordPositionOffset, and flies straight down to y = -5.
                spawnPos = spawnPos + Random.insideUnitSphere * swordPositionOffset;
                Vector3 swordTargetPos = spawnPos;
                swordTargetPos.y = -5;
                var swordTemp = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(swordPrefab, spawnPos, swordPrefab.transform.rotation);
                GenericAmmo swordAmmo = swordTemp.GetComponent<GenericAmmo>();
                swordAmmo.damageParam.attackMultiplier = CalculatedDamageMultiplier * bonusPercentage;
                swordAmmo.SetOwner(owner);
                swordAmmo.MoveTo(swordTargetPos, swordSpeed, 30);
            }

            // At level 5, each sword's multiplier is 1% higher than the last with the default, so
            // the 11th sword uses 1.10 times the base multiplier.
            if (Level >= 5) {
                bonusPercentage += bonusPercentagePerSword;
            }

            // The gap is based on baseSwordAmount, not the level's count; with duration 3 each gap
            // is 0.1 s, so 50 swords take about 5 s.
            yield return new WaitForSeconds((float)duration / baseSwordAmount);
        }
    }
}
