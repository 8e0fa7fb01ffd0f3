/*
 * Drives one slash attack. Init sets the owner, direction, element multiplier and burn settings,
 * then plays an arc animation and sizes the slash particles by Level. Hits arrive through
 * OnSubTriggerEnter from child triggers; each enemy hit is damaged and knocked into heavy hit
 * recovery, and can also be burned and pushed along the slash direction. Level must be assigned
 * before Init because both the clip and the particle size read it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FireSlash : MonoBehaviour, ILevelable, IHasOwner<Character>, ISubTriggerOwner
{
    [Header("Push zombies")]
    public bool doPushZombies = false;
    public float basePushForce = 1000000;
    public float pushForceIncrementPerLevel = 300000;
    float PushForce
    {
        get
        {
            // Level 1 gives the base 1,000,000, and each further level adds 300,000, so level 3
            // pushes with 1,600,000.
            return basePushForce + (Level - 1) * pushForceIncrementPerLevel;
        }
    }
    public float faintTime = 1;
    [Header("Burn Effect")]
    public bool doAddBurnEffect = false;
    private BattleEffect.BasicParam burn_effect_param;

    public ParticleSystem fx_slash;

    public DamageCalculator.Param damageParam;

    private Character owner;

    Animator anim;

    string anim_clip
    {
        get
        {
            // Levels up to 3 use the 120 clip, level 4 uses the 150 clip and anything higher uses
            // the 180 clip.
            if (Level <= 3)
            {
                return "Slash_120";
            }
            else if (Level <= 4)
            {
                return "Slash_150";
            }
            else
            {
                return "Slash_180";
            }
        }
    }

    Vector3 direction;

    void Awake()
    {
        heap = new Collider[10];
        anim = GetComponent<Animator>();
    }

    public void Init(Character _owner, Vector3 _direction, float elementAttackMultiplier, bool canBurnZombies, BattleEffect.BasicParam _burn_effect_param)
    {
        SetOwner(_owner);
        burn_effect_param = _burn_effect_param;
        direction = _direction;
        damageParam.elementMultiplier = elementAttackMultiplier;
        // Normalized time 0 restarts the clip from its beginning even if the same state is already
        // playing.
        anim.Play(anim_clip, -1, 0);
        doAddBurnEffect = canBurnZombies;
        var main = fx_slash.main;
        // Particle size follows Level but stays within 2 to 4.5; level 1 gives 2 and level 5 gives
        // 4.5.
        main.startSizeMultiplier = Mathf.Clamp(Level, 2, 4.5f);
    }

    Collider[] heap;

    #region ISubTrigger下的检测触发函数
    public void OnSubTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, GlobalSettings.enemyLayer))
        {
            Character rival = null;
            var att_holder = other.gameObject.GetComponent<IAttributeContainerReference<Character>>();
            // Targets without an attribute container are damaged with a null rival.
            if (att_holder != null)
                rival = att_holder.GetClassInstance();
            var damageData = DamageCalculator.Calculate(owner, rival, 1, this.gameObject, damageParam);
            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damageData, true));


            ExecuteEvents.Execute<IFaintable>(other.gameObject, null, (x, y) => x.EnterHitRecovery(faintTime, HitDegree.heavy, HitAnimWay.longer, true));
            if (doAddBurnEffect)
            {
                // A fresh burn is taken from the pool for every enemy hit.
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.burn, burn_effect_param, owner);
                ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(effect));
            }
            if (doPushZombies)
            {
                var rigidbody = other.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    rigidbody.AddForce(direction * PushForce);
                }
            }
        }
    }
    #endregion

    public void OnSubTriggerExit(Collider other)
    {

    }

    public int Level { get; set; }

    public int MaxLevel
    {
        get { return 5; }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }
}
