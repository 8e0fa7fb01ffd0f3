/*
 * Keeps an ordered list of anchor points that outline an arena, plus head and last references into
 * the singly linked next chain. AddPoint appends, InsertPoint splits a segment at its midpoint,
 * and DeletePoint relinks neighbours, which keeps list order and chain in step. BuildAllBorder
 * then spawns one wall per linked point. IsWithinBorder tests a position on the X/Z plane against
 * the polygon formed by the list order.
 */
using System.Collections.Generic;
using UnityEngine;

public class BorderGroupLogic : MonoBehaviour
{
    public enum Type
    {
        ball,
        zombie
    }

    public Type type;
    public List<BorderAnchorPoint> points;

    public BorderAnchorPoint head;
    public BorderAnchorPoint last;

    public bool Empty { get => points.Count == 0; }

    private void Awake()
    {
        // Walls already present at load are stretched to 40 units tall and raised to a local Y of
        // 10; only points serialized in the list are touched.
        foreach (BorderAnchorPoint point in points)
        {
            if (point.border != null)
            {
                Vector3 scale = point.border.transform.localScale;
                scale.y = 40f;
                point.border.transform.localScale = scale;
                Vector3 pos = point.border.transform.localPosition;
                pos.y = 10f;
                point.border.transform.localPosition = pos;
            }
        }
    }

    public void Init()
    {
        if (points == null)
        {
            points = new List<BorderAnchorPoint>();
        }
    }

    /// <summary>
    /// Rebuilds the default outline of six points: a corner at z=-3, four along z=-28 from x=-7 to
    /// x=7, then the opposite corner. The last point is never linked back to head, so no wall is
    /// built across the open side, while the polygon test still closes the shape from last to
    /// first.
    /// </summary>
    public void ResetBorders()
    {
        Debug.Log("reset borders ");
        ClearPoints();
        Init();

        {
            AddPoint(new Vector3(-7f, 0f, -3f));
        }

        {
            AddPoint(new Vector3(-7f, 0f, -28f));
            AddPoint(new Vector3(-2.8f, 0f, -28f));
            AddPoint(new Vector3(2.8f, 0f, -28f));
            AddPoint(new Vector3(7f, 0f, -28f));
        }

        {
            AddPoint(new Vector3(7f, 0f, -3f));
        }
    }

    private BorderAnchorPoint CreatePoint(Vector3 position)
    {
        // The name carries the current count; parenting under the group makes AddBorder later
        // place each wall as a sibling of the points.
        BorderAnchorPoint point = new GameObject("border anchor point " + points.Count, typeof(BorderAnchorPoint)).GetComponent<BorderAnchorPoint>();
        point.transform.position = position;
        point.transform.SetParent(transform);
        point.connectToNext = true;
        return point;
    }

    // add at the end
    public BorderAnchorPoint AddPoint(Vector3 position)
    {
        BorderAnchorPoint point = CreatePoint(position);

        // Appending relinks only the old tail; head is set on the first point and changes only in
        // DeletePoint or ClearPoints.
        if (last != null)
        {
            last.next = point;
            last = point;
        }
        else
        { // first point
            head = point;
            last = point;
        }
        points.Add(point);

        return point;
    }

    /// <summary>
    /// Returns null for a point without next, including last, because there is no segment to split.
    /// The new point lands at the segment midpoint, for example x=0 between x=-2.8 and x=2.8, and
    /// goes right after the original in the list, so the polygon order matches the chain.
    /// </summary>
    public BorderAnchorPoint InsertPoint(BorderAnchorPoint point)
    {
        if (point.next == null)
        {
            return null;
        }

        int myIndex = points.IndexOf(point);
        Vector3 position = (point.next.transform.position + point.transform.position) * 0.5f;
        BorderAnchorPoint newPoint = CreatePoint(position);
        newPoint.next = point.next;
        point.next = newPoint;
        points.Insert(myIndex + 1, newPoint);
        return newPoint;
    }

    public void DeletePoint(BorderAnchorPoint point)
    {
        // Head moves to the successor first; when the deleted point is last, the new tail is found
        // by walking from head while the chain still reaches the deleted point.
        if (point == head)
        {
            head = point.next;
        }

        if (point == last)
        {
            last = GetOnePointBeforeLast();
        }

        // find my previous and connect it to me next;
        for (int i = 0; i < points.Count; ++i)
        {
            BorderAnchorPoint p = points[i];
            if (p.next == point)
            {
                p.next = point.next;
            }
        }

        points.Remove(point);

        DestroyImmediate(point.gameObject);
    }

    public void ConnectPoint(BorderAnchorPoint start, BorderAnchorPoint end)
    {
        start.next = end;
    }

    public void ClearPoints()
    {
        if (points != null)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                DestroyImmediate(points[i].gameObject);
            }
            head = null;
            last = null;
            points.Clear();
        }
    }

    /// <summary>
    /// Only points with connectToNext and a next get a wall, so the open six-point chain from
    /// ResetBorders gets five walls, each a fresh prefab instance.
    /// </summary>
    public void BuildAllBorder(GameObject prefab)
    {
        if (points != null)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                BorderAnchorPoint point = points[i];
                if (point.connectToNext && point.next != null)
                {
                    GameObject instance = Instantiate(prefab);
                    point.AddBorder(instance);
                }
            }
        }
    }

    public void UpdateBorder()
    {
        // Only flags are set here; the re-fitting happens in each point's own Update.
        foreach (BorderAnchorPoint point in points)
        {
            point.updateBorder = true;
        }
    }

    public void StopUpdateBorder()
    {
        foreach (BorderAnchorPoint point in points)
        {
            point.updateBorder = false;
        }
    }

    public void ClearBorders()
    {
        if (points != null)
        {
            for (int i = 0; i < points.Count; ++i)
            {
                points[i].ClearBorder();
            }
        }
    }

    public void ShowBorder()
    {
        for (int i = 0; i < points.Count; ++i)
        {
            if (points[i].border != null)
            {
                points[i].border.GetComponent<AutoDisableMeshRenderer>().Show();
            }
        }
    }

    public void HideBorder()
    {
        for (int i = 0; i < points.Count; ++i)
        {
            if (points[i].border != null)
            {
                points[i].border.GetComponent<AutoDisableMeshRenderer>().Hide();
            }
        }
    }

    public BorderAnchorPoint GetOnePointBeforeTarget(BorderAnchorPoint point)
    {
        int myIndex = points.IndexOf(point);
        if (myIndex <= 0)
        {
            return null;
        }
        return points[myIndex - 1];
    }

    /// <summary>
    /// Walks the chain from head, not the list, and returns the point whose next is last; it
    /// returns null for zero or one point. If the chain never reaches last, the final reachable
    /// point is returned.
    /// </summary>
    public BorderAnchorPoint GetOnePointBeforeLast()
    {
        if (head == null || last == null || head == last)
        {
            return null;
        }

        BorderAnchorPoint prev = head;
        while (prev.next != null && prev.next != last)
        {
            prev = prev.next;
        }

        return prev;
    }

    BorderAnchorPoint GetClosetPoint(Vector2 position)
    {
        if (points.Count == 0)
        {
            return null;
        }

        float minDistance = 9999;
        int index = 0;
        for (int i = 0; i < points.Count; i++)
        {
            var point = points[i];
            float distance = Vector2.Distance(position, point.transform.position);
            if (distance < minDistance)
            {
                index = i;
                minDistance = distance;
            }
        }
        return points[index];
    }

    public bool IsWithinBorder(GameObject other)
    {
        // World z becomes the polygon's y coordinate.
        Vector2 position = new Vector2(other.transform.position.x, other.transform.position.z);
        return IsPointInPolygon(position);
    }

    /// <summary>
    /// Even-odd rule: every edge that crosses the horizontal line through the point, to the right
    /// of the point, flips the result. The first edge runs from the last list point to the first.
    /// For example, with the square (0,0),(1,0),(1,1),(0,1) and the point (0.5,0.5), only the x=1
    /// edge crosses on the right, so the point is inside.
    /// </summary>
    public bool IsPointInPolygon(Vector2 point)
    {
        int polygonLength = points.Count, i = 0;
        bool inside = false;

        float pointX = point.x, pointY = point.y;
        float startX, startY, endX, endY;
        Vector2 endPoint = new Vector2(points[polygonLength - 1].transform.position.x, points[polygonLength - 1].transform.position.z);
        endX = endPoint.x;
        endY = endPoint.y;

        while (i < polygonLength)
        {
            startX = endX; startY = endY;

            Vector3 posPoint = points[i].transform.position;
            endPoint = new Vector2(posPoint.x, points[i].transform.position.z);
            endX = endPoint.x;
            endY = endPoint.y;
            // The straddle test is false for horizontal edges, and the && short-circuits, so the
            // division never sees startY equal to endY.
            inside ^= (endY > pointY ^ startY > pointY) /* ? pointY inside [startY;endY] segment ? */
                      && (pointX - endX < (pointY - endY) * (startX - endX) / (startY - endY)); /* if so, test if it is under the segment */ ;
            ++i;
        }

        return inside;
    }
}
