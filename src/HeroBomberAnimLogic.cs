/*
 * Bomber animation logic that shows and hides two props around the shared states. An idle prop
 * with a fuse animation shows during map idles, and an evolve prop shows during evolving. When
 * evolving ends, the bomber plays a fancy dance.
 */
using UnityEngine;

public class HeroBomberAnimLogic : HeroAnimLogic
{
    public GameObject idle_prop;
    public GameObject evolve_prop;

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        // Props are cleared before every idle, so any idle way other than map leaves both props
        // hidden.
        ClearAnimationProps();
        base.OnAnimIdle(idleWay);

        // Toggle on for some prop effect for map, only when it's in idle way
        if (idleWay == IdleAnimWay.map)
        {
            if (idle_prop != null)
            {
                idle_prop.SetActive(true);
            }
            // Play fuse at the same time
            Animator propAnim = idle_prop != null ? idle_prop.GetComponentInChildren<Animator>() : null;
            if (propAnim != null)
            {
                // Restarts the prop's Play state from time 0, so the fuse starts over on each map
                // idle.
                propAnim.Play("Play", -1, 0);
            }
        }
    }

    /// <summary>
    /// Clear all animation props
    /// </summary>
    public override void ClearAnimationProps()
    {
        // Turn off idle prop
        base.ClearAnimationProps();
        if (idle_prop != null)
        {
            idle_prop.SetActive(false);
        }
        if (evolve_prop != null)
        {
            evolve_prop.SetActive(false);
        }
    }

    public override void OnAnimEvolve()
    {
        // Clearing first hides the idle prop, so only the evolve prop shows.
        ClearAnimationProps();
        // Play base evovle anim
        base.OnAnimEvolve();
        // Set extra fx go (trebuchet projectile flying to hero)
        if (evolve_prop != null)
        {
            // Turn evolve prop game object on, and let it play animation
            evolve_prop.SetActive(true);
            Animator propAnim = evolve_prop.GetComponentInChildren<Animator>();
            if (propAnim != null)
            {
                propAnim.Play("Play", -1, 0);
            }
        }
    }

    /// <summary>
    /// Fires when evolve anim finishes
    /// </summary>
    public override void OnAnimEvovleFinished()
    {
        base.OnAnimEvovleFinished();
        OnAnimDance(DanceType.fancy);
    }
}
