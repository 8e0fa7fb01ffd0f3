/*
 * Splits the main pinball into several clones for a limited time, then turns each clone into a
 * lightning strike. SkillCoroutine waits until the main ball is on the ground. It then spawns the
 * clones above zombies, each with reduced top speed and its own damage multiplier, and counts down
 * timer. CastSkillOver spawns a lightning effect at each remaining clone, shocks and damages what
 * is near it from level 2 on, and removes the clone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_MultiBall : UltimateSkill
{
    private int cloneBallCount
    {
        // level divides as an integer, so level 1 gives 3 clones, levels 2 and 3 give 4, and
        // levels 4 and 5 give 5.
        get { return 3 + Mathf.CeilToInt(level/2); }
    }

    public override float Duration
    {
        // Each level past 1 adds half a second, so level 3 lasts the base duration plus 1 s.
        get { return base.Duration + (level - 1) * 0.5f; }
    }

    /// <summary>
    /// Lightning damage multiplier; level 3 gives 1 + 0.5 × 3 = 2.5.
    /// </summary>
    private float lightningDamageMultiplier
    {
        get { return 1f + 0.5f * level; }
    }
    /// <summary>
    /// Lightning radius; level 3 gives 1 + 0.1 × 3 = 1.3.
    /// </summary>
    private float lightingRadius
    {
        get { return 1f + 0.1f * level; }
    }

    private AttributeModifier cloneBall_maxSpeedModifier;

    public GameObject lightningPrefab;
    public DamageCalculator.Param dcparam;
    public BattleEffect.BasicParam beparam;

    private List<PinballGameLogic> cloneBallList = new List<PinballGameLogic>();
    /// <summary>
    /// Shared hit buffer for the lightning overlap test, so at most 50 colliders per clone are
    /// processed.
    /// </summary>
    private Collider[] zombies = new Collider[50];

    public SkillGrowableValue_Float cloneBallDamageMultiplier;

    [Header("Clone Ball Damage Buff")]
    public SkillGrowableValue_Float extraCloneBallDamageMultiplier;

    [Header("Clone Ball Physics")]
    public float cloneBall_maxSpeedMultiplier = 0.5f;

    /// <summary>
    /// The modifier is built once here and shared by every clone, so later changes to
    /// cloneBall_maxSpeedMultiplier do not reach it.
    /// </summary>
    void Awake()
    {
        cloneBall_maxSpeedModifier = new AttributeModifier(cloneBall_maxSpeedMultiplier, AttributeModifierAlgorithmType.LinearMultiplication);
    }

    protected override IEnumerator SkillCoroutine()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.MainBall.GetComponent<PinballPhysicalLogic>().IsOnGround);

        timer = Duration;

        int aliveZombieCount = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count;

        cloneBallList.Clear();
        for (int i = 0; i < cloneBallCount; i++) {
            PinballGameLogic cloneBall = SingleInstance<BattleController>.Instance.MainBall.CloneBall(false, false, false, false);
            cloneBall.DamageMultiplier = cloneBallDamageMultiplier.finalValue(level) + extraCloneBallDamageMultiplier.finalValue(level);
            PinballPhysicalLogic cloneBallPhysics = cloneBall.GetComponent<PinballPhysicalLogic>();
            cloneBallPhysics.MaxSpeedAttribute.AddModifier(cloneBall_maxSpeedModifier);
            cloneBallList.Add(cloneBall);

            Vector3 startPos = SingleInstance<BattleController>.Instance.MainBall.transform.position;
            // With at least as many zombies as clones, clone i sits over zombie i. Otherwise
            // clones are spread in blocks: 5 clones over 2 zombies give a block size of ceil(5/2)
            // = 3 and indices 0,0,0,1,1. With no zombies, every clone starts at the main ball.
            if (aliveZombieCount >= cloneBallCount) {
                startPos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i].transform.position;
            } else {
                if (aliveZombieCount != 0) {
                    startPos = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[Mathf.FloorToInt(i / Mathf.Ceil((float)cloneBallCount / aliveZombieCount))].transform.position;
                }
            }

            // Every clone starts 10 units up.
            startPos.y = 10;
            cloneBall.transform.position = startPos;
        }

        // Counts Duration down by frame time, and the cast ends on the first frame the timer is
        // below 0.
        yield return new WaitUntil(() => {
            if (timer < 0f) {
                return true;
            }
            timer -= Time.deltaTime;
            return false;
        });

        CastSkillOver();
    }

    public override void CastSkillOver()
    {
        base.CastSkillOver();
        foreach (var cb in cloneBallList) {
            // Clones destroyed elsewhere are skipped.
            if (cb == null) {
                continue;
            }

            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(lightningPrefab, cb.transform.position, Quaternion.identity);

            int zCount;
            if (level > 1) {
                // From level 2, every collider within the radius of the clone is hit. Damage is
                // calculated once per clone from the current hero and reused for each hit.
                zCount = Physics.OverlapSphereNonAlloc(cb.transform.position, lightingRadius, zombies);
                var ddata = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero, null, lightningDamageMultiplier, gameObject, dcparam);
                for (int i = 0; i < zCount; i++) {
                    // Shock is added only to objects that handle IEffectable. Damage goes through
                    // DamagableZombieLogic, and ExecuteEvents does nothing on objects without a
                    // handler.
                    if (ExecuteEvents.CanHandleEvent<IEffectable>(zombies[i].gameObject)) {
                        var bef = (BattleEffectShock)Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, beparam, Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.CurrentHero);
                        if (bef != null) {
                            ExecuteEvents.Execute<IEffectable>(zombies[i].gameObject, null, (x, y) => x.Add(bef, false));
                        }
                    }

                    ExecuteEvents.Execute<DamagableZombieLogic>(zombies[i].gameObject, null, (x, y) => x.OnApplyDamage(ddata, true));
                }
            }

            // The clone is removed after its lightning, whatever the level.
            cb.OnDisappear();
        }
    }
}
