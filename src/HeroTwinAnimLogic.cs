/*
 * Extends the hero's animation logic so that the twin's doll copies the hero's hit and spell
 * animations. It also shows an evolve prop that is hidden again whenever props are cleared, which
 * going idle always does first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroTwinAnimLogic : HeroAnimLogic
{
    public GameObject evolve_prop;
    private HeroTwinsLogic heroTwin;

    protected override void Awake()
    {
        base.Awake();
        heroTwin = GetComponent<HeroTwinsLogic>();
    }

    public override void OnAnimHit(HitAnimWay hitAnimWay = HitAnimWay.normal, bool pauseAnim = false, bool random = false)
    {
        // pauseAnim and random are dropped here: the hero and the doll both always get false.
        base.OnAnimHit(hitAnimWay, false, false);
        if (heroTwin != null)
        {
            ExecuteEvents.Execute<CharacterAnim>(heroTwin.Doll, null, (x, y) => x.OnAnimHit(hitAnimWay, false, false));
        }
    }

    public override void OnAnimSpell(float spellWay, float spellSpeed = 1, bool autoIdleAfterSpell = true)
    {
        base.OnAnimSpell(spellWay, spellSpeed, autoIdleAfterSpell);
        if (heroTwin != null)
        {
            ExecuteEvents.Execute<CharacterAnim>(heroTwin.Doll, null, (x, y) => x.OnAnimSpell(spellWay, spellSpeed, autoIdleAfterSpell));
        }
    }

    public override void ClearAnimationProps()
    {
        base.ClearAnimationProps();
        if (evolve_prop != null)
        {
            evolve_prop.SetActive(false);
        }
    }

    public override void OnAnimIdle(IdleAnimWay idleWay = IdleAnimWay.normal)
    {
        // Props are cleared before the base idle runs, so the evolve prop is hidden on every
        // return to idle.
        ClearAnimationProps();

        base.OnAnimIdle(idleWay);
    }

    public override void OnAnimEvolve()
    {
        if (evolve_prop != null)
        {
            evolve_prop.SetActive(true);
            Animator e_anim = evolve_prop.GetComponentInChildren<Animator>();
            if (e_anim != null)
            {
                // Restarts the prop's Play state from normalized time 0 each time the hero
                // evolves.
                e_anim.Play("Play", -1, 0);
            }
        }
        base.OnAnimEvolve();
    }
}
