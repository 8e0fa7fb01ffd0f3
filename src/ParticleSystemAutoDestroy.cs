using UnityEngine;

/// <summary>
/// Destroys its effect once its time is up: the set time, or when its particles have stopped.
/// </summary>
public class ParticleSystemAutoDestroy : MonoBehaviour
{
    private float destroyTime = -1f;
    private ParticleSystem ps;

    private void Awake()
    {
        ps = GetComponentInChildren<ParticleSystem>();
    }

    public void SetDestroyTime(float seconds)
    {
        destroyTime = seconds;
    }

    private void Update()
    {
        if (destroyTime >= 0f)
        {
            destroyTime -= Time.deltaTime;
            if (destroyTime <= 0f)
            {
                Destroy(gameObject);
            }
        }
        else if (ps != null && !ps.isPlaying)
        {
            Destroy(gameObject);
        }
    }
}
