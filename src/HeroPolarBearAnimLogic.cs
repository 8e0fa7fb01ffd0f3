/*
 * Hides props before idle and evolve animations and shows the idle prop only for the map idle.
 * During evolve it grows a halo and then starts the evolve effect.
 */
using UnityEngine;
using System.Collections;

public class HeroPolarBearAnimLogic : HeroAnimLogic
{
    public GameObject idle_prop;
    public ParticleSystem fx_evolve_halo;
    public ParticleSystem fx_evolve;

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        ClearAnimationProps();

        base.OnAnimIdle(idleWay);

        if (idleWay == IdleAnimWay.map && idle_prop != null)
            idle_prop.SetActive(true);
    }

    public override void OnAnimEvolve()
    {
        ClearAnimationProps();
        
        base.OnAnimEvolve();

        if (fx_evolve_halo != null)
        {
            fx_evolve_halo.Play();
            // The coroutine starts only when the halo exists, because its loop reads the halo
            // every frame.
            StartCoroutine(EvolveCoroutine());
        }
    }

    IEnumerator EvolveCoroutine()
    {
        float timer = 0f;
        // The predicate runs once per frame as an update loop on unscaled time, so slow motion
        // does not stretch it. It ends when the halo stops or after 6.5 seconds.
        yield return new WaitUntil(() =>
        {
            if (!fx_evolve_halo.isPlaying)
                return true;

            if (timer > 6.5f)
                return true;

            timer += Time.unscaledDeltaTime;


            Vector3 originalScale = new Vector3(0.5f, 0.5f, 0.5f);
            // The halo grows from zero to 0.5 over 2.2 seconds, so at 1.1 seconds it is 0.25.
            // After that, the evolve effect is started if it is not already playing.
            if (timer < 2.2f)
            {
                fx_evolve_halo.transform.localScale = Vector3.Lerp(Vector3.zero, originalScale, timer / 2.2f);
            }
            else if (fx_evolve != null && !fx_evolve.isPlaying)
            {
                fx_evolve.Play();
            }

            return false;
        });

    }

    public override void OnAnimEvovleFinished()
    {
        base.OnAnimEvovleFinished();
        ClearAnimationProps();
    }

    public override void ClearAnimationProps()
    {
        base.ClearAnimationProps();

        if (idle_prop != null)
            idle_prop.SetActive(false);

        if (fx_evolve_halo != null)
        {
            fx_evolve_halo.Stop();
            fx_evolve_halo.transform.localScale = Vector3.zero;
        }

        if (fx_evolve != null)
        {
            fx_evolve.Stop();
        }

    }
}
