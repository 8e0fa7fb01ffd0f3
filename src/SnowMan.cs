/*
 * Runs a snowman enemy that, on a fixed interval, looks for one activated target on the explosion
 * layer inside the stage's main zone and lobs a pooled snowball at it on a high arc. When a ball
 * hits it, it replays its freeze animation with a different variant. Awake sets up a three-slot
 * collider buffer and the animator hashes, OnEnable launches the shooting coroutine, and OnBallHit
 * only touches the animator. It reuses the freeze-zombie flags of its IceWall base and resets them
 * each time it is enabled.
 */
using Rewired;
using System.Collections;
using UnityEngine;
public class SnowMan : IceWall, IBallHit {

    // Shooting
    public Transform shootSnowballAnchor;
    public float shootSnowballAngle = 75;
    public GameObject snowball_prefab;
    public LayerMask explosionLayer;
    /// <summary>
    /// The non-alloc overlap writes at most three colliders here, so targets beyond the first three
    /// found are never considered.
    /// </summary>
    Collider[] potentialTargetsHeap;
    public float detectTargetRadius = 20;
    public float shootSnowballInterval = 1;

    int anim_hash_freezeWay;
    int anim_hash_freeze;
    Animator anim;
    int currentFreezeway;
    Coroutine shootSnowballRoutine;

    /// <summary>
    /// Resets the inherited freeze check so that it counts from the moment of enabling.
    /// </summary>
    protected override void OnEnable() {
        base.canFreezeZombie = true;
        base.lastCheckFreezeZombieTime = Time.time;
        if (shootSnowballRoutine != null) {
            StopCoroutine(shootSnowballRoutine);
        }
        shootSnowballRoutine = StartCoroutine(ShootSnowballCoroutine());
    }

    protected override void Awake() {
        base.Awake();
        potentialTargetsHeap = new Collider[3];
        anim = GetComponentInChildren<Animator>();
        anim_hash_freezeWay = Animator.StringToHash("FreezeWay");
        anim_hash_freeze= Animator.StringToHash("Freeze");

        // The int overload of Random.Range excludes its upper bound, so the variant is 0 to 3.
        currentFreezeway = UnityEngine.Random.Range(0, 4);
    }

    /// <summary>
    /// The timer drops by deltaTime each frame and shoots once it goes below zero. With an interval
    /// of 1, the first shot comes about one second after enabling. The enabled check runs only after
    /// each shot, so disabling the component still lets the pending countdown fire once more.
    /// </summary>
    IEnumerator ShootSnowballCoroutine() {
        float timer = shootSnowballInterval;
        while (enabled) {
            yield return new WaitUntil(() => {
                if (timer < 0) {
                    timer = shootSnowballInterval;
                    ShootSnowBall();
                    return true;
                }
                else {
                    timer -= Time.deltaTime;
                    return false;
                }
            });
        }
    }

    void ShootSnowBall() {
        int pCounter = Physics.OverlapSphereNonAlloc(transform.position, detectTargetRadius, potentialTargetsHeap, (int)explosionLayer);
        int finalTargetNumber = -1;
        for (int i = 0; i < pCounter; i++) {
            // Every collider on the layer must carry IActive. The first activated one inside
            // MainZone wins, in whatever order the overlap returned.
            bool zActivated = potentialTargetsHeap[i].GetComponent<IActive>().IsActivated;
            if (zActivated && Rect2D.ContainsPosition(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, potentialTargetsHeap[i].transform.position)) {
                finalTargetNumber = i;
                break;
            }
        }
        if (finalTargetNumber != -1) {
            GameObject target = potentialTargetsHeap[finalTargetNumber].gameObject;
            GameObject snowball_obj = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(
                snowball_prefab,
                shootSnowballAnchor.position,
                snowball_prefab.transform.rotation,
                null);
            // A null from the pool skips this shot.
            if (snowball_obj != null) {
                Rigidbody snowball_rb = snowball_obj.GetComponent<Rigidbody>();
                float horizontalDistance = CustomMethods.GetHorizontalDistance(transform.position, target.transform.position);
                float force = CustomMethods.CalculatgeProjectileForce(Time.deltaTime, shootSnowballAngle, 1, shootSnowballAnchor.position.y, horizontalDistance);
                // Aims above the target by horizontalDistance times tan(angle). At 75 degrees and
                // a distance of 4, the aim point rises about 14.9 units, giving a steep lob
                // measured from the snowman's own position.
                Vector3 force_direction = target.transform.position + (Vector3.up * horizontalDistance * Mathf.Tan(shootSnowballAngle * Mathf.Deg2Rad)) - transform.position;
                force_direction = force_direction.normalized;
                // Acceleration mode ignores the rigidbody's mass, and the force is applied only
                // once.
                snowball_rb.AddForce(force * force_direction, ForceMode.Acceleration);
            }
        }
	}

    public void OnBallHit(Collider ball, Vector3 position) {
        int newAnimIndex = currentFreezeway;
        // Rerolls until the variant differs from the current one. With current 2, the result is 0,
        // 1 or 3.
        while (newAnimIndex == currentFreezeway) {
            newAnimIndex = UnityEngine.Random.Range(0, 4);
        }
        currentFreezeway = newAnimIndex;
        anim.SetFloat(anim_hash_freezeWay, currentFreezeway);
        // Normalized time 0 restarts the freeze clip even if it is already playing.
        anim.Play(anim_hash_freeze, -1, 0f);
    }
}
