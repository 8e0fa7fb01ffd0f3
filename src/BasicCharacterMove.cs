using System.Collections;
using UnityEngine;

/// <summary>
/// Walks a character at its movement speed attribute: along its path when it has one, else to
/// its destination, else toward its attack target until the target is within attack range. It
/// stands still while inactive, unmovable, fainted, stimulated, crawling, attacking or while
/// zombies are paused.
/// </summary>
public class BasicCharacterMove : MonoBehaviour, IMovable, IPathMovable, IActive
{
    /// <summary>
    /// Used when the character has no movement speed attribute.
    /// </summary>
    public float moveSpeed = 1f;
    /// <summary>
    /// Degrees per second.
    /// </summary>
    public float rotateSpeed = 360f;
    public float reachDestinationDistance = 0.5f;
    public ObstacleDetector obstacleDetector;

    protected bool isActivated;
    public bool isMovable = true;
    protected bool isMoving;
    protected bool hasDestination;
    protected Vector3 destination;
    protected CustomPath currentPath;
    protected int currentPointID;
    protected bool patrolAlongPath;
    protected float avoidanceRotDirection = 1f;
    protected bool isAvoiding;

    protected Rigidbody m_Rigidbody;
    protected CharacterAnim characterAnim;
    protected IFaintable faintable;
    protected IStimulatable stimulatable;
    protected ICrawl crawl;
    protected AbstracterCharacterAttackable attackable;
    protected IAttributeContainerReference<Character> characterRef;

    protected virtual void Awake()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        characterAnim = GetComponent<CharacterAnim>();
        faintable = GetComponent<IFaintable>();
        stimulatable = GetComponent<IStimulatable>();
        crawl = GetComponent<ICrawl>();
        attackable = GetComponent<AbstracterCharacterAttackable>();
        characterRef = GetComponent<IAttributeContainerReference<Character>>();
        if (obstacleDetector == null)
            obstacleDetector = GetComponentInChildren<ObstacleDetector>();
        if (obstacleDetector == null)
            obstacleDetector = gameObject.AddComponent<ObstacleDetector>();
    }

    protected virtual void OnDisable()
    {
        isMoving = false;
        hasDestination = false;
        isActivated = false;
    }

    public virtual void SetActive(bool active)
    {
        isActivated = active;
    }

    public bool IsActivated { get { return isActivated; } }

    public bool IsMovable
    {
        get { return isMovable; }
        set { isMovable = value; }
    }

    public virtual bool IsMoving { get { return isMoving; } }

    public float CurrentMovementSpeed
    {
        get
        {
            Character character = characterRef != null ? characterRef.GetClassInstance() : null;
            CustomAttribute speed = character != null ? character.GetAttribute((int)CharacterAttributeName.MovementSpeed) : null;
            return speed != null ? speed.CurrentValue : moveSpeed;
        }
    }

    public bool HasDestination { get { return hasDestination; } }

    public Vector3 CurrentDestination
    {
        get { return destination; }
        set { destination = value; }
    }

    public LayerMask UnwalkableLayer { get { return GlobalSettings.unwalkableLayer; } }

    public CustomPath CurrentPath { get { return currentPath; } }

    public bool PatrolAlongPath
    {
        get { return patrolAlongPath; }
        set { patrolAlongPath = value; }
    }

    public void SetDestination(Vector3 _destination)
    {
        hasDestination = true;
        destination = _destination;
    }

    public void SetDestination(Transform target)
    {
        if (target == null)
            ClearDestination();
        else
            SetDestination(target.position);
    }

    public void ClearDestination()
    {
        hasDestination = false;
    }

    /// <summary>
    /// Starts the path from its first point; null leaves the path.
    /// </summary>
    public void SetPath(CustomPath path)
    {
        currentPath = path;
        currentPointID = 0;
        isMoving = false;
    }

    protected bool CanMove
    {
        get
        {
            return isActivated && isMovable
                && (faintable == null || !faintable.InFaint)
                && (stimulatable == null || !stimulatable.IsStimulated)
                && (crawl == null || !crawl.isCrawling)
                && (attackable == null || !attackable.IsAttacking)
                && !SingleInstance<BattleController>.Instance.PauseZombieBehavior;
        }
    }

    protected virtual void Update()
    {
        if (!CanMove)
        {
            StopMoving();
            return;
        }

        if (currentPath != null)
        {
            if (!isMoving)
                StartCoroutine(MoveAlongPathCoroutine());
            return;
        }

        Vector3 goal;
        if (hasDestination)
        {
            goal = destination;
        }
        else if (attackable != null && attackable.AttackTarget != null && !attackable.IsTargetWithinAttackRange)
        {
            goal = attackable.AttackTarget.transform.position;
        }
        else
        {
            StopMoving();
            return;
        }

        if (WalkTowards(goal, reachDestinationDistance))
        {
            hasDestination = false;
            StopMoving();
        }
    }

    protected void StopMoving()
    {
        if (isMoving)
        {
            isMoving = false;
            if (characterAnim != null)
                characterAnim.OnAnimIdle(IdleAnimWay.normal);
        }
    }

    /// <summary>
    /// One frame of walking to a point; true once the point is within reachDistance on the ground.
    /// </summary>
    protected bool WalkTowards(Vector3 point, float reachDistance)
    {
        Vector3 offset = point - transform.position;
        offset.y = 0f;
        if (offset.magnitude <= reachDistance)
            return true;
        if (!isMoving)
        {
            isMoving = true;
            if (characterAnim != null)
                characterAnim.OnAnimWalk(WalkAnimWay.normal);
        }
        RotateTo(point);
        Move(offset.normalized);
        return false;
    }

    public bool RotateTo(Vector3 target, float rotateSpeedMultiplier = 1f)
    {
        Vector3 direction = target - transform.position;
        direction.y = 0f;
        if (direction == Vector3.zero)
            return true;
        float maxRadians = rotateSpeed * rotateSpeedMultiplier * Mathf.Deg2Rad * Time.deltaTime;
        Vector3 forward = Vector3.RotateTowards(transform.forward, direction, maxRadians, 0f);
        forward.y = 0f;
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        // Facing the target within 5 degrees counts as done.
        return Vector3.Angle(transform.forward, direction) < 5f;
    }

    /// <summary>
    /// Moves one frame's step in the direction at the current movement speed.
    /// </summary>
    public void Move(Vector3 direction, float moveSpeedMultiplier = 1f)
    {
        isAvoiding = false;
        Vector3 step = direction * CurrentMovementSpeed * moveSpeedMultiplier * Time.deltaTime;
        if (m_Rigidbody != null && !m_Rigidbody.isKinematic)
            m_Rigidbody.MovePosition(transform.position + step);
        else
            transform.position += step;
    }

    /// <summary>
    /// Turns in place, to the side chosen when the obstacle was met.
    /// </summary>
    protected void LocalAvoidance()
    {
        if (!isAvoiding)
        {
            isAvoiding = true;
            CalculateLocalAvoidanceDirection();
        }
        transform.Rotate(Vector3.up, avoidanceRotDirection * rotateSpeed * Time.deltaTime, Space.World);
    }

    /// <summary>
    /// Turns toward the side of the stage centre.
    /// </summary>
    protected virtual void CalculateLocalAvoidanceDirection()
    {
        Vector3 toCenter = SingleInstance<BattleController>.Instance.CurrentStage.StageCenter - transform.position;
        avoidanceRotDirection = Vector3.Cross(transform.forward, toCenter).y >= 0f ? 1f : -1f;
    }

    /// <summary>
    /// Walks from point to point of the current path, looping when patrolling; the path is left
    /// at its end. Ends early when the walk stops or the path changes.
    /// </summary>
    protected virtual IEnumerator MoveAlongPathCoroutine()
    {
        CustomPath path = currentPath;
        isMoving = true;
        if (characterAnim != null)
            characterAnim.OnAnimWalk(WalkAnimWay.normal);
        Transform point = path.GetCurrentPoint(currentPointID);
        while (isMoving && currentPath == path && point != null)
        {
            float reach = path.doOverrideReachPathPointDistance
                ? (path.IsLastPoint(currentPointID) ? path.overrideReachFinalPathPointDistance : path.overrideReachPathPointDistance)
                : reachDestinationDistance;
            if (WalkTowards(point.position, reach))
            {
                point = path.GetNextPoint(ref currentPointID, patrolAlongPath);
                if (point == null)
                {
                    currentPath = null;
                    StopMoving();
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Walks to random points of the stage's main zone while the walk goes on.
    /// </summary>
    protected virtual IEnumerator WanderCoroutine()
    {
        if (isMoving)
            yield break;
        isMoving = true;
        if (characterAnim != null)
            characterAnim.OnAnimWalk(WalkAnimWay.normal);
        Vector3 point = Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 1f);
        while (isMoving)
        {
            if (WalkTowards(point, reachDestinationDistance))
                point = Rect2D.GetRandomLocation(SingleInstance<BattleController>.Instance.CurrentStage.MainZone, 1f);
            yield return null;
        }
    }
}
