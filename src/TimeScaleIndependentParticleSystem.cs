using UnityEngine;

/// <summary>
/// Keeps its particle systems playing while the game is slowed or paused.
/// </summary>
public class TimeScaleIndependentParticleSystem : MonoBehaviour
{
    public ParticleSystem[] ps;

    private void Awake()
    {
        if (ps == null || ps.Length == 0)
        {
            ps = GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    private void Update()
    {
        if (Time.timeScale >= 1f)
        {
            return;
        }
        foreach (ParticleSystem system in ps)
        {
            if (system != null && system.isPaused)
            {
                system.Play();
            }
        }
    }
}
