/*
 * Saves a hero from a fatal hit once per cooldown. The hero becomes invulnerable for
 * invulnerableTime, time slows, the talent's own hero shows a line of dialog and a nova effect
 * spawns. After two real-time seconds the slow motion stops. The static triggeredGlobally flag is
 * shared by every instance, so no other IceBlock can start a save while one is running, and Start
 * and End both clear it. The coroutine runs on the BattleController, so it continues after the
 * handler returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_IceBlock : TalentPassive
{
    public static bool triggeredGlobally;
    // settings
    public float invulnerableTime = 8f;
    /// <summary>
    /// Cooldown in the same units as Time.time. The description divides it by 60 with integer
    /// division, so 600 shows as 10 and 90 shows as 1.
    /// </summary>
    public int cooldown = 600;
    // cache
    private GameObject fx_nova_prefab;
    public string fx_nova_prefabPath = "Prefabs/Particles/Particle_Nova";
    /// <summary>
    /// Starts far in the past so the first fatal hit always passes the cooldown check; Start resets
    /// it the same way.
    /// </summary>
    private float lastTriggerTime = -9999f;
    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;

    public TalentPassive_IceBlock(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out invulnerableTime))
        {
            invulnerableTime = 8f;
        }
        if (!Int32.TryParse(data.param_2, out cooldown))
        {
            cooldown = 600;
        }
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(Singleton<TextDatabase>.Instance.uielementDict[data.className + "_d"], invulnerableTime, cooldown / 60);
        }
        catch (FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(Hero hero)
    {
        if (isActivated)
        {
            return;
        }
        base.Start(hero);
        lastTriggerTime = -99999;
        triggeredGlobally = false;
        fx_nova_prefab = Resources.Load<GameObject>(fx_nova_prefabPath);
        beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback
        {
            priority = DamagableHeroLogic.FatalDamagePriority_High,
            callback = new DamagableHeroLogic.BeforeSufferFatalDamageDelegate(DamagableHeroLogic_BeforeHeroSufferFatalDamage)
        };
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(beforeHeroSufferFatalDamageCallback);
    }

    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(beforeHeroSufferFatalDamageCallback);
        fx_nova_prefab = null;
        triggeredGlobally = false;
    }



    private bool DamagableHeroLogic_BeforeHeroSufferFatalDamage(Hero _hero, GameObject killer)
    {
        if (triggeredGlobally)
        {
            return false;
        }
        // With cooldown 600, a save at time 100 blocks further saves until Time.time passes 700.
        if (Time.time - lastTriggerTime > cooldown)
        {
            lastTriggerTime = Time.time;
            triggeredGlobally = true;
            SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine(_hero));
            return true;
        }
        return false;
    }

    private IEnumerator MainCoroutine(Hero _hero)
    {
        ExecuteEvents.Execute<IInvulnerable>(_hero.MyGameObject, null, (x, y) => x.EnterInvulnerable(invulnerableTime));
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 10);

        for (int i = 0; i < GlobalGameController.Instance.CurrentPlayer.heroSequence.heros.Count; i++)
        {
            Hero hero = GlobalGameController.Instance.CurrentPlayer.heroSequence.heros[i];
            // Only the hero whose ID matches the talent's hero_id gets the dialog, addressed by
            // its index in the sequence.
            if (hero.ID == data.hero_id)
            {
                Singleton<DialogManager>.Instance.HeroIconFastDialog(i, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_IceBlock_speaking, 0.2f, 999);
            }
        }
        if (fx_nova_prefab != null)
        {
            GameObject.Instantiate(fx_nova_prefab, _hero.MyGameObject.transform.position, fx_nova_prefab.transform.rotation);
        }
        // The countdown uses unscaled delta time, so the two seconds are real time and are not
        // stretched by the slow motion started above.
        float timer = 2;
        yield return new WaitUntil(() =>
        {
            if (timer > 0f)
            {
                timer -= Time.unscaledDeltaTime;
                return false;
            }
            return true;
        });
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        triggeredGlobally = false;
        yield break;
    }
}
