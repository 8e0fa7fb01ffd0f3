/*
 * Plays one of four bounce animations on the child animator, chosen by which side of the object
 * the ball is on when it hits.
 */
using UnityEngine;

public class DirectionalBounceAnimLogic : MonoBehaviour, IBallHit
{
	protected Animator anim;
	protected int anim_hash_hit_front;
	protected int anim_hash_hit_back;
	protected int anim_hash_hit_left;
	protected int anim_hash_hit_right;
	public void Start ()
	{
		anim = GetComponentInChildren<Animator> ();
		if(anim == null)
		{
			Debug.LogError ("Cannot find the animator");
		}

        anim_hash_hit_front = Animator.StringToHash("Bounce_Front");
        anim_hash_hit_back = Animator.StringToHash("Bounce_Back");
        anim_hash_hit_left = Animator.StringToHash("Bounce_Left");
        anim_hash_hit_right = Animator.StringToHash("Bounce_Right");
	}

	public virtual void OnBallHit (Collider ball, Vector3 position)
	{
		Vector3 dir;
        // Direction from the object to the ball; projecting it onto the object's forward and right
        // axes picks the side.
        dir = (ball.transform.position - transform.position).normalized;

		float dotFront = Vector3.Dot (dir, transform.forward);
		float dotRight = Vector3.Dot (dir, transform.right);

		// The axis with the larger projection wins, so 0.8 forward and -0.6 right plays the front
		// bounce; an exact tie goes to the left/right branch.
		if (Mathf.Abs (dotFront) > Mathf.Abs (dotRight)) {
			if (dotFront >= 0) {
                // Normalized time 0 restarts the clip even if it is already playing.
                anim.Play(anim_hash_hit_front, -1, 0f);
			} else {
                anim.Play(anim_hash_hit_back, -1, 0f);
			}
		} else {
			if (dotRight >= 0) {
                anim.Play(anim_hash_hit_right, -1, 0f);
			} else {
                anim.Play(anim_hash_hit_left, -1, 0f);
			}
		}
	}
}
