/*
 * Stores a unit's hit points and runs its death and disappearance sequence, HP bar and particle
 * effects. OnDeath marks every IActive on the object inactive, flags death, starts a timed
 * coroutine, raises the static die event and then the instance delegate, and spawns the death
 * effect. When the coroutine ends it sends OnDisappear to every IDeath handler on the object, and
 * this class's own handler raises the static disappear event. Disabling the object clears the
 * instance delegates and stops the coroutine, which cancels a pending disappearance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DamagableLogic : MonoBehaviour, IBallHit, IOnAppyDamage, IDamagable, IHealth, IDeath, ILevelID, IActive, IRevive, IUnitSpaceType
{
  /// <summary>
  /// The last max applied through MaxHP, so raising the max adds only the increase to current HP.
  /// It starts at 0.
  /// </summary>
  protected int prevMaxHitPoint;

  public int hitPoint = 10;

  public int maxHitPoint = 10;

  [Range(0.0f, 1f), Tooltip("When setting MaxHp, hitPoint = maxHitPoint x maxHpMultiplier")]
  public float maxHpMultiplier = 1f;

  [Range(-1f, 1f)]
  public float lockHealthThreshold = -1;

  protected bool isDead;

  protected int deadWay = 0;

  protected bool randomDeadWay = true;

  [Tooltip("Overall control of whether this damagable object is damgable")]
  public bool isDamagable = true;

  public bool canBeDamagedByZombies;

  public bool canBeDamagedByBall;

  public UnitSpaceType unitSpaceType = UnitSpaceType.ground;

  public bool useObjectrPool = false;

  public bool doShowDamage = true;

  public bool doShowDamagedEffect = true;

  [Tooltip("If this damagable object count combo when hit by ball")]
  public bool doCountCombo = false;

  /// <summary>
  /// Indicator of whether the damage logic need to spawn the particle once the damage is applied.
  /// For example, the fx_damaged_field will not be spawned when calling 'OnApplyDamage'
  /// set this switch to true to enable the spawn of fx_damaged
  /// </summary>
  public bool spawnFX_Damaged_ParamOnce;

  protected bool didSpawnFX_Damage_Param;

  /// <summary>
  /// fx of damaged.
  /// It's not a fixed position because it's attached to the object's child gameobject.
  /// </summary>
  public SpawnParticleParam fx_damaged_param;

  /// <summary>
  /// fx of death
  /// </summary>
  public SpawnParticleParam fx_death_param;

  /// <summary>
  /// par of disappear
  /// </summary>
  public SpawnParticleParam fx_disappear_param;

  [Serializable]
  public struct SpawnParticleParam
  {
    public GameObject fx_prefab;
    public Vector3 fx_pos_offset;
    public bool usePool;
  }

  protected AudioSource m_Audio;

  protected ThemeSource themeSource;

  [Tooltip("If this object disapear after death")]
  public bool disappearOnDeath = true;

  [Tooltip("Time between death and disappear")]
  public float disappearTime = 3;
  /// <summary>
  /// Reset from disappearTime each time the object is enabled and read by the death coroutine.
  /// </summary>
  protected float currntDisappearTime;

  public Renderer[] m_Renderers;

  public Transform headTransform;

  public bool showHPBar;

  /// <summary>
  /// Show hp bar when this object is activated
  /// </summary>
  public bool showHpBarOnActive = true;

  public float hpBarDepth = 0;

  public float hpBarHeight = 1f;

  [Tooltip("Change the width of hp bar")]
  public float hpBarWidthMultiplier = 1.0f;

  public bool hpBarFollowObject = true;

  public GameObject hpBarPrefab;

  protected UIBar hpBarInstance;

  /// <summary>
  /// Position under world ui panel
  /// </summary>
  protected Vector3 HpBarPosition
  {
    get
    {
      Vector3 top = this.TopPosition;
      top.y += hpBarHeight;
      return top;
    }
  }

  public AudioClip[] audio_OnDeath;

  public delegate void DamagableEvent(DamagableLogic sender);

  public static event DamagableEvent OnDamagableObjectDie;

  public static event DamagableEvent OnDamagableObjectDisappear;

  public Action<DamagableLogic> delegateOnDeath;

  public Action<DamagableLogic, CalculatedDamageData> delegateOnDamaged;

  /// <summary>
  /// With a head transform this keeps the object's x and z but uses the head's y. Without one it
  /// lifts the position by lossyScale.y, e.g. (0,0,0) with scale y 2 gives (0,2,0).
  /// </summary>
  public Vector3 TopPosition
  {
    get
    {
      if (this.headTransform != null)
      {
        Vector3 temp = transform.position;
        temp.y = this.headTransform.transform.position.y;
        return temp;
      }
      else
        return this.transform.position + Vector3.up * this.transform.lossyScale.y;
    }
  }

  /// <summary>
  /// Last attack damage source. (GameObject)
  /// </summary>
  public GameObject LastFatalDamageSource
  {
    get;
    set;
  }

  protected bool isActivated;

  protected virtual void OnEnable()
  {
    currntDisappearTime = this.disappearTime;
  }

  protected virtual void OnDisable()
  {
    delegateOnDeath = null;
    delegateOnDamaged = null;
    this.StopAllCoroutines();
  }

  public virtual void Awake()
  {
    m_Audio = GetComponent<AudioSource>();
    themeSource = GetComponentInChildren<ThemeSource>();
    // Because prevMaxHitPoint starts at 0, the whole max is added to hitPoint and then capped.
    // Example: hp 10, max 10, multiplier 1 gives 20, capped to 10; with multiplier 0.5 it is
    // capped to 5.
    MaxHP = maxHitPoint;

    // Only when some component on the object handles IEffectable, and only if no renderers were
    // assigned, is the list taken from EffectableObject.tintRenderers.
    if (ExecuteEvents.CanHandleEvent<IEffectable>(gameObject))
    {
      if (m_Renderers == null || m_Renderers.Length == 0)
      {
        m_Renderers = GetComponent<EffectableObject>().tintRenderers;
      }
    }
  }

  protected virtual void Start()
  {
  }

  protected virtual bool CheckDeathCondition()
  {
    return this.hitPoint <= 0;
  }

  /// <summary>
  /// Creates the bar once, when a prefab is set. It is reparented to the world UI panel keeping its
  /// world pose, placed again at top + height minus depth along z, stretched in x by
  /// hpBarWidthMultiplier, and bound to this object through Init.
  /// </summary>
  protected virtual void SpawnHpBar()
  {
    if (this.hpBarInstance == null && this.hpBarPrefab != null)
    {
      GameObject hpBarInst = GameObject.Instantiate(hpBarPrefab, this.TopPosition + Vector3.up * this.hpBarHeight - Vector3.forward * this.hpBarDepth, Quaternion.identity);
      if (hpBarInst != null)
        this.hpBarInstance = hpBarInst.GetComponent<UIBar>();

      if (this.hpBarInstance != null)
      {
        this.hpBarInstance.transform.SetParent(SingleInstance<WorldUILogic>.Instance.UIPanel, true);
        this.hpBarInstance.transform.position = this.TopPosition + Vector3.up * this.hpBarHeight - Vector3.forward * this.hpBarDepth;
        Vector3 scale = Vector3.one;
        scale.x *= hpBarWidthMultiplier;
        this.hpBarInstance.transform.localScale = scale;
        this.hpBarInstance.GetComponent<DamagableObjectHPBar>().Init(this);
      }
    }
  }

  public virtual void ShowHpBar()
  {
    if (this.hpBarInstance != null)
    {
      this.hpBarInstance.gameObject.SetActive(true);
    }
  }

  public virtual void HideHpBar()
  {
    if (this.hpBarInstance != null)
    {
      this.hpBarInstance.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Returns null when there is no prefab. Otherwise the effect is spawned from the battle pool or
  /// instantiated at the object's position plus the offset, uses the prefab's own rotation, and
  /// gets the theme applied.
  /// </summary>
  protected virtual GameObject SpawnParticle(SpawnParticleParam param)
  {
    if (param.fx_prefab == null)
      return null;

    if (param.usePool)
    {
      return applyTheme(SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(param.fx_prefab, this.transform.position + param.fx_pos_offset, param.fx_prefab.transform.rotation));
    }
    else
    {
      return applyTheme(GameObject.Instantiate(param.fx_prefab, this.transform.position + param.fx_pos_offset, param.fx_prefab.transform.rotation));
    }
  }

  /// <summary>
  /// Uses the first ThemeReplacer found in the spawned object's hierarchy and gives it this
  /// object's theme material; without a ThemeSource the object is returned unchanged.
  /// </summary>
  protected GameObject applyTheme(GameObject temp)
  {
    if (themeSource != null)
    {
      ThemeReplacer replacer = temp.GetComponentInChildren<ThemeReplacer>();
      if (replacer != null)
      {
        replacer.replaceMaterial(themeSource.getMaterial());
      }
    }
    return temp;
  }

  public virtual void SetActive(bool active)
  {
    isActivated = active;
  }

  public bool IsActivated
  {
    get
    {
      return isActivated;
    }
  }

  public int LevelID
  {
    get;
    set;
  }

  /// <summary>
  /// Event from IBallHit
  /// </summary>
  public virtual void OnBallHit(Collider ball, Vector3 position)
  {
    // A combo counts only for colliders tagged as the player, and only when doCountCombo is on.
    if (doCountCombo)
    {
      if (ball.gameObject.CompareTag(GlobalSettings.tag_player))
      {
        SingleInstance<BattleController>.Instance.comboManager.AddCombo();
      }
    }
  }

  public bool IsDead
  {
    get
    {
      return isDead;
    }
    set
    {
      isDead = value;
    }
  }

  /// <summary>
  /// Setting 0 makes the max equal to current HP. Otherwise an increase is added to current HP, and
  /// the result is capped at max × multiplier. Example: prev 10, hp 6, new 15 gives hp 11, under
  /// the cap of 15. A decrease to 8 leaves hp 6, since only a positive difference is added.
  /// </summary>
  public int MaxHP
  {
    get
    {
      return maxHitPoint;
    }
    set
    {
      if (value == 0)
        maxHitPoint = hitPoint;
      else
      {
        maxHitPoint = value;

        int dc = maxHitPoint - prevMaxHitPoint;
        if (dc > 0)
        {
          hitPoint += dc;
        }

        hitPoint = Mathf.Min(hitPoint, (int)(maxHitPoint * maxHpMultiplier));
        prevMaxHitPoint = maxHitPoint;
      }
    }
  }

  /// <summary>
  /// The setter writes hitPoint with no clamp to the max or the multiplier.
  /// </summary>
  public int CurrentHP
  {
    get
    {
      return hitPoint;
    }
    set
    {
      this.hitPoint = value;
    }
  }

  /// <summary>
  /// Ignored once dead. Healing is capped by the multiplier, e.g. max 10 with multiplier 0.8 stops
  /// at 8.
  /// </summary>
  public virtual void OnHealed(int amount)
  {
    if (isDead)
      return;
    hitPoint += amount;
    hitPoint = Mathf.Min(hitPoint, (int)(maxHitPoint * maxHpMultiplier));
  }

  /// <summary>
  /// Set a new current hitpoint for the object.
  /// </summary>
  /// <param name="reviveHPMultiplier">Multiplies the max hit point for the new current hitpoint</param>
  public virtual void Revive(float reviveHPMultiplier)
  {
    isDead = false;

    // Revive never lowers HP: with max 10 and multiplier 0.5, current -3 becomes 5 and current 7
    // stays 7. The maxHpMultiplier cap is not applied here.
    CurrentHP = Mathf.Max((int)(this.MaxHP * reviveHPMultiplier), CurrentHP);
  }

  public UnitSpaceType GetUnitSpaceType
  {
    get
    {
      return unitSpaceType;
    }
  }

  public bool IsDamagable { get { return isDamagable; } }

  public bool IsDamagableToPlayer
  {
    get
    {
      return canBeDamagedByBall;
    }
  }

  public bool IsDamagableToZombie
  {
    get
    {
      return canBeDamagedByZombies;
    }
  }

  /// <summary>
  /// Empty in this class, so damage has no effect unless a subclass overrides it.
  /// </summary>
  public virtual void OnApplyDamage(CalculatedDamageData damageData, bool showDamageFx = true)
  {
  }

  public virtual void OnDeath(int _deadWay = 0, bool random = true)
  {
    // Runs SetActive(false) on every IActive component on this GameObject, including this one and
    // any animation logic.
    ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(false));
    this.deadWay = _deadWay;
    this.randomDeadWay = random;

    isDead = true;
    // The coroutine is started before the events are raised; if a handler disables the object,
    // OnDisable stops it and the disappearance does not happen.
    this.StartCoroutine(OnDeathCoroutine());

    if (OnDamagableObjectDie != null)
      OnDamagableObjectDie(this);

    if (delegateOnDeath != null)
      delegateOnDeath(this);

    SpawnParticle(fx_death_param);
  }

  protected virtual IEnumerator OnDeathCoroutine()
  {
    // WaitForSeconds counts scaled time, so multiplying by timeScale keeps the real delay near
    // disappearTime. Example: 3 s at timeScale 0.5 waits 1.5 scaled seconds, which is 3 real
    // seconds.
    yield return new WaitForSeconds(currntDisappearTime * Time.timeScale);

    // Sent to every IDeath handler on the object, which includes this class's own OnDisappear.
    ExecuteEvents.Execute<IDeath>(gameObject, null, (x, y) => x.OnDisappear());
  }

  /// <summary>
  /// Deactivates the IActive components again and then raises the static disappear event.
  /// </summary>
  public virtual void OnDisappear()
  {
    ExecuteEvents.Execute<IActive>(gameObject, null, (x, y) => x.SetActive(false));

    if (OnDamagableObjectDisappear != null)
      OnDamagableObjectDisappear(this);
  }
}
