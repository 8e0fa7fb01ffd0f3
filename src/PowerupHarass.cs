/*
 * Runs a power-up whose drones follow the ball and all attack whatever attackable object the ball
 * hits. The holder follows the ball each frame. Tier changes set the drone count from param3,
 * forward the tier to each drone, and then renumber the drones. Each drone gets an index and a
 * damage delay that grows by about a third per index, starting from zero. OnEnter subscribes the
 * hit handler, OnExit removes it and destroys the drones, and activation shows or hides them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class PowerupHarass : PowerUp
{
    public GameObject dronePrefab;
    public LayerMask attackableLayer;

    List<DroneHarassAttack> drones;

    public List<DroneHarassAttack> Drones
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
        drones = new List<DroneHarassAttack>();
    }

    void Update()
    {
        // Keeps the holder on the ball. UpdateDroneVariables hands this transform to the drones as
        // their ball reference.
        if (this.IsActivated && ball != null)
        {
            this.transform.position = ball.transform.position;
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

    /// <summary>
    /// Level sets the count first. SetTier may then override it from param3, and it always finishes
    /// by renumbering the drones.
    /// </summary>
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
        // When param3 parses, the count is matched to it: extra drones come off the end, and a
        // zero difference adds nothing.
        if (int.TryParse(GetCurrentTierAttribute.param3, out newDroneNum))
        {
            // ensure we have proper number of drone
            if (DroneNum > newDroneNum)
                RemoveDrone(DroneNum - newDroneNum);
            else
                AddDrone(newDroneNum - DroneNum);
        }

        // update drones level
        for (int i = 0; i < drones.Count; ++i)
        {
            ExecuteEvents.Execute<IEvolvable>(drones[i].gameObject, null, (x, y) => x.SetTier(currentTier));
        }
        // Runs after every resize, so the delays and indices follow list order with no gaps.
        UpdateDroneVariables();
    }

    public override void OnEnter(PinballGameLogic pinball)
    {
        base.OnEnter(pinball);
        pinball.delegateOnBallHitObject += OnBallHitObject;
    }

    public override void OnExit(PinballGameLogic pinball)
    {
        base.OnExit(pinball);
        pinball.delegateOnBallHitObject -= OnBallHitObject;
        ClearAllDrone();
    }

    /// <summary>
    /// This owner does not position drones. Their placement depends on their own components.
    /// </summary>
    public virtual void AddDrone(int num)
    {
        if (num <= 0)
        {
            return;
        }

        for (int i = 0; i < num; ++i)
        {
            DroneHarassAttack newDrone = SpawnDrone();
            if (newDrone != null)
            {
                drones.Add(newDrone);
            }
        }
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

    protected virtual DroneHarassAttack SpawnDrone()
    {
        GameObject obj = Instantiate(dronePrefab, transform.position, dronePrefab.transform.rotation);
        if (obj != null)
        {
            DroneHarassAttack drone = obj.GetComponent<DroneHarassAttack>();
            drone.SetOwner(this);
            // Uses the count before this drone is added. Example: the third drone gets index 2 and
            // a delay of about 0.67.
            drone.damageDelay = drones.Count * 0.33333334f;
            // Reads ball at spawn time, so the ball must be set before any drone is added.
            drone.ballTransform = ball.transform;
            drone.droneNumber = drones.Count;
            return drone;
        }
        return null;
    }

    /// <summary>
    /// Every drone gets the same target, so all of them switch to the latest attackable object hit.
    /// </summary>
    void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        if (CustomMethods.HasLayer(1 << target.gameObject.layer, attackableLayer.value))
        {
            for (int i = 0; i < Drones.Count; ++i)
            {
                drones[i].setTarget(target);
            }
        }
    }

    /// <summary>
    /// Rewrites each drone's settings from its position in the list. Example: after removals leave
    /// 2 drones, their delays become 0 and about 0.33. The ball reference is switched from the
    /// ball's transform to the holder's.
    /// </summary>
    public void UpdateDroneVariables()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            drones[i].damageDelay = i * 0.33333334f;
            drones[i].ballTransform = this.transform;
            drones[i].droneNumber = i;
        }
    }
}
