using UnityEngine;

/// <summary>
/// A zombie's animations: those of every character plus being blown up, burning, exorcised walks
/// and a varied idle.
/// </summary>
public class ZombieAnimLogic : CharacterAnimLogic
{
    /// <summary>
    /// The walk style kept until changed: a plain walk request plays it.
    /// </summary>
    public WalkAnimWay curWalkAnimWay = WalkAnimWay.normal;

    /// <summary>
    /// When set, idle starts at a random point of its clip, so a group of zombies does not sway
    /// in step.
    /// </summary>
    public bool randomIdleWay;

    protected int anim_hash_explosion;

    protected override void Awake()
    {
        base.Awake();
        anim_hash_explosion = Animator.StringToHash("Base Layer.Explosion");
    }

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        base.OnAnimIdle(idleWay);
        if (randomIdleWay && health != null && !health.IsDead)
            anim.Play(anim_hash_idle, -1, Random.value);
    }

    public override void OnAnimWalk(WalkAnimWay walkAnimWay = WalkAnimWay.normal)
    {
        if (walkAnimWay != WalkAnimWay.normal)
            curWalkAnimWay = walkAnimWay;
        anim.SetFloat(anim_hash_WalkWay, (float)curWalkAnimWay);
        base.OnAnimWalk(curWalkAnimWay);
    }

    /// <summary>
    /// Blown into the air: the tumble plays from its start.
    /// </summary>
    public void OnAnimExplosion()
    {
        ResetAllTrigger();
        anim.Play(anim_hash_explosion, -1, 0);
    }

    public void OnAnimFire()
    {
        OnAnimOnFire();
    }

    public void OnAnimUnfire()
    {
        OnAnimOffFire();
    }

    public void OnAnimExorcise()
    {
        OnAnimWalk(WalkAnimWay.exorcised);
    }

    public void OnAnimUnExorcise()
    {
        curWalkAnimWay = WalkAnimWay.normal;
        OnAnimWalk(WalkAnimWay.normal);
    }

    public void SetAnimatorUpdateMode(AnimatorUpdateMode mode)
    {
        anim.updateMode = mode;
    }
}
