/*
 * Runs a power-up whose drones trail the ball in a chain. The first drone chases a target point,
 * and each later drone chases the drone in front of it. Each frame the holder follows the ball and
 * moves the drones. The target point is the holder's own position except for targetTime after the
 * ball hits an attackable object; then it jumps past that object. Tier changes set the drone count
 * from param3 and an optional sideways wobble from param4. OnEnter subscribes the hit handler and
 * OnExit removes it and destroys the drones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PowerUpTail : PowerUp
{
    /// <summary>
    /// Scales the Slerp step each frame. At 7 and a 60 fps frame of about 0.0167 s, a drone covers
    /// roughly 12% of its remaining gap per frame.
    /// </summary>
    public float followSpeed = 7f;
    /// <summary>
    /// How long a hit-derived target stays in place before Update resets the target to the holder's
    /// position.
    /// </summary>
    public float targetTime = 0.5f;
    /// <summary>
    /// Drones already this close to the holder stop moving and turning. The check is against the
    /// holder, not against each drone's own target.
    /// </summary>
    public float followDistanceThreshold = 0.25f;
    public GameObject dronePrefab;
    public LayerMask attackableLayer;

    List<Drone> drones;

    float targetTimer = 0f;
    Vector3 targetPosition;

    /// <summary>
    /// Set from the tier's param4. When true, chase targets wobble sideways along each drone's
    /// right axis.
    /// </summary>
    bool behaviorChange = false;

    public List<Drone> Drones
    {
        get { return drones; }
    }

    public int DroneNum
    {
        get
        {
            return drones.Count;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        drones = new List<Drone>();
    }

    /// <summary>
    /// Drones are not parented here. They keep world positions, and AdjustDronePosition must run
    /// every frame to move them.
    /// </summary>
    void Update()
    {
        if (this.IsActivated)
        {
            if (ball == null)
            {
                return;
            }
            this.transform.position = ball.transform.position;
            this.AdjustDronePosition();

            // Once the timer has run out, the chain's head chases the holder, and so the ball,
            // again.
            if (targetTimer <= 0)
            {
                targetPosition = this.transform.position;
            }
            else
            {
                targetTimer -= Time.deltaTime;
            }
        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);

        if (active)
            ShowAllDrone();
        else
            HideAllDrone();
    }

    public override void setTierAndLevel(int tier, int level)
    {
        // ensure we have proper number of drone
        if (DroneNum > level)
            RemoveDrone(DroneNum - level);
        else if (DroneNum < level)
            AddDrone(level - DroneNum);

        SetTier(tier);
    }

    public override void SetTier(int _tier)
    {
        base.SetTier(_tier);

        int newDroneNum = 1;
        if (int.TryParse(GetCurrentTierAttribute.param3, out newDroneNum))
        {
            // ensure we have proper number of drone
            if (DroneNum > newDroneNum)
                RemoveDrone(DroneNum - newDroneNum);
            else
                AddDrone(newDroneNum - DroneNum);
        }

        // Exact, case-sensitive string match: only "True" turns the wobble on, and "true" leaves
        // it off.
        behaviorChange = GetCurrentTierAttribute.param4 == "True" ? true : false;

        // update drones level
        for (int i = 0; i < drones.Count; ++i)
        {
            ExecuteEvents.Execute<IEvolvable>(drones[i].gameObject, null, (x, y) => x.SetTier(currentTier));
        }
    }

    public override void OnEnter(PinballGameLogic pinball)
    {
        base.OnEnter(pinball);
        // Paired with the unsubscribe in OnExit, so the handler stays attached only while this
        // power-up is entered.
        pinball.delegateOnBallHitObject += OnBallHitObject;
    }

    public override void OnExit(PinballGameLogic pinball)
    {
        base.OnExit(pinball);
        pinball.delegateOnBallHitObject -= OnBallHitObject;
        ClearAllDrone();
    }

    public virtual void AddDrone(int num)
    {
        if (num <= 0)
        {
            return;
        }

        for (int i = 0; i < num; ++i)
        {
            Drone newDrone = SpawnDrone();
            if (newDrone != null)
            {
                drones.Add(newDrone);
            }
        }
        AdjustDronePosition();
    }

    public virtual void RemoveDrone(int num)
    {
        if (num >= drones.Count)
        {
            ClearAllDrone();
            return;
        }

        for (int i = 0; i < num; ++i)
        {
            Destroy(drones[drones.Count - i - 1].gameObject);
        }
        drones.RemoveRange(drones.Count - num, num);
        AdjustDronePosition();
    }

    public virtual void ClearAllDrone()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            if (drones[i] != null)
            {
                Destroy(drones[i].gameObject);
            }
        }
        drones.Clear();
    }

    public virtual void ShowAllDrone()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            if (drones[i] != null)
            {
                drones[i].gameObject.SetActive(true);
            }
        }
    }

    public virtual void HideAllDrone()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            if (drones[i] != null)
            {
                drones[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Drones in list order form the chain: index 0 chases targetPosition and index i chases index
    /// i - 1. Slerp moves each one a fraction of the way per frame.
    /// </summary>
    public virtual void AdjustDronePosition()
    {
        int length = drones.Count;
        for (int i = 0; i < length; ++i)
        {
            Drone drone = drones[i];
            if ((this.transform.position - drone.transform.position).magnitude > followDistanceThreshold)
            {
                drone.transform.rotation = Quaternion.LookRotation(this.transform.position - drone.transform.position);

                if (i == 0)
                {
                    // The wobble offset is sin(time × 10) × 2, so the target swings up to 2 units
                    // to either side of its base point.
                    if (behaviorChange)
                        drone.transform.position = Vector3.Slerp(drone.transform.position, targetPosition + drone.transform.right * Mathf.Sin(Time.time * 10) * 2, followSpeed * Time.deltaTime);
                    else
                        drone.transform.position = Vector3.Slerp(drone.transform.position, targetPosition, followSpeed * Time.deltaTime);
                }
                else
                {
                    if (behaviorChange)
                        drone.transform.position = Vector3.Slerp(drone.transform.position, drones[i - 1].transform.position + drone.transform.right * Mathf.Sin(Time.time * 10) * 2, followSpeed * Time.deltaTime);
                    else
                        drone.transform.position = Vector3.Slerp(drone.transform.position, drones[i - 1].transform.position, followSpeed * Time.deltaTime);
                }
            }
        }
    }

    protected virtual Drone SpawnDrone()
    {
        // Unlike some owners, this does not parent the drone. It moves only through
        // AdjustDronePosition.
        GameObject obj = Instantiate(dronePrefab, transform.position, dronePrefab.transform.rotation);
        if (obj != null)
        {
            Drone drone = obj.GetComponent<Drone>();
            drone.SetOwner(this);
            return drone;
        }
        return null;
    }

    void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        // Builds a one-bit mask from the target's layer and tests it against attackableLayer. Hits
        // on other layers are ignored.
        if (CustomMethods.HasLayer(1 << target.gameObject.layer, attackableLayer.value))
        {
            // Uses the target's x and z at the ball's height, so the direction from the first
            // drone to the target stays level.
            Vector3 newTargetDir = new Vector3(target.transform.position.x, ball.transform.position.y, target.transform.position.z) - drones[0].transform.position;
            newTargetDir.Normalize();
            for (int i = 0; i < drones.Count; ++i)
            {
                // Each iteration overwrites targetPosition, so after the loop it is the value for
                // the last index. Example: with 3 drones, the head aims 3 units past the target
                // along newTargetDir.
                targetPosition = new Vector3(target.transform.position.x, this.transform.position.y, target.transform.position.z) + newTargetDir * (i + 1);
                targetTimer = targetTime;
            }
        }
    }
}
