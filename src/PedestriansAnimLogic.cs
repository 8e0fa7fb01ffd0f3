using UnityEngine;

/// <summary>
/// Animations of a villager: those of every character plus jumping onto a cage.
/// </summary>
public class PedestriansAnimLogic : CharacterAnimLogic
{
    protected int anim_hash_jump;
    protected int anim_hash_jumpFall;

    protected override void Awake()
    {
        base.Awake();
        anim_hash_jump = Animator.StringToHash("Base Layer.Jump");
        anim_hash_jumpFall = Animator.StringToHash("Base Layer.JumpFall");
    }

    public void OnAnimJump()
    {
        anim.Play(anim_hash_jump, -1, 0);
    }

    public void OnAnimJumpFall()
    {
        anim.Play(anim_hash_jumpFall, -1, 0);
    }
}
