/*
 * Sends a target that has a BasicCharacterMove to a point 40 units behind the ship stimulator for
 * the effect's duration. Start saves and clears the target's path and destination before setting
 * the new one, and Die puts them back, so the restore only happens after Start has run. A particle
 * follows a point above the target. The flag set by SetParam changes how AddStack extends the
 * timer.
 */
using UnityEngine;

public class BattleEffectReverse : BattleEffect
{
    const string PREFAB_PATH = "Prefabs/Particles/Particle_Reverse";
    /// <summary>
    /// Used only in AddStack with boost: stacking adds time only while Duration is under 8.
    /// </summary>
    const float maxDuration = 8f;

    static GameObject fxPrefab;
    GameObject fxInstance;
    BasicCharacterMove movable;
    float taretHeight;

    bool withBoost;

    /// <summary>
    /// Vector3.one means "no saved destination", so Die sets a destination again only when this
    /// value was changed.
    /// </summary>
    Vector3 oldDestination = Vector3.one;
    CustomPath oldPath = null;

    public BattleEffectReverse(Character _sender)
    {
        attribute.name = BattleEffectName.reverse;
        attribute.element = ElementType.None;
        this.sender = _sender;
        genes = BattleEffectGenre.debuff;
        durationFade = true;
        isStackable = true;
        dieOnTargetDeath = true;
    }

    public GameObject Target
    {
        get { return target; }
    }

    /// <summary>
    /// Must be set before AddStack; Die resets it to false, so each reuse must set it again.
    /// </summary>
    public void SetParam(bool _withBoost)
    {
        withBoost = _withBoost;
    }

    public override void Start(GameObject _target)
    {
        base.Start(_target);
        // Every early exit calls Die, which also restores whatever path or destination was saved.
        if (!isActive)
        {
            Die();
            return;
        }

        if (param.duration <= 0)
        {
            Debug.LogError("fTime <= 0");
            Die();
            return;
        }

        movable = target.GetComponent<BasicCharacterMove>();
        if(movable == null) {
            Die();
            return;
        }

        if (fxPrefab == null)
        {
            fxPrefab = Resources.Load(PREFAB_PATH) as GameObject;
        }
        timer = Duration;
        taretHeight = ObjectPhysicScale.GetGameObjectPhysicScale(target).y;

        fxInstance = BattleController.Instance.gameObjectPool.Spawn(fxPrefab, FxPosition(Vector3.zero, target.transform.position), fxPrefab.transform.rotation, BattleController.Instance.CurrentStage.transform);


        //setup moving
        
        if(movable.CurrentPath != null) {
            oldPath = movable.CurrentPath;
            movable.SetPath(null);
        }

        if(movable.HasDestination) {
            movable.ClearDestination();
            oldDestination = movable.CurrentDestination;
        }
        // Vector3.back * 40 is (0, 0, -40), so the destination is 40 units toward negative z from
        // the ship stimulator.
        movable.SetDestination(BattleController.Instance.ShipStim.transform.position + Vector3.back * 40f);
    }

    /// <summary>
    /// pos only serves as storage: all three of its components are replaced from targetPos, with
    /// taretHeight + 1 added to y.
    /// </summary>
    Vector3 FxPosition(Vector3 pos, Vector3 targetPos)
    {
        pos.Set(targetPos.x, targetPos.y + taretHeight + 1f, targetPos.z);
        return pos;
    }

    public override void Update()
    {
        if (!isActive)
            return;

        // The particle only follows the target while time remains.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (fxInstance != null)
            {
                fxInstance.transform.position = FxPosition(fxInstance.transform.position, target.transform.position);
            }
        }
        else
        {
            if (timer < 0)
            {
                timer = 0;
                Die();
                return;
            }
        }
    }

    public override void Die()
    {
        if (fxInstance != null && BattleController.Instance != null && BattleController.Instance.gameObjectPool != null)
        {
            BattleController.Instance.gameObjectPool.AddObjectToPool(fxInstance);
        }
        fxInstance = null;

        this.ClearStack();
        maxStackLevel = 1;
        withBoost = false;

        // The destination is restored before the path, so a saved path is applied last.
        if(movable != null && oldDestination != Vector3.one) {
            movable.SetDestination(oldDestination);
            oldDestination = Vector3.one;
        }
        if(oldPath != null) {
            movable.SetPath(oldPath);
            oldPath = null;
        }

        base.Die();
    }

    /// <summary>
    /// With boost, each stack adds Duration only while Duration is below 8; for example, a Duration
    /// of 3 with 1 second left gives 4. Without boost the timer is reset to Duration.
    /// </summary>
    public override void AddStack(int level = 1)
    {
        base.AddStack(level);
        if (withBoost)
        {
            if (Duration < maxDuration)
            {
                timer += Duration;
            }
        }
        else
        {
            timer = Duration;
        }
    }
}
