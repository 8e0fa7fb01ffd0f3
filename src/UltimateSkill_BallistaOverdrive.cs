/*
 * Turns the hero's cannon into an explosive ballista with a limited number of shots. Casting sets
 * the shot budget, hides the skill and reload buttons, switches the cannon to first-person mode
 * and subscribes to cannon releases. Casting again while active only adds another budget. Each
 * release subscribes to the ball's zombie-hit and landing events, counts down one shot and arms a
 * six-second fallback reload. Whichever event fires first calls Explode, which damages and knocks
 * down enemies in a radius, then either reloads the ball after reloadTime or ends the skill and
 * restores every flag set at cast.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class UltimateSkill_BallistaOverdrive : UltimateSkill
{
    public float reloadTime = 1f;

    public float explosion_knockDown_time = 5f;

    [Header("Ballista Overdrive")]
    public GameObject fx_explosion_Prefab;

    public float explosion_baseDamageMultiplier = 3f;

    public float explosion_damageIncrement = 0.4f;

    /// <summary>
    /// Grows linearly with level: level 1 gives 3, and level 3 gives 3 + 2 × 0.4 = 3.8 with the
    /// defaults.
    /// </summary>
    public float explosion_damageMultiplier => explosion_baseDamageMultiplier + (level - 1) * explosion_damageIncrement;

    public float explosion_Radius = 2f;

    public GameObject ui_num_counter_prefab;

    public int maxShootAmount = 4;

    [Header("Level 5+ More shooting")]
    public int extraMaxShootAmount = 2;

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            // This runs on every assignment at level 5 or higher, and each time it adds
            // extraMaxShootAmount to the current maxShootAmount.
            if (level >= 5)
            {
                maxShootAmount += extraMaxShootAmount;
            }
        }
    }


    /// <summary>
    /// Shots still available in the current activation. It drops on each cannon release, and
    /// Explode checks it to choose between reloading and ending the skill.
    /// </summary>
    int shootCount;
    Vector3 explosionPosition;
    /// <summary>
    /// Reused result buffer for the explosion overlap query. Its length of 5 caps how many enemy
    /// colliders one explosion can affect.
    /// </summary>
    Collider[] explosionHeap;
    CalculatedDamageData damageData;
    UISkillHintNumCounterView ui_num_counter_instance;

    private void Awake()
    {
        explosionHeap = new Collider[5];
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            // On the first cast the budget starts from maxShootAmount, for example 4 shots, or 6
            // once level 5 has added the extra 2.
            shootCount = maxShootAmount;
            base.CastSkillBegan(target, position);
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = true;
            SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = true;
            SingleInstance<BattleController>.Instance.forceHideGenericUI = true;
            SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall = true;
            SingleInstance<BattleController>.Instance.Cannon.BallistaOverdriveActive = true;
            // Shots are tracked from cannon releases. CastSkillOver removes this handler.
            CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
        }
        else
        {
            // Casting again while active adds another full budget to the remaining shots and skips
            // the setup.
            shootCount += maxShootAmount;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        // Waits one frame, then starts the hint and pulls the hero's ball back into the cannon for
        // the first shot.
        yield return null;
        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());
        SingleInstance<BattleController>.Instance.RetrieveBall(owner.MyGameObject.GetComponent<HeroLogic>().MyBall, true, true);
    }

    protected override IEnumerator SkillHintCoroutine()
    {
        if (ui_num_counter_prefab != null)
        {
            ui_num_counter_instance = Instantiate(ui_num_counter_prefab).GetComponent<UISkillHintNumCounterView>();
            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.MySkill = this;
                ui_num_counter_instance.ShowUI(maxShootAmount);
                if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
                {
                    // The counter hint waits until any cinematic has finished, plus a further 2.5
                    // real seconds when learnedSkill is set.
                    yield return new WaitUntil(() => !SingleInstance<BattleController>.Instance.InCinematic);
                    if (learnedSkill)
                    {
                        yield return new WaitForSecondsRealtime(2.5f);
                    }
                    // Checked again because CastSkillOver may have closed and cleared the counter
                    // during the waits.
                    if (ui_num_counter_instance != null)
                    {
                        ui_num_counter_instance.ShowUIHint();
                    }
                }
            }
        }
    }

    public override void CastSkillOver()
    {
        // The guard makes the restore run only once, even when Explode calls this after the skill
        // has already ended.
        if (isActive)
        {
            base.CastSkillOver();
            if (ui_num_counter_instance != null)
            {
                ui_num_counter_instance.Close();
                ui_num_counter_instance = null;
            }
            SingleInstance<BattleController>.Instance.forceHideGenericUI = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
            SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
            SingleInstance<BattleController>.Instance.ignoreRainyEffectOnBall = false;
            SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = false;
            SingleInstance<BattleController>.Instance.Cannon.BallistaOverdriveActive = false;
            CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
            // Removing these here also covers a ball from the last shot that has not exploded yet.
            PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
            PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        }
    }

    private void CannonLogic_OnCannonReleased(GameObject ball)
    {
        // These are subscribed per shot and removed again in Explode, so only the ball in flight
        // can trigger an explosion.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
        if (ui_num_counter_instance != null)
        {
            // The counter gets the value before the decrement, so the first of 4 shots passes 4.
            ui_num_counter_instance.UpdateProgress(shootCount);
        }
        shootCount--;
        if (shootCount <= 0)
        {
            // The last shot leaves first-person mode at once, while the ball is still flying.
            SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
        }
        if (delayReloadBallCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(delayReloadBallCoroutine);
        }
        // Fallback: if no hit or landing explosion cancels it within 6 seconds, the ball is
        // retrieved anyway. Any pending fallback is stopped first, so only one runs at a time.
        delayReloadBallCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(6));
    }

    private void Explode(PinballPhysicalLogic pinball)
    {
        // Cancels the fallback reload, because this explosion decides what happens next.
        if (delayReloadBallCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(delayReloadBallCoroutine);
            delayReloadBallCoroutine = null;
        }
        Vector3 vector = pinball.transform.position;
        // The explosion sits at ground height under the ball, whatever height the ball was at.
        vector.y = 0.1f;
        // Damage is the owner's current Atk times the level multiplier, truncated to an int: Atk
        // 100 at level 3 gives (int)(100 × 3.8) = 380.
        damageData.damage = (int)(owner.GetAttribute(AttributeType.Atk).CurrentValue * explosion_damageMultiplier);
        if (fx_explosion_Prefab != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_explosion_Prefab, vector, fx_explosion_Prefab.transform.rotation);
        }
        // Returns how many buffer slots were filled, never more than the 5 the buffer holds.
        int num = Physics.OverlapSphereNonAlloc(vector, explosion_Radius, explosionHeap, GlobalSettings.enemyLayer);
        for (int i = 0; i < num; i++)
        {
            // Each collider gets the damage, then a knock-down lasting explosion_knockDown_time
            // seconds. Both go through event interfaces that its object may or may not implement.
            ExecuteEvents.Execute(explosionHeap[i].gameObject, null, (IOnAppyDamage x, BaseEventData y) => x.OnApplyDamage(damageData, true));
            ExecuteEvents.Execute(explosionHeap[i].gameObject, null, (IFaintable x, BaseEventData y) => x.FallDown(explosion_knockDown_time, false, true, FallDownAnimWay.random));
        }
        // Removing both handlers means a second event from the same ball, such as a landing after
        // a zombie hit, does not explode again.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;
        if (shootCount <= 0)
        {
            CastSkillOver();
        }
        else
        {
            // If shots remain, the ball is handed back after reloadTime seconds for the next
            // release.
            SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(reloadTime));
        }
    }

    Coroutine delayReloadBallCoroutine;

    /// <summary>
    /// Counts the delay down with scaled Time.deltaTime, so slow motion stretches the wait and a
    /// zero time scale stops it. It then retrieves the hero's ball and clears the stored handle.
    /// </summary>
    IEnumerator DelayedRetrieveBall(float delay)
    {
        float timer = delay;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });
        // The ball is found through the current player's hero, not through the skill's owner.
        PinballGameLogic ball = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        SingleInstance<BattleController>.Instance.RetrieveBall(ball, true, true);
        this.delayReloadBallCoroutine = null;
    }

    private void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        Explode(pinball);
    }

    /// <summary>
    /// The zombie and keepDefaultLogic are left untouched; any hit from a ballista shot simply
    /// explodes the ball.
    /// </summary>
    private void PinballPhysicalLogic_OnKnockDownZombie(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        Explode(pinball);
    }
}
