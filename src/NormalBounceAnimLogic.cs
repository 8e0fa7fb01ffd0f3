/*
 * Plays a bounce animation on a child Animator when a ball hits, and also on damage when
 * playAnimOnDamaged is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NormalBounceAnimLogic : MonoBehaviour, IOnAppyDamage, IBallHit {
    public bool playAnimOnDamaged;
    public bool playBounceAnimDirectly = true;

    private Animator anim;
    int anim_hash_hit;
    int anim_hash_trigBounce;

    // Use this for initialization
    void Start () {
        anim = GetComponentInChildren<Animator> ();
        if (anim == null) {
            Debug.LogError ("Cannot find the animator");
        }
        anim_hash_hit = Animator.StringToHash ("Bounce");
        anim_hash_trigBounce = Animator.StringToHash ("trigBounce");
    }

    public void playHitAnimation() {
        if (playBounceAnimDirectly) {
            // Layer -1 with normalized time 0 restarts the Bounce state from its beginning even
            // mid-play. The trigger path instead leaves the timing to the controller's
            // transitions.
            anim.Play (anim_hash_hit, -1, 0);
        } else {
            anim.SetTrigger (anim_hash_trigBounce);
        }
    }

    public virtual void OnBallHit (Collider ball, Vector3 position) {
        playHitAnimation ();
    }

    public void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true) {
        if (playAnimOnDamaged) {
            playHitAnimation ();
        }
    }
}
