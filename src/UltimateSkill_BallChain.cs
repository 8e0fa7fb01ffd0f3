/*
 * Implements the ball-chain ultimate. While it is active and the hero's ball has a live clone from
 * BallModifier_Clone, it keeps a damaging chain effect between the main ball and the clone; from
 * level 5 it adds two chains from the balls to the flippers. SkillCoroutine counts the timer down
 * each frame, starts the chains' fade once fewer than four seconds remain, and ends the skill at
 * zero. Casting again while active adds another Duration and stops the fade. Ending destroys all
 * chains and sets the clone modifier's canSpawnClone to true.
 */
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UltimateSkill_BallChain : UltimateSkill
{
    [Header("Chain")]
    public GameObject fx_chain_prefab;
    public float baseDamageMultiplier = .3f;
    public float damageIncrement = .05f;
    public int durationIncrement = 1;

    [Header("Lvl 5 Flipper Chain")]
    public bool enableFlipperChain = false;

    PinballGameLogic mainBall;
    PinballPhysicalLogic mainBallPhysics;

    PinballBallChain fx_chain_instance;
    PinballBallChain fx_chain_flipper_left;
    PinballBallChain fx_chain_flipper_right;

    BallModifier_Clone ballModTwin;

    /// <summary>
    /// Makes the fade start only once until a recast or CastSkillOver resets it.
    /// </summary>
    bool atten_Triggered = false;
    float atten_RemainTimeThreshold = 4f;

    [Header("Lvl 3+ Extra HP based Damage")]
    public float hpBasedDamageMultiplier = .04f;

    /// <summary>
    /// Below level 3 the HP-based damage is zeroed, and from level 5 flipper chains are enabled.
    /// Each set adds durationIncrement*(level-1) to duration, so level 4 with an increment of 1
    /// adds 3.
    /// </summary>
    public override int Level {
        get {
            return base.Level;
        }
        set {
            base.Level = value;
            if (level < 3) {
                hpBasedDamageMultiplier = 0f;
            }
            if (level >= 5) {
                enableFlipperChain = true;
            }
            duration += durationIncrement * (level - 1);
        }
    }

    float ElementalDamageMultiplier {
        get {
            // For example, at level 3: 0.3 + 2*0.05 = 0.4.
            return baseDamageMultiplier + (level - 1) * damageIncrement;
        }
    }

    /// <summary>
    /// Returns a new list holding only the chains that currently exist.
    /// </summary>
    public List<PinballBallChain> GetChains() {
        List<PinballBallChain> chains = new List<PinballBallChain>();
        if (fx_chain_instance != null)
            chains.Add(fx_chain_instance);
        if (fx_chain_flipper_left != null)
            chains.Add(fx_chain_flipper_left);
        if (fx_chain_flipper_right != null)
            chains.Add(fx_chain_flipper_right);
        return chains;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position) {
        if (!isActive) {
            base.CastSkillBegan(target, position);

            mainBall = owner.MyGameObject.GetComponent<HeroLogic>().MyBall;
            mainBallPhysics = mainBall.GetComponent<PinballPhysicalLogic>();
            // If the ball has no clone modifier, ballModTwin stays null. The timer still runs, but
            // no chain is ever spawned.
            if (mainBall.m_Modifier != null && mainBall.m_Modifier is BallModifier_Clone) {
                this.ballModTwin = ((BallModifier_Clone)mainBall.m_Modifier);
            }

            try {
                // A missing DamagableLogic is tolerated by swallowing the NullReferenceException.
                owner.MyGameObject.GetComponent<DamagableLogic>().isDamagable = true;
            } catch (System.NullReferenceException) { }
        }
        else {
            // Recasting while active extends the remaining time by a full Duration and cancels any
            // running fade.
            timer += Duration;
            atten_Triggered = false;
            if (fx_chain_instance != null) {
                fx_chain_instance.StopAttenuationEffect();
            }
            if (fx_chain_flipper_left != null) {
                fx_chain_flipper_left.StopAttenuationEffect();
            }
            if (fx_chain_flipper_right != null) {
                fx_chain_flipper_right.StopAttenuationEffect();
            }
        }
    }

    protected override IEnumerator SkillCoroutine() {
        yield return null;
        // Set one frame after the cast so the skill instance is ready before Duration is read.
        timer = Duration;
        yield return new WaitUntil(() => {
            if (timer < 0) {
                return true;
            }
            timer -= Time.deltaTime;
            // Chains are created or reactivated only while the clone ball is active.
            if (ballModTwin != null && ballModTwin.CloneBall != null && ballModTwin.CloneBall.activeSelf) {
                SpawnChainBetweenBalls(mainBall.gameObject, ballModTwin.CloneBall, ref fx_chain_instance);
                if (enableFlipperChain) {
                    // The main ball links to the left flipper and the clone links to the right
                    // one.
                    SpawnChainBetweenBalls(mainBall.gameObject, SingleInstance<BattleController>.Instance.Ship.leftFlipper.gameObject, ref fx_chain_flipper_left);
                    SpawnChainBetweenBalls(ballModTwin.CloneBall, SingleInstance<BattleController>.Instance.Ship.rightFlipper.gameObject, ref fx_chain_flipper_right);
                }
            }
            // Attenuation
            if (timer < atten_RemainTimeThreshold && !atten_Triggered) {
                atten_Triggered = true;
                if (fx_chain_instance != null) {
                    fx_chain_instance.PlayAttenuationEffect(atten_RemainTimeThreshold);
                }
                if (fx_chain_flipper_left != null) {
                    fx_chain_flipper_left.PlayAttenuationEffect(atten_RemainTimeThreshold);
                }
                if (fx_chain_flipper_right != null) {
                    fx_chain_flipper_right.PlayAttenuationEffect(atten_RemainTimeThreshold);
                }
            }
            return false;
        });
        CastSkillOver();
    }

    public override void CastSkillOver() {
        // This guard runs before the base call, so ClearChain and the flag reset happen once per
        // activation.
        if (!isActive) return;
        base.CastSkillOver();
        atten_Triggered = false;
        ClearChain();

        if (ballModTwin != null) {
            ballModTwin.canSpawnClone = true;
        }
    }

    /// <summary>
    /// The ref parameter stores a new chain into the caller's field. An existing chain is only
    /// reactivated, not re-initialised, so its damage values stay as set at creation. Calling
    /// chain.gameObject on a destroyed chain still passes the Unity null check first.
    /// </summary>
    void SpawnChainBetweenBalls(GameObject ball1, GameObject ball2, ref PinballBallChain chain) {
        if (chain != null && chain.gameObject != null) {
            if (!chain.gameObject.activeSelf) {
                chain.gameObject.SetActive(true);
            }
            return;
        }
        if (fx_chain_prefab != null) {
            var clone = GameObject.Instantiate(fx_chain_prefab);
            if (clone != null) {
                clone.transform.position = ball1.transform.position;
                chain = clone.GetComponent<PinballBallChain>();
                chain.Initialize(ball1, ball2, owner);
                // The whole damageParam is read, edited and assigned back. Its baseDamage takes
                // the HP-based multiplier, which is 0 below level 3.
                var param = chain.damageParam;
                param.baseDamage = hpBasedDamageMultiplier;
                param.elementMultiplier = ElementalDamageMultiplier;
                chain.damageParam = param;
            }
        }
    }

    /// <summary>
    /// The fields are nulled so that the next cast spawns fresh chains.
    /// </summary>
    void ClearChain() {
        if (fx_chain_instance != null) {
            Destroy(fx_chain_instance.gameObject);
        }
        fx_chain_instance = null;

        if (fx_chain_flipper_left != null) {
            Destroy(fx_chain_flipper_left.gameObject);
        }
        fx_chain_flipper_left = null;

        if (fx_chain_flipper_right != null) {
            Destroy(fx_chain_flipper_right.gameObject);
        }
        fx_chain_flipper_right = null;
    }
}
