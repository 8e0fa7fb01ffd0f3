/*
 * Saves a hero from a fatal hit at most once per cooldown by freezing them in place. On enable it
 * puts a high-priority fatal-damage callback into the shared list. When that callback fires after
 * the cooldown, it starts a coroutine that makes the hero invulnerable, slows time, shows a line
 * of dialog and spawns a freezing nova. Raising the level lengthens the frozen duration; from
 * level 4 the cooldown is shorter, and from level 5 the nova deals damage.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

public class PassiveSkill_IceBlock : PassiveSkill
{
    private DamagableHeroLogic.BeforeSufferFatalDamageCallback beforeHeroSufferFatalDamageCallback;
    public GameObject fx_nova_prefab;
    private float lastTriggerTime;
    public float cooldown = 600f;
    public float effect_baseDuration = 6f;
    public float effect_durationIncrement = 3f;
    [Header("Lvl 4+ CD Reduction")]
    public float cooldownMultiplier = 0.5f;
    [Header("Lvl 5+ Nova Damage")]
    public bool enableNovaDamage;
    public float novaDamageMultiplier = 3f;
    
    /// <summary>
    /// For example, base 6 and increment 3 give 12 seconds at level 3.
    /// </summary>
    private float FrozenEffect_duration
    {
        get{ return  effect_baseDuration + (level - 1) * effect_durationIncrement;}
    }

    public override int Level
    {
        get
        {
            return base.Level;
        }
        set
        {
            base.Level = value;
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.chill, 30);
            Singleton<BattleEffectPool>.Instance.AddPooledList(BattleEffectName.frozen, 30);
            if(level >= 4){
                cooldown *= cooldownMultiplier;
            }
            if(level >= 5){
                enableNovaDamage = true;
            }
        }
    }

    private void Awake()
    {
        // Set far in the past so the first fatal hit always passes the cooldown check.
        lastTriggerTime = -99999f;
        // Built once here, so OnDisable removes the same instance that OnEnable added.
        this.beforeHeroSufferFatalDamageCallback = new DamagableHeroLogic.BeforeSufferFatalDamageCallback
        {
            priority = DamagableHeroLogic.FatalDamagePriority_High,
            callback = new DamagableHeroLogic.BeforeSufferFatalDamageDelegate(this.DamagableHeroLogic_BeforeHeroSufferFatalDamage)
        };
    }

    private void OnEnable()
    {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Add(beforeHeroSufferFatalDamageCallback);
    }

    private void OnDisable()
    {
        DamagableHeroLogic.BeforeHeroSufferFatalDamageCallbackList.Remove(beforeHeroSufferFatalDamageCallback);
    }

    private bool DamagableHeroLogic_BeforeHeroSufferFatalDamage(Hero _hero, GameObject killer)
    {
        // Returns true only when the cooldown has elapsed and the save starts; Time.time is scaled
        // game time.
        if (Time.time - lastTriggerTime > cooldown)
        {
            lastTriggerTime = Time.time;
            // Run on the battle controller rather than this component, so disabling the skill does
            // not cut a save short.
            SingleInstance<BattleController>.Instance.StartCoroutine(MainCoroutine(_hero));
            return true;
        }
        return false;
    }

    private IEnumerator MainCoroutine(Hero _hero)
    {
        ExecuteEvents.Execute<IInvulnerable>(_hero.MyGameObject, null,
        (x, y) => x.EnterInvulnerable(FrozenEffect_duration));

        SingleInstance<PinballUtility>.Instance.SlowMotionInstant(0.1f, 10f);

        for(int i = 0; i<Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Count; i++){
            Hero heroSef = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros[i];
            // Shows the dialog on the icon at the owner's position in the hero sequence; owner
            // must be a Hero for this cast.
            if(heroSef.ID == ((Hero)owner).ID){
                Singleton<DialogManager>.Instance.HeroIconFastDialog(i, Singleton<TextDatabase>.Instance.gameplayData.TalentPassive_IceBlock_speaking, 0.2f, 999f);
            }
        }
        
        if (fx_nova_prefab != null)
        {
            GameObject fx = GameObject.Instantiate(fx_nova_prefab, _hero.MyGameObject.transform.position, fx_nova_prefab.transform.rotation);
            Nova eff = fx.GetComponentInChildren<Nova>();
            eff.effectName = BattleEffectName.frozen;
            eff.effectParam.SetDuration(FrozenEffect_duration);
            if(enableNovaDamage)
            {
                eff.canDealDamage = true;
                // For example, multiplier 3 with an attack of 40 gives 120.
                eff.damageData.damage = (int)(novaDamageMultiplier * owner.GetAttribute(CharacterAttributeName.Attack).CurrentValue);
            }
        }
        
        // Counted with unscaled time, so the wait lasts two real seconds despite the slow motion
        // started above.
        float timer = 2.0f;
        yield return new WaitUntil(delegate
        {
            if (timer > 0)
            {
                timer -= Time.unscaledDeltaTime;
                return false;
            }
            return true;
        });

        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        yield break;
    }
}
