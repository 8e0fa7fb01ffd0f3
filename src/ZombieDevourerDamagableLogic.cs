/*
 * Handles the boss's health-side behaviour: the special HP bar, the rage sequences and the death
 * sequence. Enrage records the level and starts a coroutine. That coroutine waits until the boss
 * is above ground and no other sequence is running, then waits for a quiet moment with no hero
 * spell, cinematic, crawl, dive or summon. It then locks the boss in place, makes it invulnerable
 * and focuses the camera. OnCameraFocused swaps effects and starts a dive. The dive callback
 * faints the boss and ends invulnerability, after which the minion spawner runs for a fixed time
 * and the boss crawls back out. On death, the spawner is parked, all projectiles are killed, the
 * camera is refocused and the body flashes; on disappearing, every other living zombie is killed.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ZombieDevourerDamagableLogic : DamagableZombieLogic
{
    public GameObject explosionFxPrefab;
    public EffectableObjectColorMod deathColorMod;

    public float invulnerableTime = 3f;
    public float invulnerableInterval = 10f;
    public float deathColorChangeInterval = 0.05f;

    private ZombieDevourerLogic zombieLogic;
    private ZombieDevourerSpellCaster spellCaster;
    private FocusPropCinematic focusCinematic;
    private ZombieSpawnerLogic zombieSpawner;

    public bool isEnraging = false;
    
    [Header("State_1_fx")]
    public GameObject[] state_1_fx;
    public AttributeModifier state_1_attackMod;

    [Header("State_2_fx")]
    public GameObject[] state_2_fx;
    public EffectableObjectColorMod state_2_ColorMod;

    /// <summary>
    /// Float division, so 250 of 1000 HP gives 0.25.
    /// </summary>
    public float CurrentHealthToMaxHealth {
        get {
            return (float)CurrentHP / MaxHP;
        }
    }

    protected override void OnEnable() {
        base.OnEnable();

        // Each enable restores the starting look: state 1 effects on, state 2 effects off.
        foreach(GameObject state_1ParticleObj in state_1_fx)
        {
            state_1ParticleObj.SetActive(true);
        }
        foreach (GameObject state_2ParticleObj in state_2_fx)
        {
            state_2ParticleObj.SetActive(false);
        }
    }

    public override void Awake()
    {
        base.Awake();

        zombieLogic = GetComponent<ZombieDevourerLogic>();
        spellCaster = GetComponent<ZombieDevourerSpellCaster>();
        focusCinematic = GetComponent<FocusPropCinematic>();

        // Forces the level 1 StrikePower modifier to be additive whatever the inspector says.
        state_1_attackMod.algorithmType = AttributeModifierAlgorithmType.Addition;

        // The spawner is found even while inactive, because the rage sequences switch it on later.
        zombieSpawner = GetComponentInChildren<ZombieSpawnerLogic>(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clears the flag so a later enrage does not wait forever on a sequence that was
        // interrupted.
        isEnraging = false;
    }

    protected override void Update() {
        base.Update();

        if (!isActivated) return;
        
        if(ui_zombie_hpBar.bar_special != null)
        {
            // The special bar shows growth progress on the 0–1 scale set in SpawnHpBar, with
            // negative progress shown as 0.
            if (spellCaster.GrowupProgress > 0)
            {
                ui_zombie_hpBar.bar_special.SetValue(spellCaster.GrowupProgress);
            }
            else
                ui_zombie_hpBar.bar_special.SetValue(0);
        }       
    }

    protected override void SpawnHpBar()
    {
        base.SpawnHpBar();
        ui_zombie_hpBar.bar_special.gameObject.SetActive(true);
        ui_zombie_hpBar.bar_special.MaxValue = 1f;
        ui_zombie_hpBar.bar_special.SetValue(0);
        ui_zombie_hpBar.bar_special.UpdateInstantly();
    }

    public override void OnDeath(int _deadWay = 0, bool random = true)
    {
        base.OnDeath(_deadWay, random);
        if(zombieSpawner != null)
        {
            zombieSpawner.SetActive(false);
            // Reattaches the spawner under the boss and hides it; the level 1 sequence had
            // detached it into the world.
            zombieSpawner.transform.SetParent(transform);
            zombieSpawner.transform.localPosition = Vector3.zero;
            zombieSpawner.gameObject.SetActive(false);
        }
        ZombieDevourerAmmo[] devourerAmmos = FindObjectsOfType<ZombieDevourerAmmo>();
        // Every ZombieDevourerAmmo in the scene is killed, not only the ones this boss fired.
        for (int i = devourerAmmos.Length - 1; i >= 0; --i) {
            if (devourerAmmos[i] != null) {
                devourerAmmos[i].OnDeath();
            }
        }

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        if(focusCinematic != null)
        {
            focusCinematic.timeScale = 1f;
            focusCinematic.focusTime = 0f;
            focusCinematic.doPauseCharacterBehavior = true;
            focusCinematic.moveToTime = 0.5f;
            // Clears the event listeners before focusing, so this death camera move triggers no
            // other handlers. A zero focus time and 0.5 s move make it brief.
            focusCinematic.OnCameraFocused.RemoveAllListeners();
            focusCinematic.OnCameraDefocused.RemoveAllListeners();
            focusCinematic.FocusOnThisObject();
        }
        

        // Starts the flashing, which only ends when the coroutine is stopped.
        StartCoroutine(ColorChangeOnDeathCoroutine());
    }

    public override void OnDisappear()
    {
        
        SingleInstance<BattleController>.Instance.CameraLogic.OnDefocusTarget();
        // The cinematic is only exited while the battle is still in a stage.
        if (SingleInstance<BattleController>.Instance.CurrentBattleState == BattleController.State.inStage)
        {
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }
        base.OnDisappear();
        for (int i = 0; i < SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies.Count; ++i) {
            GameObject go = SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies[i];
            // Kills every other living zombie in the stage, skipping null entries and the boss
            // itself.
            if (go != null && go != this.gameObject) {
                ExecuteEvents.Execute<IDeath>(go, null, (x, y) => { x.OnDeath(); });
            }
        }
    }

    private IEnumerator ColorChangeOnDeathCoroutine() {
        float interval = deathColorChangeInterval;
        bool isChangingColor = true;

        // A single WaitForSeconds is reused to avoid allocating one per toggle.
        WaitForSeconds waitForChangeColorInterval = new WaitForSeconds(interval);

        IChangeColorMod changeColorMod = GetComponent<IChangeColorMod>();
        changeColorMod.ResetColorChange();
        while (true) {            

            // Pushes and removes the death color on alternate ticks; at 0.05 s each state lasts
            // 0.05 s, so there are 10 flashes per second.
            if (isChangingColor) {
                changeColorMod.PushColorChange(deathColorMod);
            }
            else {
                changeColorMod.RemoveColorChange(deathColorMod.name);
            }

            isChangingColor = !isChangingColor;

            yield return waitForChangeColorInterval;
        }
    }

    public override void Enrage(int rageLevel)
    {
        // The level is stored before the coroutine starts, because OnCameraFocused reads it later
        // to choose the effects.
        currentRageLevel = rageLevel;
        switch (rageLevel) {
            case 0:
                {
                    
                }
                break;
            case 1:
                {
                    StartCoroutine(EnrageOneCoroutine());
                    
                    
                }
                break;
            case 2:
                {
                    StartCoroutine(EnrageTwoCoroutine());
                    
                    
                }
                break;
        }
    }

    IEnumerator EnrageOneCoroutine()
    {
        // Waits until the boss is above ground and no other enrage sequence holds isEnraging, so
        // sequences run one at a time.
        yield return new WaitUntil(() => (!(zombieLogic.IsUnderground || isEnraging)));
        isDamagable = false;
        isEnraging = true;
        yield return new WaitUntil(() => {
            if (SingleInstance<BattleController>.Instance.IsHeroCastingSpell) return false;
            if (SingleInstance<BattleController>.Instance.InCinematic) return false;
            if (zombieLogic.isCrawling) return false;
            if (zombieLogic.isDiving) return false;
            if (spellCaster.IsSummoning) return false;
            return true;
        });

        spellCaster.FinishCastSpell();

        // Clears status effects and faint, cancels any attack (which also ends a rage 2 burst
        // early) and freezes movement before the cutscene.
        ExecuteEvents.Execute<IEffectable>(gameObject, null, (x,y)=> {x.KillAll();});
        ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => { x.ExitFaint(); });
        ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => { x.IsAttacking = false; });
        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => { x.IsMovable = false; });
        // The huge duration keeps the boss invulnerable until OnZombieDivedUnderground calls
        // ExitInvulnerable.
        EnterInvulnerable(100000000f);

        character.GetAttribute(AttributeType.StrikePower).AddModifier(state_1_attackMod);

        if (focusCinematic != null) {
            focusCinematic.FocusOnThisObject();
        }

        yield return new WaitUntil(() => (!SingleInstance<BattleController>.Instance.InCinematic));

        if(zombieSpawner != null)
        {
            zombieSpawner.gameObject.SetActive(true);
            // Detaches the spawner and places it at the summon point, so it stays there while the
            // boss moves.
            zombieSpawner.transform.SetParent(null);
            zombieSpawner.transform.position = spellCaster.SummonZombiePosition;
            zombieSpawner.SetActive(true);
        }
        
        // Minions are summoned for 20 seconds; then the boss may move again, the spawner stops,
        // and the long faint set by the dive is ended.
        yield return new WaitForSeconds(20);

        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => { x.IsMovable = true; });
        if(zombieSpawner != null)
        {
            zombieSpawner.SetActive(false);
        }
        zombieLogic.ExitFaint();

        zombieLogic.CrawlOntoGround();
        isDamagable = true;
        isEnraging = false;
    }

    IEnumerator EnrageTwoCoroutine()
    {
        yield return new WaitUntil(() => (!(zombieLogic.IsUnderground || isEnraging)));
        isDamagable = false;
        isEnraging = true;
        yield return new WaitUntil(() => {
            if (SingleInstance<BattleController>.Instance.IsHeroCastingSpell) return false;
            if (SingleInstance<BattleController>.Instance.InCinematic) return false;
            if (zombieLogic.isCrawling) return false;
            if (zombieLogic.isDiving) return false;
            if (spellCaster.IsSummoning) return false;
            return true;
        });

        spellCaster.FinishCastSpell();

        ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => { x.ExitFaint(); });
        // Level 2 also sets the faint hit degree to super and has no attack modifier.
        ExecuteEvents.Execute<IFaintable>(gameObject, null, (x, y) => { x.MyHitDegree = HitDegree.super; });
        ExecuteEvents.Execute<IAttackable>(gameObject, null, (x, y) => { x.IsAttacking = false; });
        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => { x.IsMovable = false; });
        EnterInvulnerable(100000000f);

        if (focusCinematic != null) {
            focusCinematic.FocusOnThisObject();
        }
        
        yield return new WaitUntil(() => (!SingleInstance<BattleController>.Instance.InCinematic));

        if (zombieSpawner != null) {
            // Reuses the spawner where it was left by level 1; only its component is toggled here.
            zombieSpawner.SetActive(true);
        }

        yield return new WaitForSeconds(10);

        ExecuteEvents.Execute<IMovable>(gameObject, null, (x, y) => { x.IsMovable = true; });
        if (zombieSpawner != null)
        {
            zombieSpawner.SetActive(false);
        }
        zombieLogic.ExitFaint();

        zombieLogic.CrawlOntoGround();

        isDamagable = true;
        isEnraging = false;
    }

    public void OnCameraFocused()
    {
        // A dead boss ignores camera focus, which covers the focus that OnDeath starts.
        if (isDead)
        {
            return;
        }
        switch (currentRageLevel)
        {
            case 0:
                {
                    
                }
                break;
            case 1:
                {
                    ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => { x.ResetColorChange(); });
                    
                    foreach(GameObject state_1ParticleObj in state_1_fx)
                    {
                        state_1ParticleObj.SetActive(false);
                    }
                    foreach (GameObject state_2ParticleObj in state_2_fx)
                    {
                        state_2ParticleObj.SetActive(true);
                    }
                    // Time-scale-independent particle systems are turned on so effects keep
                    // animating during the cutscene.
                    foreach(TimeScaleIndependentParticleSystem timeScaleIndependentPs in GetComponentsInChildren<TimeScaleIndependentParticleSystem>(true))
                    {
                        timeScaleIndependentPs.enabled = true;
                    }
                    // Both rage levels end with a dive, whose completion calls
                    // OnZombieDivedUnderground.
                    GetComponent<ZombieLogic>().DiveUnderground(OnZombieDivedUnderground);
                }
                break;
            case 2:
                {
                    ExecuteEvents.Execute<IChangeColorMod>(gameObject, null, (x, y) => { x.PushColorChange(state_2_ColorMod); });

                    GetComponent<ZombieLogic>().DiveUnderground(OnZombieDivedUnderground);

                }
                break;
        }
    }

    private void OnZombieDivedUnderground(ZombieLogic zombieLogic)
    {
        // The callback unsubscribes itself, so it runs only once per dive.
        zombieLogic.delegateOnDiveUnderground -= OnZombieDivedUnderground;
        // The long faint keeps the boss down until the enrage coroutine calls ExitFaint after its
        // timer.
        zombieLogic.EnterFaint(99999);
        ExitInvulnerable();
    }

    public void OnCameraDefocused()
    {
        // Switches the particles back from time-independent updating to normal playback by turning
        // off the wrapper and playing each underlying system.
        foreach (TimeScaleIndependentParticleSystem timeScaleIndependentPs in GetComponentsInChildren<TimeScaleIndependentParticleSystem>(true))
        {
            timeScaleIndependentPs.enabled = false;
            for (var i = 0; i < timeScaleIndependentPs.ps.Length; i++) {
                timeScaleIndependentPs.ps[i].Play();
            }
        }
    }
}
