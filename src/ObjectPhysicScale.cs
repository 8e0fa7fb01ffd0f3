/*
 * Static helpers that estimate a GameObject's world-space collider size and top point.
 * GetGameObjectPhysicScale picks a helper by the collider's exact type and multiplies its local
 * dimensions by lossyScale. The radius helper builds on that result. Each public method first
 * stores the found collider in the shared static field.
 */
using UnityEngine;
using System;

public class ObjectPhysicScale
{
    public static float GetApproximateRadius(GameObject target)
    {
        Vector3 targetScale = GetGameObjectPhysicScale(target);
        // Averages the x and y sizes and halves the result, so a 2 by 4 box gives (2+4)/4 = 1.5.
        float approxRadius = (targetScale.x + targetScale.y) / 4;
        return approxRadius;
    }

    public static Vector3 GetGameObjectPhysicScale(GameObject target)
    {
        if (target == null)
            return Vector3.zero;

        collider = target.GetComponent<Collider>();
        Vector3 scale = target.transform.lossyScale;

        if (collider == null)
            return Vector3.zero;

        Type cType = collider.GetType();
        // The comparison is by exact type, so any other collider type, such as MeshCollider,
        // yields Vector3.zero.
        if (cType == typeof(BoxCollider))
        {
            return GetScaleFromBoxCollider(scale, collider);
        }
        else if (cType == typeof(SphereCollider))
        {
            return GetScaleFromSphereCollider(scale, collider);
        }
        else if (cType == typeof(CapsuleCollider))
        {
            return GetScaleFromCapsuleCollider(scale, collider);
        }

        return Vector3.zero;
    }

    public static Vector3 GetGameObjectPhysicTop(GameObject target)
    {
        if (target == null)
            return Vector3.up;

        collider = target.GetComponent<Collider>();

        if (collider == null)
            return target.transform.position;
        Bounds bounds = collider.bounds;
        // Bounds are world-axis-aligned, so this is the center of the bounds' top face even when
        // the object is rotated.
        return bounds.center + Vector3.up * collider.bounds.extents.y;
    }

    public static Vector3 GetGameObjectRelateivePhysicTop(GameObject target)
    {
        if (target == null)
            return Vector3.up;

        collider = target.GetComponent<Collider>();
        if (collider == null)
            return Vector3.zero;
        // This is the offset from the bounds center to its top, not from the transform position. A
        // null target gives Vector3.up, and a missing collider gives zero.
        return Vector3.up * collider.bounds.extents.y;
    }

    private static Vector3 GetScaleFromBoxCollider(Vector3 scale, Collider collider)
    {
        BoxCollider box = collider.GetComponent<BoxCollider>();
        Vector3 boxSize = box.size;
        return new Vector3(scale.x * boxSize.x, scale.y * boxSize.y, scale.z * boxSize.z);
    }

    private static Vector3 GetScaleFromSphereCollider(Vector3 scale, Collider collider)
    {
        SphereCollider sphere = collider.GetComponent<SphereCollider>();
        float radius = sphere.radius;
        // Gives the sphere's diameter scaled per axis: radius 0.5 with lossyScale (2,1,1) gives
        // (2,1,1).
        return scale * radius * 2;
    }

    private static Vector3 GetScaleFromCapsuleCollider(Vector3 scale, Collider collider)
    {
        CapsuleCollider capsule = collider.GetComponent<CapsuleCollider>();
        float radius = capsule.radius;
        float height = capsule.height;

        // x
        if (capsule.direction == 0)
        {
            // Direction values 0, 1 and 2 mean the x, y and z axes. Height is taken along that
            // axis and the diameter across the other two, so radius 0.5 and height 2 on y with
            // unit scale give (1,2,1).
            return new Vector3(scale.x * height, scale.y * 2 * radius, scale.z * 2 * radius);
        }
        // y
        else if (capsule.direction == 1)
        {
            return new Vector3(scale.x * 2 * radius, scale.y * height, scale.z * 2 * radius);
        }
        // z
        else
        {
            return new Vector3(scale.x * 2 * radius, scale.y * 2 * radius, scale.z * height);
        }
    }

    /// <summary>
    /// Every public method overwrites this before use; it holds only the collider from the latest
    /// call.
    /// </summary>
    private static Collider collider;
}
