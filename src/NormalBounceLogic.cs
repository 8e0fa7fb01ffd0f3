using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes an object bounce a ball that hits it back out from its centre. Ball hit modifiers pushed
/// on it (a shield, for example) may take a hit over, and then the hit does not count.
/// </summary>
public class NormalBounceLogic : MonoBehaviour, IBallHit
{
    /// <summary>
    /// Scales every bounce of every object.
    /// </summary>
    public static float additionalStrenghMultiplier = 1f;

    public bool canBounce = true;
    public bool canHitByBall = true;
    public BounceStrength bounceBackStrength;
    public BounceSurfaceType bounceSurfaceType;
    /// <summary>
    /// The slowest a ball leaves the object.
    /// </summary>
    public float minBounceSpeed = 10f;
    public float highStrengthMultiplier = 1.5f;
    public AudioClip sfx_bounce;

    protected AudioSource m_Audio;
    protected readonly List<BallHitModifier> ballHitMods = new List<BallHitModifier>();

    protected virtual void Awake()
    {
        m_Audio = GetComponent<AudioSource>();
    }

    public void SetBounce(bool bounce)
    {
        canBounce = bounce;
    }

    public void PushBallHitMod(BallHitModifier mod)
    {
        if (!ballHitMods.Contains(mod))
            ballHitMods.Add(mod);
    }

    public void ClearBallHitMod(BallHitModifier mod)
    {
        ballHitMods.Remove(mod);
    }

    /// <summary>
    /// Whether a ball hit at this point counts: false when the object takes no ball hits or a
    /// modifier takes the hit over.
    /// </summary>
    public bool CheckBallHitModifier(Collider ball, Vector3 position)
    {
        if (!canHitByBall)
            return false;
        for (int i = ballHitMods.Count - 1; i >= 0; i--)
        {
            if (ballHitMods[i].ModifyBallHitEffect(gameObject, ball.gameObject, position))
                return false;
        }
        return true;
    }

    /// <summary>
    /// Sends the ball away from the object's centre, at least at minBounceSpeed.
    /// </summary>
    public virtual void OnBallHit(Collider ball, Vector3 position)
    {
        if (!canBounce || ball == null)
            return;
        Rigidbody body = ball.attachedRigidbody;
        if (body == null)
            return;
        Vector3 direction = ball.transform.position - transform.position;
        direction.y = 0f;
        if (direction == Vector3.zero)
            direction = -body.velocity;
        direction.y = 0f;
        float strength = bounceBackStrength == BounceStrength.High ? highStrengthMultiplier : 1f;
        body.velocity = direction.normalized * Mathf.Max(body.velocity.magnitude, minBounceSpeed) * strength * additionalStrenghMultiplier;
        if (m_Audio != null && sfx_bounce != null)
            AudioManager.PlayAudio(m_Audio, sfx_bounce);
    }
}
