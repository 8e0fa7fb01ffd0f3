/*
 * Runs a power-up that spreads drones evenly on a ring around the ball and spins them. Each frame
 * the holder object follows the ball. Drones are parented to it, so the AutoRotate on the same
 * object carries them around. Tier changes resize the drone list from the tier's param3, set the
 * spin speed from a parsed tier parameter, and forward the tier to every drone. Activation shows
 * or hides the drones, and exit destroys them. AddDrone and RemoveDrone both re-space the ring, so
 * the drones stay evenly spread.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(AutoRotate))]
public class PowerUpSatellite : PowerUp
{
    /// <summary>
    /// Ring radius used by AdjustDronePosition. It is read only when drones are re-spaced, so
    /// changing it takes effect on the next add or remove.
    /// </summary>
    public float currentRadius = 1.5f;   // in meters

    public GameObject dronePrefab;

    /// <summary>
    /// Fallback spin speed, used when the tier parameter read in SetTier does not parse as a float.
    /// </summary>
    private int defaultRotateSpeed = 120;

    private List<Drone> drones;
    private AutoRotate autoRotate;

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
        autoRotate = GetComponent<AutoRotate>();
    }

    /// <summary>
    /// Moving the holder onto the ball drags every parented drone along with it while the ring
    /// keeps spinning around this point.
    /// </summary>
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

    /// <summary>
    /// The drone count is matched to level first. SetTier can then resize it again when the tier's
    /// param3 parses, so param3 wins in that case.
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
        var tier = GetCurrentTierAttribute;
        // Example: with 2 drones, param3 "4" calls AddDrone(2) and param3 "1" calls
        // RemoveDrone(1). When the counts are equal, AddDrone(0) returns at once. If param3 does
        // not parse, the count is left as it is.
        if (int.TryParse(tier.param3, out newDroneNum))
        {
            // ensure we have proper number of drone
            if (DroneNum > newDroneNum)
                RemoveDrone(DroneNum - newDroneNum);
            else
                AddDrone(newDroneNum - DroneNum);
        }

        float rotateSpeed = 60;
        // Invariant culture makes "1.5" parse the same on every system locale. A failed parse
        // falls back to defaultRotateSpeed.
        if (!float.TryParse(getParamAttributeBetween(1, true), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out rotateSpeed))
        {
            rotateSpeed = defaultRotateSpeed;
        }
        autoRotate.rotateSpeed = rotateSpeed;

        // update drones level
        for (int i = 0; i < drones.Count; ++i)
        {
            // Sends the tier to every IEvolvable component on the drone, then restarts its
            // ping-pong attack so the drone picks up the new tier's values.
            ExecuteEvents.Execute<IEvolvable>(drones[i].gameObject, null, (x, y) => x.SetTier(currentTier));
            drones[i].GetComponent<DroneAttack>().beginPingPong();
        }
    }

    public override void OnExit(PinballGameLogic pinball)
    {
        base.OnExit(pinball);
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

    /// <summary>
    /// Drones are removed from the end of the list. Example: with 5 drones, RemoveDrone(2) destroys
    /// indices 4 and 3, then RemoveRange(3, 2). A count of at least the list size clears
    /// everything.
    /// </summary>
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
                drones[i].GetComponent<DroneAttack>().beginPingPong();
            }
        }
    }

    public virtual void HideAllDrone()
    {
        for (int i = 0; i < drones.Count; ++i)
        {
            if (drones[i] != null)
            {
                drones[i].GetComponent<DroneAttack>().stopPingPong();
                drones[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Positions are local to the spinning holder, because SpawnDrone parents each drone to it.
    /// </summary>
    public virtual void AdjustDronePosition()
    {
        int length = drones.Count;
        if (length <= 0)
        {
            return;
        }

        // Even spacing: 3 drones sit 120 degrees apart, 7 drones about 51.4 degrees apart.
        float angle = 360f / length;

        for (int i = 0; i < length; ++i)
        {
            Drone drone = drones[i];
            float offsetAngle = angle * (i);
            Vector3 dir = Quaternion.AngleAxis(offsetAngle, Vector3.up) * transform.forward;
            drone.transform.localPosition = dir * currentRadius;
            // LookRotation of the drone's own offset points it outward from the center.
            drone.transform.localRotation = Quaternion.LookRotation(drone.transform.localPosition);
        }
    }

    protected virtual Drone SpawnDrone()
    {
        // The drone is parented right after spawning. Without this it would not follow the holder
        // or spin with AutoRotate.
        GameObject obj = Instantiate(dronePrefab, transform.position, dronePrefab.transform.rotation);
        if (obj != null)
        {
            Drone drone = obj.GetComponent<Drone>();
            drone.SetOwner(this);
            drone.transform.SetParent(this.transform);
            return drone;
        }
        return null;
    }
}
