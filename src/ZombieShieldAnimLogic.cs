using UnityEngine;

/// <summary>
/// Animations of a zombie carrying a shield: blocking a ball and losing the shield.
/// </summary>
public class ZombieShieldAnimLogic : ZombieAnimLogic
{
    protected int anim_hash_trigBlock;
    protected int anim_hash_trigShieldBroken;

    protected override void Awake()
    {
        base.Awake();
        anim_hash_trigBlock = Animator.StringToHash("trigBlock");
        anim_hash_trigShieldBroken = Animator.StringToHash("trigShieldBroken");
    }

    public void OnAnimBlock()
    {
        if (health == null || !health.IsDead)
            anim.SetTrigger(anim_hash_trigBlock);
    }

    public void OnShieldBroken()
    {
        if (health == null || !health.IsDead)
            anim.SetTrigger(anim_hash_trigShieldBroken);
    }
}
