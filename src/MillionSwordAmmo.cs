/*
 * A sword projectile that plays a ground effect and a camera shake once it comes down to a height
 * of 5 after being sent off. On touching the ground it may stick in and then return to the pool
 * after a delay.
 */
using System.Collections;
using UnityEngine;

public class MillionSwordAmmo : GenericAmmo
{
    [Header("Million Sword")]
    public int disappearDelay = 3;
    public int stuckInGroundChance = 50;
    public float stuckInGround_posOffset_min = -0.2f;
    public float stuckInGround_posOffset_max = 0.2f;

    [Header("Camera Shake")]
    public float cameraShake_duration = 0.5f;

    public float cameraShake_intensity = 0.5f;
    public float cameraShake_frequency = 30f;

    public Transform hitFxAnchor;
    public ParticleSystem stuckInGround_fx;

    [Header("SFX")]
    public AudioClip sfx_hit;

    public AudioClip sfx_travel;
    public int sfx_chance = 40;

    public override void MoveTo(Vector3 _destination, float _speed, float height = 10f)
    {
        base.MoveTo(_destination, _speed, height);

        // Random.Range(0, 101) gives an integer from 0 to 100, so an sfx_chance of 40 passes on 41
        // of 101 values, about 41%.
        if (Random.Range(0, 101) <= sfx_chance)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_travel, false);
        }

        StartCoroutine(DelaySpawnVFXForStabbingIntoGround());
    }

    protected override void OnTriggerEnter(Collider other)
    {
        base.OnTriggerEnter(other);

        // A stuck sword is deactivated and shifted vertically by a random offset between the min
        // and max, then waits disappearDelay seconds before going back to the pool.
        if (IsActivated && other.gameObject.HasLayer(GlobalSettings.groundLayer) && Random.Range(0, 101) <= stuckInGroundChance)
        {
            SetActive(false);
            float _offset = Random.Range(stuckInGround_posOffset_min, stuckInGround_posOffset_max);
            Vector3 _pos = transform.position;
            _pos.y += _offset;
            transform.position = _pos;
            StartCoroutine(DelayedDeath());
        }
    }

    protected override void SpawnHitFx(Vector3 position)
    {
        // The passed position is replaced by the anchor's position.
        position = hitFxAnchor.position;
        base.SpawnHitFx(position);
        if (Random.Range(0, 101) <= sfx_chance)
        {
            AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, sfx_hit, false);
        }
    }

    IEnumerator DelayedDeath()
    {
        yield return new WaitForSeconds(disappearDelay);
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    private IEnumerator DelaySpawnVFXForStabbingIntoGround()
    {
        // Polls each frame until the sword is at or below a height of 5.
        while (transform.position.y > 5.0f)
        {
            yield return null;
        }

        Vector3 fxPos = stuckInGround_fx.transform.position;
        // Places the effect just below ground level, a tenth of a unit further along z.
        fxPos.y = -0.1f;

        fxPos.z += 0.1f;

        GameObject vfx = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(stuckInGround_fx.gameObject, fxPos);
        vfx.gameObject.SetActive(true);

        SingleInstance<PinballUtility>.Instance.CameraShake(cameraShake_duration, cameraShake_intensity, cameraShake_frequency, 0, false);
    }
}
