/*
 * Plays the crate's Bounce on ball hits, shakes and applied damage. On each enable it copies
 * bounceWay into the animator's BounceWay float.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CrateAnimLogic : MonoBehaviour, IOnAppyDamage, IBallHit {
    public int bounceWay = 0;
    Animator anim;
    int trigBounceID;
    int animBounceID;

    void Awake() {
        anim = GetComponentInChildren<Animator>();
        trigBounceID = Animator.StringToHash("trigBounce");
        animBounceID = Animator.StringToHash("Base Layer.Bounce");
    }

    void OnEnable(){
        // Awake has already searched for a child animator. If none was found, anim is null and the
        // float is skipped.
        if(anim != null){
            anim.SetFloat("BounceWay", bounceWay);
        }
    }

    public void Shake() {
        Bounce();
    }

    void Bounce() {
        // Bounce is played only when the base layer's current full path hash differs from the hash of
        // "Base Layer.Bounce".
        if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash != animBounceID) {
            anim.Play(animBounceID);
        }
    }



    public void OnBallHit(Collider ball, Vector3 position) {
        Bounce();
    }

    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true) {
       Bounce();
    }
}
