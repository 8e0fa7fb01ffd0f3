using UnityEngine;

/// <summary>
/// Lowers the target's armor through one additive attribute modifier. It follows the target with a
/// pooled particle over its head and removes the modifier when it dies.
/// </summary>
public class BattleEffectReduceDefense : BattleEffect
{
    private Character targetCharacter;
    private GameObject fxInstance;
    private const int BASE_DEFENSE_REDUCTION = 2;
    private const string PREFAB_PATH = "Prefabs/Particles/Particle_ReduceDefense_01";
    private AttributeModifier defenseMod;
    private float taretHeight;
    private static GameObject fxPrefab;

    public GameObject Target
    {
        get
        {
            return target;
        }
    }

    public BattleEffectReduceDefense(Character _sender)
        : base()
    {
        attribute.name = BattleEffectName.reduceDefense;
        attribute.element = ElementType.None;

        sender = _sender;
        genes = BattleEffectGenre.debuff;
        // A single modifier object is kept for the effect's whole life so that Die can remove the
        // same instance it added.
        defenseMod = new AttributeModifier(-BASE_DEFENSE_REDUCTION, AttributeModifierAlgorithmType.Addition);
        durationFade = true;
        isStackable = true;
        dieOnTargetDeath = true;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);

        // Stops here if the base class left the effect inactive.
        if (isActive == false)
            return;

        if (fxPrefab == null)
            fxPrefab = Resources.Load<GameObject>(PREFAB_PATH);

        // With no positive duration the effect stays without a timer, modifier or particle.
        if (param.duration <= 0f)
        {
            Debug.LogError("fTime <= 0");
            return;
        }
        timer = Duration;

        // Uses the larger of |initDegree| and 2, e.g. initDegree 5 gives -5 and initDegree 1 gives
        // -2.
        defenseMod.value = -Mathf.Abs(param.initDegree);		
        defenseMod.value = Mathf.Min(defenseMod.value, -BASE_DEFENSE_REDUCTION);
		

        // create reduceDefense fx instance and make it stick to its target appropriately
        taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;
        
        targetCharacter = target.GetComponent<IAttributeContainerReference<Character>>().GetClassInstance();
        if (targetCharacter != null)
        {
            targetCharacter.GetAttribute(CharacterAttributeName.Armor).AddModifier(defenseMod);
        }

        // The particle is parented to the current stage, not to the target, so Update moves it by
        // hand each frame.
        fxInstance = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(new Vector3(), target.transform.position), fxPrefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);        
    }

    Vector3 FxPosition (Vector3 pos,Vector3 targetPos)
    {
        // Only pos's storage is reused; its old values are overwritten with a point one unit above
        // the target's physical height.
        pos.Set(targetPos.x, targetPos.y + taretHeight + 1, targetPos.z);       // 放在头顶        
        return pos;
    }

    public override void Update()
    {
        if (isActive == false)
            return;

        if (timer > 0f)
        {
            timer -= Time.deltaTime;

            if (fxInstance != null)
            {
                fxInstance.transform.position = FxPosition(fxInstance.transform.position, target.transform.position);
            }
        }
        else if (timer < 0f)
        {
            timer = 0f;
            Die();
        }        
    }

    // 不管散不散buff，这个modifier必须remove
    public override void Die()
    {
        // Checks that the controller and its pool still exist before returning the particle, since
        // Die may run while they are gone.
        if (fxInstance != null && SingleInstance<BattleController>.Instance != null && SingleInstance<BattleController>.Instance.gameObjectPool != null)
        {
            SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(fxInstance);
        }
        fxInstance = null;
        ClearStack();

        if(targetCharacter != null)
        {
            targetCharacter.GetAttribute(CharacterAttributeName.Armor).RemoveModifier(defenseMod);
        }
        // Resets the stack cap when the effect ends.
        maxStackLevel = 1;
                
        base.Die();
    }


    public override void AddStack(int level = 1)
    {
        base.AddStack(level);
        // Extra stacks add time rather than reset it, e.g. 3 seconds left plus a Duration of 5
        // gives 8.
        timer += Duration;
        if (level < maxStackLevel)
        {
            // Deepens the same modifier by 2 more and registers it with Armor again.
            defenseMod.value -= BASE_DEFENSE_REDUCTION;
            
            if (targetCharacter != null)
            {
                targetCharacter.GetAttribute(CharacterAttributeName.Armor).AddModifier(defenseMod);
            }
        }
    }
}
