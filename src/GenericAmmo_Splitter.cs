/*
 * Splits into fragments on hitting a target that carries the exorcised effect. It spawns
 * splitAmount new splitter projectiles from the target's position, fanned around its own heading,
 * and then deals its normal hit. Each clone inherits the split settings and a copy of the list of
 * objects it may not hit, so the struck target cannot trigger another split or be hit by the
 * fragments.
 */
using System.Collections.Generic;
using UnityEngine;
public class GenericAmmo_Splitter : GenericAmmo {

    [Header("Split Conditions")]
    public bool isExorcised = true;
    [Header("Splitter")]
    public GameObject splitterPrefab;
    public int splitAmount = 3;
    public float splitAngle = 30;
    public float shootDistance = 30f;
    public float shootSpeed = 15;

    public Collider myCollider;

    protected List<GameObject> invalidObjects = new List<GameObject>(); //Object that can not hit.

    protected override void Awake()
    {
        base.Awake();
        this.myCollider = GetComponent<Collider>();
    }
    protected void OnEnable()
    {
        
    }

    protected void OnDisable()
    {
        // The collider is turned off whenever the object is disabled, so spawned clones enable
        // theirs explicitly below.
        this.myCollider.enabled = false;
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

    }
    public void addInvalidObject(GameObject target)
    {
        this.invalidObjects.Add(target);
    }

    public void clearInvalidObjects()
    {
        this.invalidObjects.Clear();
    }
    public override void OnHitTarget(GameObject target)
    {
        // A listed target is ignored entirely: there is no split and no damage, and no hit is used
        // up. At the end of the flight the hit count is zero, and the projectile still goes back
        // to the pool.
        if (invalidObjects.Contains(target))
        {
            if (curHitAmount <= 0) OnDeath();
            return;
        }
        if(this.isExorcised && target != null && target.GetComponent<IEffectable>() != null)
        {
            var effect = target.GetComponent<IEffectable>().GetEffect(BattleEffectName.exorcised);
            if (effect != null)
            {
                var startAngle = gameObject.transform.rotation.eulerAngles.y;

                // The target is added before cloning so that every fragment's copied list already
                // excludes it.
                invalidObjects.Add(target);

                for(var i=0; i<this.splitAmount; i++)
                {

                    // Angles spread evenly around the current yaw: with 3 splits at 30 degrees, i
                    // = 0, 1 and 2 give offsets of +30, 0 and -30.
                    var angle = startAngle + (this.splitAmount * 0.5f - 0.5f - i) * splitAngle;
                    var spawnPosition = new Vector3(target.transform.position.x,this.transform.position.y, target.transform.position.z);
                    //Spawn new splitter.
                    var clone = Instantiate(this.splitterPrefab, spawnPosition, Quaternion.Euler(0, angle, 0),SingleInstance<BattleController>.Instance.CurrentStage.transform);
                    var splitter = clone.GetComponent<GenericAmmo_Splitter>();
                    splitter.invalidObjects = new List<GameObject>(this.invalidObjects);
                    splitter.myCollider.enabled = true;
                    splitter.shootDistance = this.shootDistance;
                    splitter.shootSpeed = this.shootSpeed;
                    splitter.splitAmount = this.splitAmount;
                    splitter.splitAngle = this.splitAngle;

                    var ammo = clone.GetComponent<GenericAmmo>();
                    ammo.damageParam = this.damageParam;
                    ammo.SetOwner(this.owner);
                    var destination = spawnPosition + (Quaternion.Euler(0,angle,0) * Vector3.forward) * shootDistance;
                    // Height 0 keeps each fragment on a flat path toward a point shootDistance
                    // away along its angle.
                    ammo.MoveTo(destination, shootSpeed, 0);
                }
            }
        }

        base.OnHitTarget(target);
    }

}
