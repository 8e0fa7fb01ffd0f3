/*
 * Runs the hunter's special skill as two coroutines joined by ExecuteSkill. The first coroutine
 * blocks damage and waits for activation. It then sets up the cinematic, camera, effects and start
 * sound, waits the charge time, starts the spell animation and slow motion. ExecuteSkill freezes
 * the animator and hides the sword around the base skill. The second coroutine waits out the QTE,
 * undoes slow motion and focus, finishes the cast and brings the sword back a second later.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class HeroHunterSpellCaster : HeroSpellCaster
{
    [Header("Hunter")]
    public GameObject sword;

    public AudioClip sfx_startCasting;
    public AudioClip sfx_chargingSword;
    public AudioClip sfx_throwSword;

    protected override IEnumerator CastSpellCouroutine()
    {
        damagable.isDamagable = false;

        yield return new WaitUntil(() => isActivated);

        // The camera focuses only when the cannon holds no ball, and isCameraFocused records this
        // so DelayedFinishCastSpell knows whether to defocus.
        if (skill.doCameraFocus && !SingleInstance<BattleController>.Instance.Cannon.HasBall)
        {
            isCameraFocused = true;
            focusPropCinematic.FocusOnThisObject();
        }

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;

        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;

        if (spellAuraFX != null)
        {
            Instantiate(spellAuraFX, spellFX_pos, spellAuraFX.transform.rotation);
        }

        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }

        AudioManager.PlayAudio(m_Audio, sfx_startCasting, false);
        yield return new WaitForSeconds(chargeTime * Time.timeScale);

        gameObject.ExecuteEvent<CharacterAnim>((x, y) => x.OnAnimSpell(skill.spellAnimId, 1f, true));

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0, 10000000000000f);
    }

    public override void ExecuteSkill()
    {
        // The animator stays frozen until DelayedFinishCastSpell sets its speed back to 1.
        anim.speed = 0f;
        sword.SetActive(false);

        base.ExecuteSkill();

        StartCoroutine(DelayedFinishCastSpell());
    }

    public void OnChargingSword()
    {
        AudioManager.PlayAudio(m_Audio, sfx_chargingSword, false);
    }

    public void OnThrowSword()
    {
        AudioManager.PlayAudio(m_Audio, sfx_throwSword, false);
    }

    IEnumerator DelayedFinishCastSpell()
    {
        if (skill.hasQte)
        {
            // Waits for the QTE to start and then to end, since checking only !InQTE would pass at
            // once if the QTE had not begun yet.
            yield return new WaitUntil(() => skill.InQTE);
            yield return new WaitUntil(() => !skill.InQTE);
        }
        else
        {
            // Realtime waits are used here because slow motion is still running, and scaled waits
            // would be stretched by it.
            yield return new WaitForSecondsRealtime(0.1f);
        }


        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        if (isCameraFocused)
        {
            isCameraFocused = false;
            focusPropCinematic.Defocus(true);
        }

        anim.speed = 1f;
        yield return new WaitForSecondsRealtime(0.1f);
        FinishCastSpell();
        // Scaled wait, so the sword reappears one game second after the cast finishes.
        yield return new WaitForSeconds(1f);
        sword.SetActive(true);
    }
}
