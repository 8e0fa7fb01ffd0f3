//粒子调大小脚本
using System.Collections.Generic;
using UnityEngine;

public class ScaleParticles : MonoBehaviour
{
    //Stretched Billboard变量
    //startLength改粒子最终长度，startSpeed改初始长度，lengthScale改最终长度

    public float particleSize = 1;    //变大倍数
    public bool updateSize = false;

    private ParticleSystem[] particles;
    /// <summary>
    /// Flat list filled in Awake with one start size per system, plus length and velocity scale
    /// when the system has a renderer. For example, a rendered system followed by an unrendered one
    /// gives [size, length, velocity, size].
    /// </summary>
    private List<float> initialSizes = new List<float>();

    void Awake()
    {
        particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem p = particles[i];
            initialSizes.Add(p.startSize);

            ParticleSystemRenderer pR = p.GetComponent<ParticleSystemRenderer>();
            if (pR)
            {
                initialSizes.Add(pR.lengthScale);
                initialSizes.Add(pR.velocityScale);
            }
        }
    }

    void Update()
    {
        // With updateSize on, sizes are reapplied every frame, so changes to particleSize take
        // effect while running.
        if (updateSize)
        {
            UpdateScale();
        }
    }

    public void UpdateScale()
    {
        UpdateScale(false);
    }

    public void UpdateScale(bool replay)
    {
        // Awake has not run yet, so there is nothing to scale.
        if (particles == null)
        {
            return;
        }

        // j walks initialSizes in the order Awake filled it, so the child systems and their
        // renderers must be the same as they were in Awake.
        int j = 0;
        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem p = particles[i];

            // Scaling from the stored originals means repeated calls do not compound.
            p.startSize = initialSizes[j++] * particleSize;
            ParticleSystemRenderer pR = p.GetComponent<ParticleSystemRenderer>();
            if (pR)
            {
                pR.lengthScale = initialSizes[j++] * particleSize;
                pR.velocityScale = initialSizes[j++] * particleSize;
            }

            if (replay)
            {
                // Stop then Play restarts the system.
                p.Stop();
                p.Play();
            }
        }
    }
}
