/*
 * Holds a waypoint path made of this object's child transforms, taken in child order when Start
 * runs. Walkers keep their own index and step it forward through GetNextPoint, which either wraps
 * to the first point or fires OnDestinationReached and returns null at the end. Reach distances
 * are drawn as editor gizmos.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CustomPath : MonoBehaviour
{
  /// <summary>
  /// Rebuilt in Start from the children, so anything assigned in the Inspector is replaced.
  /// </summary>
  public List<Transform> poinList;

  /// <summary>
  /// Called by GetNextPoint when the end is reached without looping.
  /// </summary>
  public System.Action OnDestinationReached;

  public bool doOverrideReachPathPointDistance;

  public float overrideReachPathPointDistance = 0.5f;

  public float overrideReachFinalPathPointDistance = 0.5f;

  public bool disableAttack = true;

  void Start()
  {
    poinList = new List<Transform>();
    for (int i = 0; i < transform.childCount; i++)
    {
      poinList.Add(transform.GetChild(i));
    }
  }

  /// <summary>
  /// Indexes Count - 1, so with no child points this throws.
  /// </summary>
  public Transform LastPoint
  {
    get
    {
      return poinList[poinList.Count - 1];
    }
  }

  public Transform GetCurrentPoint(int currentPointID)
  {
    if (currentPointID < poinList.Count)
      return poinList[currentPointID];
    else
      return null;
  }

  /// <summary>
  /// Steps the caller's index by reference. Example with 3 points: at index 1 it moves to 2 and
  /// returns point 2. At index 2 it either wraps to 0 when looping, or raises OnDestinationReached,
  /// returns null and leaves the index at 2.
  /// </summary>
  public Transform GetNextPoint(ref int currentPointID, bool loop = false)
  {
    if (currentPointID + 1 < poinList.Count)
    {
      currentPointID++;
      return poinList[currentPointID];
    }
    else
    {
      if (loop)
      {
        currentPointID = 0;
        return poinList[currentPointID];
      }
      else
      {
        if (OnDestinationReached != null)
          OnDestinationReached();
        return null;
      }
    }
  }

  public bool IsLastPoint(int currentPointID)
  {
    return currentPointID == poinList.Count - 1;
  }

  static Color reachPointColor = new Color(1f, 1f, 1f, 0.5f);

  /// <summary>
  /// Draws a line between consecutive points and, when overriding is on, a wire sphere per point
  /// with the final radius on the last one. Drawing stops at the first pair that has a null point.
  /// </summary>
  void OnDrawGizmos()
  {
    if (poinList == null)
      return;

    for (int i = 0; i < poinList.Count; i++)
    {
      if (i + 1 < poinList.Count)
      {
        if (poinList[i] == null || poinList[i + 1] == null)
          return;
        Gizmos.DrawLine(poinList[i].position, poinList[i + 1].position);
      }
      if (doOverrideReachPathPointDistance)
      {
        if (i == poinList.Count - 1)
        {
          Gizmos.DrawWireSphere(poinList[i].transform.position, overrideReachFinalPathPointDistance);
        }
        else
        {
          Gizmos.DrawWireSphere(poinList[i].transform.position, overrideReachPathPointDistance);
        }
      }
    }
  }
}
