/*
 * Shrinks the target for the effect's duration and scales its maximum HP down by the same factor.
 * While shrunk, the target cannot attack or be targeted, and it loses its equipment and
 * destination. Start saves the original scale and max HP. Update keeps the target from growing
 * back and moves a particle along with it, and Die restores size, attackability and HP, keeping
 * the same health fraction.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectMinimizer : BattleEffect
{
    /// <summary>
    /// Overwritten by Duration in Start, so this initial value is never used for timing.
    /// </summary>
    private float morphTime = 20f; // effect duration
    private float scale = 2f;

    private Vector3 originalScale;
    private Vector3 initScale;
    private float originalMaxHealth;

    /// <summary>
    /// Static, shared by all instances. ClearReference sets it to null so the next constructor
    /// loads it again.
    /// </summary>
    private static GameObject particle_minimized_prefab;
    private GameObject minimizedInstance;

    private BattleInfo battleInfo;

    private static string particle_minimized_path = GlobalGameAssetManager.GetResourcePath(
        "Particle_zombie_minimized", PrefabsGenre.Particles);

    public BattleEffectMinimizer(Character _sender)
    {
        attribute.name = BattleEffectName.minimizer;
        attribute.element = ElementType.Nature;

        sender = _sender;

        genes = BattleEffectGenre.faint;

        isStackable = true;

        if(particle_minimized_prefab == null)
        {
            particle_minimized_prefab = Resources.Load<GameObject>(particle_minimized_path);
        }

        battleInfo = new BattleInfo(Singleton<TextDatabase>.Instance.uielementData.panic,
            UIStatic.UI_color_positive, 55);
    }

    public GameObject Target
    {
        get { return target; }
    }

    public override void ClearReference()
    {
        particle_minimized_prefab = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        if(param.duration <= 0)
        {
            param.duration = 10f;
        }

        morphTime = Duration;

        // A shrink factor of 1 or less would not shrink the target, so anything up to 1 falls back
        // to halving its size.
        if(param.initDegree <= 1f)
        {
            scale = 2f;
        }
        else
        {
            scale = param.initDegree;
        }

        timer = morphTime;

        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
        ExecuteEvents.Execute<IMovable>(target, null, (x, y) => x.ClearDestination());
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) => x.IsAttackable = false);
        ExecuteEvents.Execute<IAttackable>(target, null, (x, y) => (x as IAttackTarget).SetAttackTarget(null));

        originalScale = target.transform.localScale;
        target.transform.localScale = target.transform.localScale / scale;

        ZombieLogic zombie = target.GetComponent<ZombieLogic>();
        if (zombie != null)
        {
            // Zombies report their spawn-time scale, and Update clamps against that instead of the
            // scale read at Start.
            initScale = target.GetComponent<ZombieLogic>().getInitScale();
        }
        else
        {
            initScale = originalScale;
        }

        // change hp
        IHealth health = target.GetComponent<IHealth>();
        originalMaxHealth = health.MaxHP;

        // The health fraction is kept: MaxHP 100 with CurrentHP 50 and scale 2 becomes MaxHP 50
        // and CurrentHP 25.
        float ratio = (float)(health.CurrentHP) / health.MaxHP;

        health.MaxHP = (int)(health.MaxHP / scale);
        health.CurrentHP = (int)(health.MaxHP * ratio);

        // Spawned 0.2 above the target, then held at 0.1 above it each frame by Update.
        minimizedInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_minimized_prefab,
             target.transform.position + Vector3.up * 0.2f, null);

        InfoQueue infoQueue = target.GetComponent<InfoQueue>();
        if (infoQueue != null)
        {
            infoQueue.Enqueue(battleInfo);
        }
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (minimizedInstance != null)
        {
            minimizedInstance.transform.position = target.transform.position + Vector3.up * 0.1f;
        }

        if (timer > 0)
        {
            timer -= Time.deltaTime;

            // Anything that enlarges the target, such as scaling logic elsewhere, is undone each
            // frame by snapping back to initScale / scale.
            if (target.transform.localScale.y > initScale.y / scale)
            {
                target.transform.localScale = initScale / scale;
            }
        }
        else if (timer < 0)
        {
            timer = 0;
            Die();
        }
    }

    public override void Die()
    {
        if (target != null)
        {
            ExecuteEvents.Execute<IAttackable>(target, null, (x, y) => x.IsAttackable = true);

            ZombieLogic zombie = target.GetComponent<ZombieLogic>();
            if (zombie != null)
            {
                // Zombies restore their own initial scale. Other targets get the scale saved at
                // Start.
                zombie.InitScale();
            }
            else
            {
                target.transform.localScale = originalScale;
            }

            // change hp
            IHealth health = target.GetComponent<IHealth>();
            // The current fraction is mapped back onto the original maximum: 20 of 50 HP with an
            // original max of 100 becomes 40.
            int currentHP = (int)((float)(health.CurrentHP) / health.MaxHP * originalMaxHealth);

            health.MaxHP = (int)originalMaxHealth;
            health.CurrentHP = currentHP;
        }

        if (minimizedInstance != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(minimizedInstance);
        }

        base.Die();
    }

    // BattleEffectMinimizer can stack, but only extend time
    public override void AddStack(int level = 1)
    {
        if (!isStackable)
        {
            return;
        }

        // Refreshes the full duration only while the effect is still counting down. An expired
        // timer is not revived.
        if (timer > 0)
        {
            timer = Duration;
        }
    }
}
