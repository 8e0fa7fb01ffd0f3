/*
 * Runs a repeating blizzard. After an initial delay, it shows a blizzard effect over the current
 * stage and chills every living zombie. It also chills any zombie activated while the blizzard
 * lasts, then hides the effect and waits for the interval before repeating. Start loads the prefab
 * and launches the loop on the BattleController. End clears this class's own isActivated flag,
 * stops the loop and hides the effect, and unsubscribes the activation handler. Chill strength
 * and duration are fixed in the constructor from the parsed settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class TalentPassive_Blizzard : TalentPassive
{
    //setting
    private float blizzardInterval = 20f;
    private float blizzardMovementSpeedMultiplier = 0.3f;
    private float initBlizzardDelay = 10f;
    private float blizzardDuration = 6f;
    private BattleEffect.BasicParam chillParam;

    // cache
    private GameObject blizzardPrefab;
    private GameObject blizzardInstance;
    private string blizzardPrefab_path = "Prefabs/Particles/Particle_Blizzard";
    /// <summary>
    /// Declared here, so this class's Start, End and loop read this field rather than the inherited
    /// one. It becomes true only when the coroutine begins.
    /// </summary>
    private bool isActivated;
    private Coroutine blizzardCoroutine;

    public TalentPassive_Blizzard(Talent.SerializedData _data)
    {
        data = _data;
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out blizzardInterval)) blizzardInterval = 20f;
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out blizzardDuration)) blizzardDuration = 6f;
        if (!float.TryParse(data.param_3, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out blizzardMovementSpeedMultiplier)) blizzardMovementSpeedMultiplier = 0.3f;
        // Set once from the parsed values. A multiplier of 0.3 chills to 0.3 for blizzardDuration,
        // and the description shows it as 30.
        chillParam.initDegree = blizzardMovementSpeedMultiplier;
        chillParam.duration = blizzardDuration;
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), blizzardInterval, blizzardDuration, blizzardMovementSpeedMultiplier * 100);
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
        blizzardPrefab = Resources.Load<GameObject>(blizzardPrefab_path);
        blizzardCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(BlizzardCoroutine());
    }

    private IEnumerator BlizzardCoroutine()
    {
        isActivated = true;
        yield return new WaitForSeconds(initBlizzardDelay);
        while (isActivated)
        {
            if (blizzardPrefab != null && blizzardInstance == null)
            {
                blizzardInstance = GameObject.Instantiate(blizzardPrefab);
            }
            if (blizzardInstance != null)
            {
                // The prefab's own position is used as an offset from the current stage, so the
                // blizzard appears relative to whichever stage is active.
                blizzardInstance.transform.position = blizzardPrefab.transform.position + SingleInstance<BattleController>.Instance.CurrentStage.transform.position;
                blizzardInstance.SetActive(true);
            }
            foreach (GameObject go in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
            {
                AddChillEffect(go);
            }
            // The handler is subscribed only for the blizzard's duration, so zombies activated
            // between blizzards are not chilled.
            ZombieLogic.OnZombieActivated += ZombieLogic_OnZombieActivated;
            yield return new WaitForSeconds(blizzardDuration);
            if (blizzardInstance != null)
            {
                blizzardInstance.SetActive(false);
            }
            ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
            // One cycle takes blizzardDuration plus blizzardInterval, for example 6 + 20 = 26
            // seconds. End stops the loop at once.
            yield return new WaitForSeconds(blizzardInterval);
        }
    }

    private void ZombieLogic_OnZombieActivated(ZombieLogic zombie)
    {
        AddChillEffect(zombie.gameObject);
    }

    private void AddChillEffect(GameObject zombie)
    {
        BattleEffect chillEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.chill, chillParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
        if (chillEffect != null)
        {
            ExecuteEvents.Execute<IEffectable>(zombie, null, (x, y) => x.Add(chillEffect));
        }
    }


    public override void End(Hero hero)
    {
        if (!isActivated)
        {
            return;
        }
        base.End(hero);
        isActivated = false;
        if (blizzardCoroutine != null)
        {
            SingleInstance<BattleController>.Instance.StopCoroutine(blizzardCoroutine);
            blizzardCoroutine = null;
        }
        if (blizzardInstance != null)
        {
            blizzardInstance.SetActive(false);
        }
        blizzardPrefab = null;
        ZombieLogic.OnZombieActivated -= ZombieLogic_OnZombieActivated;
    }
}
