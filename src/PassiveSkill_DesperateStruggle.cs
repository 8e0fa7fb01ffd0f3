/*
 * Lets each hero survive one fatal blow. A prioritized callback catches the death, sets the hero
 * to 0 HP, makes them invulnerable and starts a countdown that ends with a maximum-damage kill.
 * During the countdown the game slows, hero switching and casting are locked, the icon greys and
 * shakes, and a world-space timer drains. From level 3 an explosion scaled by the owner's magic
 * hits the killer at once, and at level 5 stronger explosions hit random zombies at the end. A
 * finished stage ends any running struggle through exitDesperateStruggle without killing the hero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PassiveSkill_DesperateStruggle : PassiveSkill {
    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;
    /// <summary>
    /// A hero in this list has already been spared, so a second fatal hit on that hero makes the
    /// callback return false.
    /// </summary>
    protected List<Hero> heroesDeathPrevented = new List<Hero>();

    [Header("Level 1-5")]
    public EffectableObjectColorMod dieingColorMod;
    public float baseDuration;
    public float durationPerLevel;
    /// <summary>
    /// Set only in the Level setter as baseDuration + durationPerLevel * (level - 1). For example,
    /// a base of 5 and 1 per level give 7 at level 3.
    /// </summary>
    protected float calculatedDuration;

    [Header("Level 3-5")]
    public float baseExplosionDamageScale;
    public float explosionDamageScalePerLevel;
    protected float calculatedExplosionDamage {
        // Scales the owner's current magic, and is 0 below level 3. With a base of 1, 0.5 per
        // level and magic 40, level 4 gives (1 + 0.5) * 40 = 60.
        get { if (Level >= 3) return (baseExplosionDamageScale + explosionDamageScalePerLevel * (Level - 3)) * owner.GetAttribute(RPGAttributeType.magic).CurrentValue; else return 0f; }
    }
    public GameObject explosionPrefab;
    public LayerMask effectableLayer;
    public ExplosionParameter explosionData;
    public ExplosionPhysicsParameter explosionPhysicData;
    public BattleEffectName elementalEffect;
    public BattleEffect.BasicParam elementalEffectParam;
    public DamageCalculator.Param damageParam;

    [Header("Level 5")]
    public int additionalExplosionCount;
    public float additionalDamage;

    [Header("FX")]
    public GameObject deathmarkPrefab;
    private GameObject deathMarkInstance;
    public GameObject deathmarkTimerPrefab;
    private GameObject deathMarkTimerInstance;
    private Image deathmarkTimerImage;
    public Vector3 deathmarkOffset;
    public Vector3 deathmarkTimerOffset;
    public Vector3 smiteOffset;
    public float shakeMagnitude = 20;

    /// <summary>
    /// dieingHero, dieingHIcon and the timer instance are shared by the countdown coroutine and
    /// exitDesperateStruggle. A non-null dieingHero marks a struggle in progress.
    /// </summary>
    protected Hero dieingHero;
    protected UIHeroIconInBattle dieingHIcon;
    private Vector3 dieingHeroIconPosition;

    public override int Level {
        get {
            return base.Level;
        }

        set {
            base.Level = value;
            calculatedDuration = baseDuration + durationPerLevel * (value - 1);
        }
    }

    protected void createUIObject() {
        // The timer object is created once and then reactivated for later struggles.
        if (deathMarkTimerInstance != null) {
            deathMarkTimerInstance.SetActive(true);
        }
        else {
            // Parented to the world UI root while keeping its world position; it is then moved to
            // the hero plus deathmarkTimerOffset.
            deathMarkTimerInstance = Instantiate(deathmarkTimerPrefab,
                                                    SingleInstance<WorldUILogic>.Instance.transform,
                                                    true);

            deathMarkTimerInstance.transform.localScale = Vector3.one * .5f;
        }
        // The fill image comes from the timer's first child, and the countdown drains it.
        deathmarkTimerImage = deathMarkTimerInstance.transform.GetChild(0).GetComponent<Image>();
        deathMarkTimerInstance.transform.position = dieingHero.MyGameObject.transform.position + deathmarkTimerOffset;
    }

    private void smite(GameObject target) {
        var instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, target.transform.position + smiteOffset, Quaternion.identity);
        var explosion = instance.GetComponent<GenericBomb>();
        explosion.effectableLayer = effectableLayer;
        explosion.explosionData = explosionData;
        explosion.explosionPhysicData = explosionPhysicData;
        explosion.elementalEffect = elementalEffect;
        explosion.elementalEffectParam = elementalEffectParam;
        explosion.SetOwner(owner);
        explosion.damageParam = damageParam;
        explosion.damageParam.baseDamage = calculatedExplosionDamage;
        explosion.Explode(0f);
    }

    private void vengeance(GameObject target) {
        var instance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(explosionPrefab, target.transform.position + smiteOffset, Quaternion.identity);
        var explosion = instance.GetComponent<GenericBomb>();
        explosion.effectableLayer = effectableLayer;
        explosion.explosionData = explosionData;
        explosion.explosionPhysicData = explosionPhysicData;
        explosion.elementalEffect = elementalEffect;
        explosion.elementalEffectParam = elementalEffectParam;
        explosion.SetOwner(owner);
        explosion.damageParam = damageParam;
        // Same setup as smite, but the damage is raised by the additionalDamage fraction, so 60
        // with additionalDamage 0.5 becomes 90.
        explosion.damageParam.baseDamage = calculatedExplosionDamage + calculatedExplosionDamage * additionalDamage;
        explosion.Explode(0f);
    }

    private void Awake() {
        // Built once, so OnEnable and OnDisable add and remove the same callback object.
        beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback() {
            priority = DamagableHeroLogic.FatalDamagePriority_Mid,
            callback = new DamagableHeroLogic.BeforeSufferFatalDamageDelegate(beforeHeroSufferFatalDamage)
        };
    }

    private void OnEnable() {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(this.beforeHeroSufferFatalDamageCallback);
        BattleController.OnStageFinished += OnStageFinished;
    }

    private void OnDisable() {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(this.beforeHeroSufferFatalDamageCallback);
        BattleController.OnStageFinished -= OnStageFinished;
    }

    private void attachDeathMark(Hero h) {
        if (deathMarkTimerInstance != null) {
            deathMarkTimerInstance.SetActive(true);
        }
        else {
            deathMarkTimerInstance = Instantiate(deathmarkTimerPrefab);
        }
        deathMarkTimerInstance.transform.SetParent(h.MyGameObject.transform);
        deathMarkTimerInstance.transform.localPosition = deathmarkTimerOffset;
        ParticleSystem fire = deathMarkTimerInstance.GetComponentInChildren<ParticleSystem>();
        ParticleSystem.MainModule main = fire.main;
        main.startLifetime = calculatedDuration;
        main.startSpeed = 5f / calculatedDuration;
    }

    bool beforeHeroSufferFatalDamage(Hero hero, GameObject killer) {
        Debug.LogFormat("{0} enters Desperate Struggle", hero.Name);

        // Registering the hero before any other step is what limits the rescue to once per hero.
        if(!heroesDeathPrevented.Contains(hero)) {
            heroesDeathPrevented.Add(hero);
        }
        else {
            return false;
        }

        dieingHero = hero;
        DamagableHeroLogic dieingHeroDamagable = hero.MyGameObject.GetComponent<DamagableHeroLogic>();
        // HP is forced to 0 for the whole countdown; the real kill is sent at the end of
        // counterCoroutine.
        hero.MyHealth.CurrentHP = 0;
        // Invulnerability covers the slow-motion phase plus twice the countdown length.
        // ExitInvulnerable is still called explicitly when the countdown ends.
        dieingHeroDamagable.EnterInvulnerable(3f + calculatedDuration * 2);

        StartCoroutine(counterCoroutine());

        // The killer is smitten at once, but only from level 3 and only when the fatal damage came
        // from a known object.
        if (Level >= 3 && killer != null) {
            smite(killer);
        }
        // The muffled audio is set back to the Normal snapshot when the countdown ends or when
        // exitDesperateStruggle runs.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Muffle", new float[] { 1f }, 0f);
        return true;
    }

    IEnumerator counterCoroutine() {
        // Start effect
        dieingHero.MyGameObject.GetComponent<EffectableObject>().PushColorChange(dieingColorMod);
        SingleInstance<BattleController>.Instance.canSwitchHero = false;
        SingleInstance<BattleController>.Instance.canCastSkill = false;
        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(.15f, 3f);
        // Looks for the current hero's index in the hero sequence, which the dialog call needs,
        // and greys that hero's icon to 0.4.
        for (int i = 0; i < Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; ++i) {
            Hero hero = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
            if (hero.ID == Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero.ID) {
                Singleton<DialogManager>.Instance.HeroIconFastDialog(i, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_DesperateStruggle_speaking, 0.2f);
                dieingHIcon = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.GetHeroIconPair(hero.ID).icon;
                dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0.4f);
            }
        }

        // Waits out the 3-second slow-motion phase before the visible countdown starts.
        yield return new WaitForSeconds(3f);
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();

        createUIObject();
        dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0.7f);

        dieingHeroIconPosition = dieingHIcon.icon.transform.localPosition;

        // Runs once per frame until the duration is used up or the battle is over. With a 7 s
        // duration, the fill is 1 at the start and 0.5 when 3.5 s remain.
        float timer = calculatedDuration;
        int shakeFrequency = 0;
        while (timer > 0 && SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.battleOver) {
            timer -= Time.deltaTime;
            // On every other frame, the icon jumps to a new random offset within shakeMagnitude of
            // its saved position.
            if (shakeFrequency % 2 == 0) {
                dieingHIcon.icon.transform.localPosition = new Vector3(
                    (dieingHeroIconPosition.x - shakeMagnitude + Random.Range(0, shakeMagnitude * 2)),
                    (dieingHeroIconPosition.y - shakeMagnitude + Random.Range(0, shakeMagnitude * 2)),
                    0);
            }
            ++shakeFrequency;
            if (deathmarkTimerImage != null) {
                deathmarkTimerImage.fillAmount = timer / calculatedDuration;
            }
            yield return null;
        }
        // Once shaking stops, the icon goes back to its saved position.
        dieingHIcon.icon.transform.localPosition = dieingHeroIconPosition;

        //End the effect
        LevelLogic level = SingleInstance<BattleController>.Instance.CurrentStage;
        // Level here is the skill level; the lowercase local level is the current stage. Its
        // living zombies are picked at random, so one zombie can be hit more than once.
        if (Level >= 5) {
            GameObject target = null;
            for (int i = 0; i < additionalExplosionCount; ++i) {
                target = null;
                if (level.alivedZombies.Count > 0) {
                    target = level.alivedZombies[Random.Range(0, level.alivedZombies.Count)];
                }

                if (target != null) {
                    vengeance(target);
                }
            }
        }

        // Holds back the kill while a cinematic plays or the battle is not in the inStage state.
        yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InCinematic || SingleInstance<BattleController>.Instance.CurrentBattleState != BattleController.State.inStage);

        SingleInstance<BattleController>.Instance.canSwitchHero = true;
        SingleInstance<BattleController>.Instance.canCastSkill = true;
        dieingHero.MyGameObject.GetComponent<EffectableObject>().RemoveColorChange(dieingColorMod.name);
        // Invulnerability is lifted before the killing hit below is sent.
        dieingHero.MyGameObject.GetComponent<DamagableHeroLogic>().ExitInvulnerable();

        // actually kill the hero with maximum damage
        CalculatedDamageData damageData = CalculatedDamageData.Max;
        ExecuteEvents.Execute<IOnAppyDamage>(dieingHero.MyGameObject, null, (receiver, eventData) => {
            receiver.OnApplyDamage(damageData, true);
        });

        // The instance was made or reactivated by createUIObject earlier in this coroutine.
        deathMarkTimerInstance.SetActive(false);
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1f }, 0f);
        // Clearing dieingHero tells exitDesperateStruggle there is nothing left to undo.
        dieingHero = null;
    }

    public void exitDesperateStruggle() {
        if (dieingHero != null) {
            // Stops the countdown, so the hero is released with the greyscale cleared instead of
            // being killed.
            StopAllCoroutines();
            dieingHIcon.icon.transform.localPosition = dieingHeroIconPosition;
            dieingHIcon.icon.GetComponent<UIToggleImageGreyScale>().SetGreyScale(0);
            SingleInstance<BattleController>.Instance.canSwitchHero = true;
            SingleInstance<BattleController>.Instance.canCastSkill = true;
            dieingHero.MyGameObject.GetComponent<EffectableObject>().RemoveColorChange(dieingColorMod.name);
            dieingHero.MyGameObject.GetComponent<DamagableHeroLogic>().ExitInvulnerable();
            if (deathMarkTimerInstance != null) {
                deathMarkTimerInstance.SetActive(false);
            }
            dieingHero = null;
        }
        // The audio snapshot is reset even when no struggle was running.
        Singleton<AudioManager>.Instance.TransiteToSnapShots("Normal", new float[] { 1f }, 0f);
    }

    public void OnStageFinished(int stage) {
        exitDesperateStruggle();
    }
}
