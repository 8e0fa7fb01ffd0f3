/*
 * Runs a power-up whose drones follow the ball and each take at most one target. The holder
 * follows the ball each frame. An attackable hit goes to the first available drone, unless some
 * drone already targets that object. Tier changes set the drone count from param3, forward the
 * tier to each drone, then renumber the drones and point them at the holder. OnEnter subscribes
 * the hit handler, OnExit removes it and destroys the drones, and activation shows or hides them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PowerupVampire : PowerUp
{
    public GameObject dronePrefab;
    public LayerMask attackableLayer;

    List<DroneVampire> drones;

    public List<DroneVampire> Drones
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
        drones = new List<DroneVampire>();
    }

    void Update()
    {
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
    /// Level sets the count first. SetTier may then override it from param3 and always renumbers
    /// afterward.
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
        UpdateDroneVariables();
    }

    /// <summary>
    /// Indices follow list order, so after a removal the remaining drones are renumbered from 0
    /// with no gaps.
    /// </summary>
    public void UpdateDroneVariables()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            DroneVampire drone = drones[i].GetComponent<DroneVampire>();
            drone.ballTransform = this.transform;
            drone.droneNumber = i;
        }
    }

    public virtual void AddDrone(int num)
    {
        if (num <= 0)
        {
            return;
        }

        for (int i = 0; i < num; ++i)
        {
            DroneVampire newDrone = SpawnDrone();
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
            // Destroys drones from the end of the list, matching the range removed below.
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

    protected virtual DroneVampire SpawnDrone()
    {
        GameObject obj = Instantiate(dronePrefab, transform.position, dronePrefab.transform.rotation);
        if (obj != null)
        {
            DroneVampire drone = obj.GetComponent<DroneVampire>();
            drone.SetOwner(this);
            // Reads ball at spawn time, so the ball must be set before any drone is added.
            // UpdateDroneVariables later swaps this reference for the holder's transform.
            drone.ballTransform = ball.transform;
            // The count before adding gives the new drone the next index, e.g. 2 for the third
            // drone.
            drone.droneNumber = drones.Count;
            return drone;
        }
        return null;
    }

    /// <summary>
    /// Only hits on layers in attackableLayer are handled.
    /// </summary>
    void OnBallHitObject(PinballGameLogic ball, GameObject target, Vector3 position, bool isDirectShoot)
    {
        if (CustomMethods.HasLayer(1 << target.gameObject.layer, attackableLayer.value))
        {
            for (int j = 0; j < Drones.Count; j++)
            {
                var droneCompo = drones[j].GetComponent<DroneVampire>();
                // Avoids sending a second drone to an object one is already on.
                if (droneCompo.target == target)
                {
                    return;
                }
            }
            for (int i = 0; i < Drones.Count; ++i)
            {
                var droneCompo = drones[i].GetComponent<DroneVampire>();
                if (droneCompo.IsAvailable)
                {
                    droneCompo.setTarget(target);
                    // Stops at the first available drone, so a hit assigns at most one drone. If
                    // none is available, the hit is dropped.
                    break;
                }
            }
        }
    }
}
