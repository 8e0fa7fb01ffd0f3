using UnityEngine;

/// <summary>
/// The energy gauge on the skill button, with an effect played while a skill pumps energy.
/// </summary>
public class EnergyPanel : MonoBehaviour
{
    public ParticleSystem vfx;

    public void PlayVfx()
    {
        vfx.Play();
    }

    public void StopVfx()
    {
        vfx.Stop();
    }
}
