/*
 * Specialises the ultimate-skill cast for the twin hero, who shares the ship with a doll. The cast
 * coroutine plays the begin sound, subscribes to the static skill-finished event and waits for
 * activation. It then moves the right-slot occupier aside so the doll can enter, and triggers the
 * spell animation. An animation event calls SpawnLightningProjectile, whose lightning effect ends
 * in ExecuteSkill. ExecuteSkill starts the looped sound and DelayedFinishCastSpell, which waits
 * out any QTE before FinishCastSpell, and Skill_OnSkillFinished puts the occupier and doll back.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(FocusPropCinematic))]
public class HeroTwinSpellCaster : HeroSpellCaster
{
    [Header("Twins")]
    public GameObject fx_lightningProjectile_prefab;
    public GameObject fx_lightningExplosion_prefab;

    private GameObject[] fx_lightningProjectiles;
    private HeroTwinsLogic twinLogic;
    public AudioClip sfx_beginSkill;
    public AudioClip sfx_connect;
    public AudioClip sfx_skillLoop;

    protected override void Awake()
    {
        base.Awake();
        twinLogic = GetComponent<HeroTwinsLogic>();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // The subscription made by CastSpellCouroutine is also dropped here, in case the component
        // is disabled before its skill finishes.
        UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished; 
    }

    protected override IEnumerator CastSpellCouroutine()
    {
        AudioManager.PlayAudio(m_Audio, sfx_beginSkill, false, 0.2f);
        UltimateSkill.OnSkillFinished += Skill_OnSkillFinished;
        damagable.isDamagable = false;

        //Quene the hero into the casting queue in case of multiple hero casting at the same time
        while (!IsActivated)
        {
            yield return null;
        }
        yield return null;

        if (skill.doCameraFocus)
        {
            focusPropCinematic.FocusOnThisObject();
        }

        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
        SingleInstance<BattleController>.Instance.Ship.heroSpotLight.enabled = true;

        Vector3 spellFX_pos = SingleInstance<BattleController>.Instance.Ship.heroStandPoint.position;
        if (spellFocusFx != null)
        {
            Instantiate(spellFocusFx, spellFX_pos + Vector3.up * 0.5f, spellFocusFx.transform.rotation);
        }

        if (SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier != null)
        {
            // The occupier is moved 1000 units left of its parent and deactivated for the cast;
            // Skill_OnSkillFinished puts it back at local zero and reactivates it.
            SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier.transform.localPosition = Vector3.left * 1000;
            ExecuteEvents.Execute<IActive>(SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier, null, (x, y) => x.SetActive(false));

            twinLogic.DollEnterShip();
        }

        yield return new WaitForSeconds(chargeTime * Time.timeScale);
        // Here slow motion starts before the spell animation is triggered.
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 1e13f);
        
        // Without an animator, or with a negative spellAnimId, no animation event reaches
        // SpawnLightningProjectile. The skill is then executed at once and the lightning effect is
        // skipped.
        if (anim != null && skill.spellAnimId >= 0)
        {
            ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(skill.spellAnimId, 1, true));
        }
        else
        {
            ExecuteSkill();
        }
    }

    private void Skill_OnSkillFinished(UltimateSkill _skill)
    {
        // The event is static and raised for every skill, so only this caster's own skill restores
        // the ship and removes the handler.
        if (_skill == skill)
        {
            UltimateSkill.OnSkillFinished -= Skill_OnSkillFinished;

            AudioManager.Stop(m_Audio);
            if (SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier != null)
            {
                SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier.transform.localPosition = Vector3.zero;
                ExecuteEvents.Execute<IActive>(SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier, null, (x, y) => x.SetActive(true));

                twinLogic.DollExitShip();
            }
        }
    }

    public override void ExecuteSkill()
    {
        base.ExecuteSkill();

        if (skill.doCameraFocus && focusPropCinematic != null)
        {
            focusPropCinematic.Defocus(true);
        }
            
        AudioManager.PlayAudio(m_Audio, sfx_skillLoop, true);
        StartCoroutine(DelayedFinishCastSpell());
    }

    private IEnumerator DelayedFinishCastSpell()
    {
        // Both waits are needed: waiting only for !InQTE would pass at once, before the QTE has
        // begun.
        if (skill.hasQte)
        {
            yield return new WaitUntil(() => skill.InQTE);
            yield return new WaitUntil(() => !skill.InQTE);
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        if (anim != null)
        {
            anim.speed = 1;
        }

        yield return null;
        FinishCastSpell();
    }

    //Invoked from animation event to spawn lightning projectiles, hack because of the way we implement multi-spine.
    public void SpawnLightningProjectile()
    {
        AudioManager.PlayAudio(m_Audio, sfx_connect);
        StartCoroutine(LightningEffectCoroutine());
    }

    /// <summary>
    /// Flies one projectile from the hero's right hand and one from the doll's left hand to the
    /// point halfway between them, and explodes it there. ExecuteSkill still runs at the end if the
    /// bodies, hands or prefab are missing.
    /// </summary>
    private IEnumerator LightningEffectCoroutine()
    {
        fx_lightningProjectiles = new GameObject[2];
        GenericCharacterBody m_body = GetComponent<GenericCharacterBody>();
        GenericCharacterBody doll_body = GetComponent<HeroTwinsLogic>().Doll.GetComponent<GenericCharacterBody>();

        if (m_body != null && doll_body != null && m_body.rightHand != null && doll_body.leftHand != null)
        {
            if (fx_lightningProjectile_prefab != null)
            {
                fx_lightningProjectiles[0] = Instantiate(fx_lightningProjectile_prefab, m_body.rightHand.position, fx_lightningExplosion_prefab.transform.rotation);
                fx_lightningProjectiles[1] = Instantiate(fx_lightningProjectile_prefab, doll_body.leftHand.position, fx_lightningExplosion_prefab.transform.rotation);

                Vector3 startPos_0 = fx_lightningProjectiles[0].transform.position;
                Vector3 startPos_1 = fx_lightningProjectiles[1].transform.position;
                // With hands at x 0 and x 4, the projectiles meet and explode at x 2.
                Vector3 explosionPosition = (startPos_0 + startPos_1) / 2;

                float flyTime = 0.5f;
                float flyTimer = 0;

                yield return new WaitUntil(() =>
                {
                    if (flyTimer >= flyTime)
                    {
                        return true;
                    }

                    // Unscaled time keeps the flight at 0.5 real seconds while slow motion is on.
                    // After 0.25 s the fraction is 0.5 and each projectile is halfway. Lerp clamps
                    // fractions above 1, so the last step lands exactly on the explosion point and
                    // the next check ends the wait.
                    flyTimer += Time.unscaledDeltaTime;

                    fx_lightningProjectiles[0].transform.position = Vector3.Lerp(startPos_0, explosionPosition, flyTimer / flyTime);
                    fx_lightningProjectiles[1].transform.position = Vector3.Lerp(startPos_1, explosionPosition, flyTimer / flyTime);
                    return false;
                });
            
                Destroy(fx_lightningProjectiles[0]);
                Destroy(fx_lightningProjectiles[1]);
                fx_lightningProjectiles = null;

                Instantiate(fx_lightningExplosion_prefab, explosionPosition, fx_lightningExplosion_prefab.transform.rotation);
            }
            else
            {
                Debug.LogError("Failed to find lightning projectile prefab");
            }
        }
        else
        {
            Debug.LogError("Failed to find character body on heros, or failed to find hand transform.");
        }
        ExecuteSkill();
    }
}
