// Stand-in for the engine's Rigidbody (UnityEngine): keeps a body's values, and forces change its velocity by the
// ForceMode rules. No simulation runs: the host or tests move objects and call the collision messages.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public class Rigidbody : Component
    {
        Vector3 v;
        public Vector3 angularVelocity, centerOfMass;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool isKinematic, useGravity = true;
        public RigidbodyConstraints constraints;

        // Frozen axes keep no speed.
        public Vector3 velocity
        {
            get { return v; }
            set
            {
                if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) value.x = 0f;
                if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) value.y = 0f;
                if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) value.z = 0f;
                v = value;
            }
        }

        // Force and Torque act over one fixed step; Impulse at once; the mass is ignored by Acceleration and VelocityChange.
        Vector3 Change(Vector3 f, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return f * Time.fixedDeltaTime / mass;
                case ForceMode.Acceleration: return f * Time.fixedDeltaTime;
                case ForceMode.Impulse: return f / mass;
                default: return f;
            }
        }

        // A kinematic body is moved only by its transform.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) velocity += Change(force, mode);
        }

        // Pushes away from the explosion (its centre lowered by upwardsModifier for the direction), weaker with distance
        // and nothing beyond the radius (a radius of 0 reaches everywhere at full force).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = transform.position;
            float dist = Vector3.Distance(p, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            Vector3 dir = (p - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            if (dir == Vector3.zero) dir = Vector3.up;
            AddForce(dir * explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f), mode);
        }

        // Turning: the body's inertia is taken as its mass about every axis.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) angularVelocity += Change(torque, mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }
}
