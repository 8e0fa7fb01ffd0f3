/*
 * Applies chill to what the ball hits and, from Level 3, to enemies touching an enlarged trigger
 * shell around it. The Level setter derives the chill duration, the slow degree and the feature
 * flags that HitTarget and OnTriggerEnter pass to pooled chill effects. A direct hit adds a stack
 * to a chilled target, may enable extra element damage on a frozen one, and adds a fresh chill to
 * a clean one; the shell only adds fresh chill. While enabled, the ball carries an ice tint that
 * is pushed as a colour change and removed by name on disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BallModifier_Chill : BallModifier {
    [Header ("Chill")]
    public float chillEffect_baseDuration = 6;
    public float chillEffect_durationIncrementPerLevel = 2;
    public float chillEffect_baseSlow = 0.5f;
    public float chillEffect_slowIncrementPerLevel = -0.05f;
    public int chillEffect_maxStackLevel = 2;
    public bool canClearNegativeGroundSurface;
    public GameObject fx_frozen_Instance;
    private Vector3 fx_frozen_initScale;
    public bool canFreeze;

    [Header("Lvl 3+ Large shell")]
    public bool hasShell;
    public float baseShellRadius = 1.5f;
    public float shellRadiusGrowth = 0.5f;
    SphereCollider shellCollider;
    /// <summary>
    /// 1 below Level 3; with the defaults, Level 3 gives 1.5 and Level 5 gives 1.5 + 2 × 0.5 = 2.5.
    /// </summary>
    private float ShellRadius => level < 3 ? 1f : baseShellRadius + (level - 3f) * shellRadiusGrowth;

    [Header("Lvl 5+ Append damage")]
    public bool canAppendElementDamage;

    BattleEffect.BasicParam chillEffectParam;

    public static AudioClip sfx_oozeRemoval;

    Color iceBallTintColor = new Color(40 / 255f, 186 / 255f, 219 / 255f);
    EffectableObjectColorMod colorMod;

    public override int Level {
        get { return base.Level;}
        set {
            base.Level = value;
            // E.g. Level 3 with the defaults gives duration 6 + 2 × 2 = 10 and degree 0.5 + 2 ×
            // -0.05 = 0.4. hasShell follows the level in both directions, while
            // canAppendElementDamage is only ever switched on here.
            chillEffectParam.duration = chillEffect_baseDuration + (level - 1) * chillEffect_durationIncrementPerLevel;
            chillEffectParam.initDegree = chillEffect_baseSlow + (level - 1) * chillEffect_slowIncrementPerLevel;
            if (level >= 3) { hasShell = true; } else { hasShell = false; }
            if (level >= 5) { canAppendElementDamage = true; }
        }
    }

    protected override void Awake () {
        base.Awake ();
        colorMod = new EffectableObjectColorMod ("BallModFreeze", false, Color.white, true, iceBallTintColor);
        // Holds base values only; the Level setter overwrites duration and degree, so assigning
        // Level before Awake would have those values reset to base here.
        chillEffectParam = new BattleEffect.BasicParam (chillEffect_baseDuration, chillEffect_baseSlow, false);
        // Reserves 30 pooled chill effects and 30 pooled frozen effects.
        Singleton<BattleEffectPool>.Instance.AddPooledList (BattleEffectName.chill, 30);
        Singleton<BattleEffectPool>.Instance.AddPooledList (BattleEffectName.frozen, 30);

        shellCollider = GetComponent<SphereCollider>();
        if (fx_frozen_Instance != null) { fx_frozen_initScale = fx_frozen_Instance.transform.localScale; }
    }

    protected override void OnEnable () {
        base.OnEnable ();
        // Loaded once into a static field that every instance shares.
        if (sfx_oozeRemoval == null) { sfx_oozeRemoval = Resources.Load<AudioClip> ("Audio/sfx_oozeRemoval"); }

        // The frozen FX and the collider follow ShellRadius at each enable; the collider is only
        // switched on here, never off, but OnTriggerEnter also checks hasShell.
        if (fx_frozen_Instance != null) { fx_frozen_Instance.transform.localScale = fx_frozen_initScale * ShellRadius * 1.5f; }
        shellCollider.radius = ShellRadius;
        if (hasShell) { shellCollider.enabled = true; }

        ExecuteEvents.Execute<IChangeColorMod> (pinballGameLogic.gameObject, null, (x, y) => { x.PushColorChange (colorMod); });
    }

    protected override void OnDisable () {
        base.OnDisable ();
        if (pinballGameLogic != null) {
            ExecuteEvents.Execute<IChangeColorMod> (pinballGameLogic.gameObject, null, (x, y) => { x.RemoveColorChange (colorMod.name); });
        }
    }

    public override void HitTarget (GameObject target) {
        base.HitTarget (target);

        if (CustomMethods.HasLayer (target, hitLayer)) {
            /// if it is negative object then clear the ooze
            if (canClearNegativeGroundSurface && CustomMethods.HasLayer (target, GlobalSettings.groundSurfaceLayer) && target.CompareTag (GlobalSettings.tag_zombie)) {
                // Ooze is a zombie-tagged object on the ground-surface layer; it is deactivated
                // through IActive and the removal sound plays on the environment audio source.
                ExecuteEvents.Execute<IActive> (target, null, (x, y) => x.SetActive (false));
                AudioManager.PlayAudio (Singleton<AudioManager>.Instance.audioSource_Env, sfx_oozeRemoval);
            }

            // Only objects that handle IEffectable can take chill.
            if (!ExecuteEvents.CanHandleEvent<IEffectable>(target)) {
                return;
            }

            /// handles the ball hit modifier flags
            bool doAdd = true;
            // Unless ignoreNormalBounceBallHitModifier is set, a target that handles IBallHit
            // needs a NormalBounceLogic that accepts this ball's collider and position; without
            // one, no effect is added.
            if (!ignoreNormalBounceBallHitModifier && ExecuteEvents.CanHandleEvent<IBallHit> (target)) {
                NormalBounceLogic nbLogic = target.GetComponent<NormalBounceLogic>();
                if (nbLogic == null || !nbLogic.CheckBallHitModifier (pinballGameLogic.GetComponent<Collider> (), pinballGameLogic.transform.position)) {
                    doAdd = false;
                }
            }

            /// if flag is true, allows to add effect
            if (doAdd) {
                IEffectable target_EC = target.GetComponent<IEffectable>();

                // Frozen takes priority over chilled: a frozen target gets no new chill, only the
                // append-damage flag when canAppendElementDamage is set.
                if (target_EC.ContainsEffect (BattleEffectName.frozen)) {
                    ///apply instantaneous ice damage
                    if (canAppendElementDamage) {
                        BattleEffectFrozen effect = (BattleEffectFrozen) target_EC.GetEffect (BattleEffectName.frozen);
                        effect.doAppendElementDamageOnHit = true;
                    }
                }
                else if (target_EC.ContainsEffect (BattleEffectName.chill)) {
                    ///add stack
                    BattleEffectChill chillEffect = (BattleEffectChill)target_EC.GetEffect (BattleEffectName.chill);
                    chillEffect.AddStack (1);
                }
                else {
                    // The pool can return null, in which case the hit applies nothing.
                    BattleEffectChill activeEffect = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.chill, owner);
                    if (activeEffect != null) {
                        activeEffect.param = chillEffectParam;
                        activeEffect.MaxStackLevel = chillEffect_maxStackLevel;
                        if (canFreeze) {
                            activeEffect.canUpgradeToFreeze = true;
                        }

                        target_EC.Add (activeEffect);
                    }
                }
            }
        }
    }

    private void OnTriggerEnter (Collider col) {
        // The shell only starts a fresh chill on enemy-layer objects; targets already chilled or
        // frozen get no extra stack, unlike with a direct hit.
        if (hasShell) {
            if (!CustomMethods.HasLayer (col.gameObject, GlobalSettings.enemyLayer)) { return; }
            IEffectable target_EC = col.GetComponent<IEffectable>();

            if (target_EC == null) { return; }///return, if there's no effectable controller

            if (target_EC.ContainsEffect (BattleEffectName.frozen) || target_EC.ContainsEffect (BattleEffectName.chill)) {
                ///skip the rest of functions: already chill or frozen
                return;
            }

            BattleEffectChill activeEffect = (BattleEffectChill)Singleton<BattleEffectPool>.Instance.Get (BattleEffectName.chill, owner);
            if (activeEffect != null) {
                activeEffect.param = chillEffectParam;
                activeEffect.MaxStackLevel = chillEffect_maxStackLevel;
                if (canFreeze) {
                    activeEffect.canUpgradeToFreeze = true;
                }

                target_EC.Add (activeEffect);
            }
        }
    }
}
