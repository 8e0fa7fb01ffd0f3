/*
 * Lets an object claim one point on a stage grid and free it again. HasValidCoordinates picks the
 * first empty, unlocked point and only remembers it. Occupy marks the remembered or given point as
 * taken, and Lose releases it. Disabling the component releases the remembered point.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Generic class used to mark location of any GameObject
/// </summary>
public class StageCoordinateOccupier : MonoBehaviour {
    public StageModeMask stageModeMask;
    public int width = 1;
    public int height = 1;
    [HideInInspector]
    public StageCoordinatePoint coordinatePoint;

    void OnDisable() {
        Lose();
    }

    /// <summary>
    /// The chosen point stays empty here, so Occupy must follow, or another occupier scanning the
    /// same list can pick the same point.
    /// </summary>
    public bool HasValidCoordinates(List<StageCoordinatePoint> points) {
        for (int i = 0; i < points.Count; i++) {
            if (points[i].currentState == StageCoordinatePoint.State.empty && points[i].isUnlocked) {
                coordinatePoint = points[i];
                return true;
            }
        }
        return false;
    }

    public void Occupy(StageCoordinatePoint point) {
        if (point != null) {
            coordinatePoint = point;
            point.currentState = StageCoordinatePoint.State.occupied;
        }
    }

    /// <summary>
    /// Only frees the given point; the stored coordinatePoint is kept.
    /// </summary>
    public void Lose(StageCoordinatePoint point) {
        if (point != null) {
            point.currentState = StageCoordinatePoint.State.empty;
        }
    }

    public void Occupy() {
        if (coordinatePoint != null) {
            coordinatePoint.currentState = StageCoordinatePoint.State.occupied;
        }
    }

    public void Lose() {
        if (coordinatePoint != null) {
            coordinatePoint.currentState = StageCoordinatePoint.State.empty;
            coordinatePoint = null;
        }
    }
}
