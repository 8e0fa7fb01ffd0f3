/*
 * Turns the cannon into a charged shot. Holding the aim raises damage, reload delay and blast
 * radius for up to four seconds, and the released ball explodes on the first zombie it hits or
 * when it lands. Aiming starts a coroutine that polls Accumulate until release and then fixes the
 * shot values. Release subscribes the two pinball events; both lead to Explode, which removes them
 * again, hits everything in range and schedules the ball's return. While the state stays running,
 * energy is also granted on a timer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

public class LevelChallengeSuperBallista : LevelChallengeSpecialMode
{
    GameObject fx_explosion_Prefab;

    float knockDown_time = 5f;
    int damage_min = 10;
    int damage_max = 50;
    float reload_min = .5f;
    float reload_max = 3;
    float element_progress_threshold = .25f;
    float explosion_progress_threshold = .5f;
    float explosion_radius_min = .5f;
    float explosion_radius_max = 5;
    float max_accumulate_time = 4f;

    Vector3 explosionPosition;
    /// <summary>
    /// Reused buffer for OverlapSphereNonAlloc: at most 20 colliders per blast are processed, and
    /// any further ones in range are ignored.
    /// </summary>
    Collider[] explosionHeap = new Collider[20];
    CalculatedDamageData damageData;

    bool isAiming;

    int cur_damage;
    float cur_explosion_radius;
    float cur_reload_time;

    /// <summary>
    /// Set from the charge progress. When true, each hit collider also gets an effect matching the
    /// current hero's element.
    /// </summary>
    bool appendElement;

    public LevelChallengeSuperBallista()
    {
        type = Type.superBallista;
    }

    public override bool SetCondition(LevelChallengeData data)
    {
        base.SetCondition(data);

        fx_explosion_Prefab = Resources.Load<GameObject>("Prefabs/Particles/Particle_Explosion_Ground_Smoke_Large 1");

        return base.SetCondition(data);
    }

    public override string GetCondition()
    {
        if (m_textData == null)
            return string.Empty;

        return m_textData.description;
    }

    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = true;

        SingleInstance<BattleController>.Instance.Cannon.FpsMode = true;
        SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = true;
        SingleInstance<BattleController>.Instance.slowmotionInStrategyMode = false;

        SingleInstance<BattleController>.Instance.StartCoroutine(AutoGenerateEnergy());

        // Clears any modifier on every hero's ball, so shots in this mode carry none.
        foreach (Hero h in Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros)
        {
            var pinball = h.MyGameObject.GetComponent<HeroLogic>().MyBall;
            if(pinball != null && pinball.m_Modifier != null)
            {
                pinball.m_Modifier = null;
            }
        }

        CannonLogic.OnCannonReleased += CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonStartAiming += CannonLogic_OnCannonStartAiming;
    }

    public override void StopTracking()
    {
        SingleInstance<BattleUILogic>.Instance.battleButtonReload.forceHidden = false;

        SingleInstance<BattleController>.Instance.Cannon.FpsMode = false;
        SingleInstance<BattleController>.Instance.canUseFlipperOnCannonActivated = false;
        SingleInstance<BattleController>.Instance.slowmotionInStrategyMode = true;

        CannonLogic.OnCannonReleased -= CannonLogic_OnCannonReleased;
        CannonLogic.OnCannonStartAiming -= CannonLogic_OnCannonStartAiming;

        // A shot may still be in flight when the mode stops, so the per-shot pinball handlers are
        // removed here as well as in Explode.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;

        fx_explosion_Prefab = null;

        base.StopTracking();
    }

    void CannonLogic_OnCannonStartAiming(CannonLogic cannon)
    {
        isAiming = true;

        cur_damage = damage_min;
        cur_explosion_radius = explosion_radius_min;
        cur_reload_time = reload_min;

        appendElement = false;

        SingleInstance<BattleController>.Instance.StartCoroutine(AccumulateCannonCoroutine());
    }

    void CannonLogic_OnCannonReleased(GameObject ball)
    {
        isAiming = false;

        // Subscribed per shot and removed by Explode, so a shot explodes once even though both a
        // zombie hit and a landing call it. Clearing isAiming lets the charge coroutine finish on
        // its next check.
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground += PinballPhysicalLogic_OnLandOnground;
    }

    IEnumerator AccumulateCannonCoroutine()
    {
        float timer = 0f;
        int ui_hint_threshold = 1;

        // Polls every frame until release or the cap; timer is passed by ref so the charge time is
        // available after the wait.
        yield return new WaitUntil(() => Accumulate(ref timer, ref ui_hint_threshold));

        // Example: held 2 s gives progress .5, damage 30, reload 1.75 s, radius 2.75 and an
        // element effect. Held 1 s gives damage 20, reload 1.125 s and the minimum radius .5,
        // because progress is below .5; it still gets the element effect, since .25 meets the
        // element threshold.
        float progress = Mathf.Clamp01(timer / max_accumulate_time);

        cur_damage = Mathf.RoundToInt(Mathf.Lerp(damage_min, damage_max, progress));
        cur_reload_time = Mathf.Lerp(reload_min, reload_max, progress);

        if (progress < explosion_progress_threshold)
            cur_explosion_radius = explosion_radius_min;
        else {
            cur_explosion_radius = Mathf.Lerp(explosion_radius_min, explosion_radius_max, progress);
        }

        appendElement = progress >= element_progress_threshold;
    }

    bool Accumulate(ref float timer, ref int hintTreshold)
    {
        if (!isAiming)
            return true;

        // One popup each time the timer passes a whole second (1, 2, 3) shows the damage the shot
        // would deal now. At threshold 4 the text reads Max instead.
        if(timer > hintTreshold)
        {
            float fontSize = 120;
            string text = string.Empty;
            
            if(hintTreshold >= max_accumulate_time)
            {
                text = string.Format("{0} Max!", Singleton<TextDatabase>.Instance.uielementData.attack);
            }
            else
            {
                text = string.Format("{0} {1}", Singleton<TextDatabase>.Instance.uielementData.attack, Mathf.RoundToInt(Mathf.Lerp(damage_min, damage_max, timer / max_accumulate_time)));
            }

            SingleInstance<PinballUtility>.Instance.PopupIndicatorByScreenRatio(.5f, .5f, text, fontSize, false, Color.white, 0f, UIDynamicText.PopupStyle.fast);
            ++hintTreshold;
        }

        // The hint check above runs first, so when the timer passes 4 the Max popup appears on the
        // same frame the charge stops, and the timer is clamped to exactly 4.
        if (timer > max_accumulate_time)
        {
            timer = max_accumulate_time;
            return true;
        }

        // Unscaled time keeps slow motion from slowing the charge, while the timeScale check
        // freezes it during a pause.
        if (Time.timeScale > 0f)
            timer += Time.unscaledDeltaTime;

        return false;
    }

    void Explode(PinballPhysicalLogic pinball)
    {
        var position = pinball.transform.position;
        // The blast keeps the ball's horizontal position but sits at a fixed low height.
        position.y = .1f;

        damageData.damage = cur_damage;

        // The smoke effect only appears when the radius exceeds the minimum, which needs progress
        // of at least .5.
        if(cur_explosion_radius > explosion_radius_min && fx_explosion_Prefab != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_explosion_Prefab, position, fx_explosion_Prefab.transform.rotation);
        }

        int hitCount = Physics.OverlapSphereNonAlloc(position, cur_explosion_radius, explosionHeap, GlobalSettings.enemyLayer);

        for(int i = 0; i < hitCount; ++i)
        {
            ExecuteEvents.Execute<IOnAppyDamage>(explosionHeap[i].gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));

            if (appendElement && ExecuteEvents.CanHandleEvent<IEffectable>(explosionHeap[i].gameObject))
            {
                var effect = GetEffect(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.Element);
                if (effect != null)
                    ExecuteEvents.Execute<IEffectable>(explosionHeap[i].gameObject, null, (x, y) => x.Add(effect, false));
            }

            // Each found collider gets, in order, damage, an optional element effect from a new
            // GetEffect call, and a knock-down lasting knockDown_time (5 s).
            ExecuteEvents.Execute<IFaintable>(explosionHeap[i].gameObject, null, (x, y) => x.FallDown(knockDown_time, false, true, FallDownAnimWay.random));
        }

        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= PinballPhysicalLogic_OnKnockDownZombie;
        PinballPhysicalLogic.OnLandOnground -= PinballPhysicalLogic_OnLandOnground;

        pinball.GetComponent<PinballGameLogic>().OnDisappear();

        // The reload delay chosen by the charge decides when the ball comes back.
        SingleInstance<BattleController>.Instance.StartCoroutine(DelayedRetrieveBall(cur_reload_time));

        // Reset to the minimum shot so values from this blast do not carry into the next aim.
        cur_damage = damage_min;
        cur_explosion_radius = explosion_radius_min;
        cur_reload_time = reload_min;

        appendElement = false;
    }

    /// <summary>
    /// Electricity gives shock, Fire burn and Nature poisoned (both with duration 8), and Water
    /// gives frozen with initDegree .5. Any other element returns null, and Explode then applies no
    /// effect.
    /// </summary>
    BattleEffect GetEffect(ElementType element)
    {
        var effectName = BattleEffectName.none;
        var effectBasicParam = new BattleEffect.BasicParam(10, 1, false);

        if (element == ElementType.Electricity)
        {
            effectName = BattleEffectName.shock;
        }
        else if (element == ElementType.Fire)
        {
            effectName = BattleEffectName.burn;
            effectBasicParam.duration = 8;
        }
        else if (element == ElementType.Nature)
        {
            effectName = BattleEffectName.poisoned;
            effectBasicParam.duration = 8;
        }
        else if (element == ElementType.Water)
        {
            effectName = BattleEffectName.frozen;
            effectBasicParam.initDegree = .5f;
        }

        if (effectName != BattleEffectName.none)
        {
            var effect = Singleton<BattleEffectPool>.Instance.Get(effectName, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
            if (effect != null)
                effect.param = effectBasicParam;
            return effect;
        }
        return null;
    }

    IEnumerator DelayedRetrieveBall(float delay)
    {
        // Counts down with scaled deltaTime, so slow motion or a pause lengthens the reload,
        // unlike the charge timer.
        float timer = delay;

        yield return new WaitUntil(() =>
        {
            if(timer > 0)
            {
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });

        // The ball is taken from whichever hero is current when the delay ends, and it is
        // reactivated before being handed to RetrieveBall.
        var heroBall = Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.MyGameObject.GetComponent<HeroLogic>().MyBall;
        heroBall.gameObject.SetActive(true);
        SingleInstance<BattleController>.Instance.RetrieveBall(heroBall, true, false);
    }

    IEnumerator AutoGenerateEnergy()
    {
        // Adds 2 energy each time a full second of scaled time passes. secTimer is reset to 0
        // rather than reduced, so each interval runs slightly over a second.
        float secTimer = 0;

        yield return new WaitUntil(() =>
        {
            // Ends the coroutine once the challenge leaves the running state; the while returns on
            // its first pass, so it acts as an if.
            while(state != State.running)
                return true;

            if (secTimer < 1f)
                secTimer += Time.deltaTime;
            else
            {
                Singleton<GlobalGameController>.Instance.CurrentPlayer.AddEnergy(2);
                secTimer = 0;
            }

            return false;
        });
    }

    void PinballPhysicalLogic_OnLandOnground(PinballPhysicalLogic pinball)
    {
        Explode(pinball);
    }

    void PinballPhysicalLogic_OnKnockDownZombie(PinballPhysicalLogic pinball, GameObject zombie, ref bool keepDefaultLogic)
    {
        Explode(pinball);
    }
}
