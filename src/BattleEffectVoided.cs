/*
 * Knocks the target into a faint for the effect's duration. While voided, its rigidbody gets loose
 * physics values and a random spin, its colours turn dark and its equipment is dropped. Start
 * saves the rigidbody's mass, drag, angular drag and constraints before changing them, and Die
 * writes those values back, removes the colour change and plays the stand-up animation. Update
 * moves the particle along with the target and ends the effect once the timer runs out.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BattleEffectVoided : BattleEffect
{
    private float voidedTime = 60f;// effect duration

    private EffectableObjectColorMod colorMod;//the color change

    /// <summary>
    /// Near-black main and additive tints, pushed as one named colour change and removed by that
    /// name in Die.
    /// </summary>
    private Color frozenMainColor = new Color(25.0f / 255.0f, 25.0f / 255.0f, 25.0f / 255.0f);
    private Color frozenAdditiveColor = new Color(15.0f / 255.0f, 15.0f / 255.0f, 15.0f / 255.0f);
    private static string particle_voided_path = GlobalGameAssetManager.GetResourcePath(
        "Particle_zombie_voided", PrefabsGenre.Particles);

    private static GameObject particle_voided_prefab;
    private GameObject voidedInstance;

    /// <summary>
    /// Saved by Start and written back by Die only when the target has a Rigidbody.
    /// </summary>
    float originalMass;
    float originalDrag;
    float originalAngularDrag;
    RigidbodyConstraints originalConstraints;

    public BattleEffectVoided(Character _sender)
    {
        attribute.name = BattleEffectName.voided;
        attribute.element = ElementType.None;

        sender = _sender;

        genes = BattleEffectGenre.physics;

        colorMod = new EffectableObjectColorMod("BattleEffectVoided", true, frozenMainColor, true, frozenAdditiveColor);

        if (particle_voided_prefab == null)
        {
            particle_voided_prefab = Resources.Load<GameObject>(particle_voided_path);
        }

        isStackable = true;
    }

    public GameObject Target
    {
        get { return target; }
    }

    public override void ClearReference()
    {
        particle_voided_prefab = null;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // effect time must be positive
        if (Duration <= 0)
        {
            Debug.LogError("fTime <= 0");
            return;
        }

        timer = Duration;

        ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(Duration));
        // Called directly on the component rather than through ExecuteEvents, so the target needs
        // a ZombieAnimLogic.
        target.GetComponent<ZombieAnimLogic>().OnAnimExplosion();

        Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
        if (targetRigidbody != null)
        {
            originalMass = targetRigidbody.mass;
            originalDrag = targetRigidbody.drag;
            originalAngularDrag = targetRigidbody.angularDrag;
            originalConstraints = targetRigidbody.constraints;

            // Fixed mass, low drag and no angular drag let the torque below keep the body
            // spinning, while freezing Y keeps it on its current height.
            targetRigidbody.mass = 10;
            targetRigidbody.drag = 0.1f;
            targetRigidbody.angularDrag = 0;
            targetRigidbody.constraints = RigidbodyConstraints.FreezePositionY;
            // Each axis gets a random factor in [-1, 1] times 9000, so both the spin direction and
            // its strength vary per application.
            targetRigidbody.AddTorque(
                new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * 9000);
        }

        voidedInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(particle_voided_prefab,
            target.transform.position + Vector3.up * 0.2f, null);

        if(target_Effectable != null)
        {
            // The colour change is pushed only for targets that expose the effectable component.
            target_ChangeColorMod.PushColorChange(colorMod);
        }

        ExecuteEvents.Execute<IEquipmentOwner>(target, null, (x, y) => x.UnequipAll());
    }

    public override void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (voidedInstance != null)
        {
            voidedInstance.transform.position = target.transform.position + Vector3.up * 0.1f;
        }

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
        if (target_Effectable != null)
        {
            // Removed by the name given in the constructor, matching the push in Start.
            target_ChangeColorMod.RemoveColorChange(colorMod.name);
        }

        if (target != null)
        {
            // restore the original physics values

            Rigidbody targetRigidbody = target.GetComponent<Rigidbody>();
            if (targetRigidbody != null)
            {
                // Restores the values saved in Start. If the rigidbody was added after Start, it
                // gets the field defaults instead.
                targetRigidbody.mass = originalMass;
                targetRigidbody.drag = originalDrag;
                targetRigidbody.angularDrag = originalAngularDrag;
                targetRigidbody.constraints = originalConstraints;
            }

            target.GetComponent<ZombieAnimLogic>().OnAnimStandUp();
        }

        if (voidedInstance != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(voidedInstance);
        }

        base.Die();
    }

    // BattleEffectVoided can stack, but only extend time
    public override void AddStack(int level = 1)
    {
        if (!isStackable)
        {
            return;
        }

        if (timer > 0)
        {
            timer = Duration;
            
            // Refreshing the timer alone would let the faint end early, so the faint is restarted
            // with the full duration too.
            ExecuteEvents.Execute<IFaintable>(target, null, (x, y) => x.EnterFaint(Duration));
        }
    }
}
