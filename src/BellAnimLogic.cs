using UnityEngine;

/// <summary>
/// Rings a bell when a ball hits it: the swing animation and the ring sound.
/// </summary>
public class BellAnimLogic : MonoBehaviour, IBallHit
{
    public AudioClip sfx_ring;

    Animator anim;
    AudioSource m_Audio;
    int anim_hash_trigRing;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        m_Audio = GetComponent<AudioSource>();
        anim_hash_trigRing = Animator.StringToHash("trigRing");
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (anim != null)
            anim.SetTrigger(anim_hash_trigRing);
        if (m_Audio != null && sfx_ring != null)
            AudioManager.PlayAudio(m_Audio, sfx_ring);
    }
}
