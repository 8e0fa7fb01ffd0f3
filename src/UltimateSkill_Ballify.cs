/*
 * Implements the ballify ultimate. Casting starts a QTE in which SkillCoroutine instantiates the
 * ballify prefab, hands its BallifyLogic this skill and the level-5 flag, and waits until the QTE
 * closes. The QTE closes when BallifyLogic raises onAllZombiesChanged, which calls FinishQTE; that
 * unsubscribes, fires the QTE delegate and ends the skill. The Calculated properties turn the
 * level into per-stack durations and damage, and scale the damage values by the current hero's
 * element damage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_Ballify : UltimateSkill {

    private string ballify_prefab_path = GlobalGameAssetManager.GetResourcePath("item_ballify",PrefabsGenre.Items);

    [Header("Ballify")]
    float startSkillTime;
    GameObject ballifyInstance;

    [Header("Level 1-5")]
    public float baseDurationPerStack = 7.5f;
    public float durationPerStackPerLevel = 1f;
    public float baseAdditionalDurationPerStack = 2.5f;
    public float additionalDurationPerStackPerLevel = 0.5f;
    public float baseDamageOnHit = 0.1f;
    public float damageOnHitPerLevel = 0.025f;

    [Header("Level 3-5")]
    public bool ballsExplodeOnDeath = true;
    public float baseExplosionDamageScaling = 0.5f;
    public float explosionDamageScalingPerLevel = 0.25f;

    [Header("Level 5")]
    public bool ballsReceiveDamageFromEverything = true;

    public float CalculatedBaseDurationPerStack {
        get {
            // For example, at level 3: 7.5 + 2*1 = 9.5 seconds per stack.
            return baseDurationPerStack + durationPerStackPerLevel * (Level - 1);
        }
    }

    public float CalculatedAdditionalDurationPerStack {
        get {
            return baseAdditionalDurationPerStack + additionalDurationPerStackPerLevel * (Level - 1);
        }
    }

    public float CalculatedDamageOnHit {
        get {
            return (baseDamageOnHit + damageOnHitPerLevel * (Level - 1)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue;
        }
    }

    /// <summary>
    /// Zero below level 3. Level 3 gives 0.5 times element damage and level 5 gives 1.0 times.
    /// </summary>
    public float CalculatedExplosionDamage {
        get {
            if (Level >= 3) {
                return (baseExplosionDamageScaling + explosionDamageScalingPerLevel * (Level - 3)) * Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Attribute_ElementDamage.CurrentValue;
            }
            else {
                return 0f;
            }
        }
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        base.CastSkillBegan(target, position);
        startSkillTime = Time.time;
        // Subscribes on every cast; FinishQTE always unsubscribes first.
        BallifyLogic.onAllZombiesChanged += FinishQTE;
    }

    protected override IEnumerator SkillCoroutine() {
        yield return null;
        inQte = true;
        ballifyInstance = GlobalGameAssetManager.LoadAndInstantiate(ballify_prefab_path, Vector3.zero);
        var ballifyLogicInstance = ballifyInstance.GetComponent<BallifyLogic>();
        ballifyLogicInstance.myBallifySkill = this;
        if (Level >= 5) {
            ballifyLogicInstance.ballsReceiveDamageFromEverything = true;
        }
        yield return new WaitUntil(() => {
            if (!inQte) {
                return true;
            }
            else {
                return false;
            }
        });
    }

    protected override void FinishQTE() {
        // Unsubscribes even when no QTE is running, so a stray event still detaches the handler.
        BallifyLogic.onAllZombiesChanged -= FinishQTE;
        if (inQte) {
            base.FinishQTE();

            // inQte is already false at this point, so CastSkillOver does not call FinishQTE
            // again. When CastSkillOver ends the skill first, it reaches this method with isActive
            // already false, so this nested call does nothing.
            CastSkillOver();
        }
    }
}
