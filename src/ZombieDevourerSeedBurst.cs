/*
 * Particle component holding its spell caster link and a collision event buffer.
 */
using UnityEngine;

public class ZombieDevourerSeedBurst : MonoBehaviour {

    public ZombieDevourerSpellCaster spellCaster;

    public ParticleSystem part;
    public ParticleCollisionEvent[] collisionEvents;

    void Start () {
        part = GetComponent<ParticleSystem>();
        // Fixed room for 16 events.
        collisionEvents = new ParticleCollisionEvent[16];
    }
}
