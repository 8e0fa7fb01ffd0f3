/*
 * Applies an electric shock to a target: Start asks the target to faint, plays the paralysis
 * animation only if the faint took hold, unequips everything, and appends a shock material to each
 * tint renderer. Update counts the timer down and calls Die, which trims the renderers back to
 * their first material. The prefab and material are loaded once into static fields shared by every
 * instance, until ClearReference clears them. AddStack only refreshes an effect whose timer is
 * still running.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectShock : BattleEffect
{
    private static GameObject fx_shock_prefab;
    private static string fx_shock_path = GlobalGameAssetManager.GetResourcePath("Particle_Electrical_Shock", PrefabsGenre.Particles);
    private GameObject particle_shock_instance;
    public Vector3 particle_shock_pos_offset = new Vector3(0, 1, 0);

    private static Material fx_shock_mat;
    private EffectableObject effectableObject;
    private Vector2 shock_effect_mat_offset;

    public const string kw_appendDamage = "effect_shock_appendDamage";
    /// <summary>
    /// Share of the target's current HP used as the base of the optional extra damage worked out at
    /// the end of Start.
    /// </summary>
    float damageMultiplier = 0.05f;
    /// <summary>
    /// One damage record per effect instance; its damage value is overwritten each time Start
    /// applies the extra damage.
    /// </summary>
    CalculatedDamageData damageData = CalculatedDamageData.One;

    public BattleEffectShock(Character _sender) : base()
    {
        genes = BattleEffectGenre.faint;
        attribute.name = BattleEffectName.shock;
        attribute.element = ElementType.Electricity;
        
        sender = _sender;
        isStackable = true;
        dieOnTargetDeath = true;

        // Static cache: only the first instance constructed loads from Resources, and later ones
        // reuse the result until ClearReference nulls both fields.
        if (fx_shock_prefab == null)
        {
            fx_shock_prefab = Resources.Load<GameObject>(fx_shock_path);
        }

        if (fx_shock_mat == null)
        {
            fx_shock_mat = Resources.Load<Material>("Materials/effect_shock_mat");
        }
    }

    public override void ClearReference()
    {
        fx_shock_prefab = null;
        fx_shock_mat = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        timer = Duration;

        if (target != null)
        {
            // from IFaintable
            IFaintable fa = target.GetComponent<IFaintable>();

            // Stays false when the target has no IFaintable or refuses the faint, so the paralysis
            // animation plays only when the faint actually took effect.
            bool enterFaint = false;

            if (fa != null)
            {
                ExecuteEvents.Execute<IFaintable>(target, null, (x,y) =>
                {
                    enterFaint = x.EnterFaint(Duration);
                });
            }

            if(enterFaint)
            {
                ExecuteEvents.Execute<CharacterAnim>(target, null, (x, y) =>
                {
                    x.OnAnimFaint(FaintAnimWay.paralysis);
                });
            }
            ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x,y) =>
            {
                x.UnequipAll();
            });

            effectableObject = target.GetComponent<EffectableObject>();
            if (effectableObject != null)
            {
                // Each tint renderer is rebuilt to exactly two shared materials, its first plus
                // the shock material, so any further materials are dropped; Die later cuts it back
                // to the first one.
                for (int i = 0; i < effectableObject.tintRenderers.Length; ++i)
                {
                    Renderer renderer = effectableObject.tintRenderers[i];
                    renderer.sharedMaterials = new Material[]
                    {
                        renderer.sharedMaterials[0]
                        ,
                        fx_shock_mat
                    };
                }
            }
        }
        else
        {
           Die();
        }

        // A zero or negative duration ends the effect right after its setup.
        if (Duration <= 0)
        {
            Die();
        }

        // Extra damage runs only while the keyword is on and a sender exists. Example: 120 current
        // HP gives 120 * 0.05 = 6, and a sender Intelligence of 6 adds 6 * 0.5 = 3, so the total
        // is 9.
        if (Singleton<KeywordPool>.Instance.IsKeywordTrue(kw_appendDamage) && sender != null)
        {
            int hdmg = Mathf.RoundToInt(target.GetComponent<IHealth>().CurrentHP * damageMultiplier);
            if (sender != null)
            {
                hdmg += Mathf.RoundToInt(sender.GetAttribute(AttributeName.Intelligence).CurrentValue * 0.5f);
               
            }
            // Whatever the HP and Intelligence, the extra hit stays between 1 and 10.
            hdmg = Mathf.Clamp(hdmg, 1, 10);

            damageData.damage = hdmg;
            ExecuteEvents.Execute<IOnAppyDamage>(target, null, (x, y) =>
            {
                x.OnApplyDamage(damageData, true);
            });
        }
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        // Death comes on the frame after the countdown has dropped below zero; that frame clamps
        // the timer to 0 first.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else if (timer < 0)
        {
            timer = 0;
            Die();
        }
    }

    public override void Die()
    {
        // The isActive guard makes repeated Die calls do nothing.
        if (!isActive)
        {
            return;
        }

        if (target != null)
        {
            if (particle_shock_instance != null)
            {
                BattleController.Instance.gameObjectPool.AddObjectToPool(particle_shock_instance);
                particle_shock_instance = null;
            }

            if (effectableObject != null)
            {
                for (int i = 0; i < effectableObject.tintRenderers.Length; ++i)
                {
                    Renderer renderer = effectableObject.tintRenderers[i];
                    // Only renderers still carrying more than one material are trimmed, down to
                    // their first. This path uses renderer.sharedMaterials, the same shared
                    // array Start used.
                    if (renderer.sharedMaterials.Length > 1)
                    {
                        renderer.sharedMaterials = new Material[]
                        {
                        renderer.sharedMaterials[0]
                        }; // restore materials...
                    }
                }
            }
        }

        base.Die();
    }

    public override void AddStack(int level = 1)
    {
        if (target == null)
        {
            Die();
            return;
        }

        // A restack only restarts a running effect. The timer goes back to the full Duration and
        // the target's faint timer is refreshed; a stack arriving when the timer is 0 or below
        // changes nothing.
        if (timer > 0)
        {
            timer = Duration;

            ExecuteEvents.Execute<IFaintable>(target,null, (x, y) =>
            {
                x.RefreshTimer();
            });
        }
    }
}
