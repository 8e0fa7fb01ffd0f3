// Stand-in for the engine's Matrix4x4 (UnityEngine): a 4x4 matrix (mRowColumn); only the perspective projection is built.
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

        // Right-handed perspective projection to clip space -1..1; fov is the vertical angle in degrees.
        public static Matrix4x4 Perspective(float fov, float aspect, float zNear, float zFar)
        {
            float f = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f), d = zNear - zFar;
            Matrix4x4 m = default;
            m.m00 = f / aspect;
            m.m11 = f;
            m.m22 = (zFar + zNear) / d;
            m.m23 = 2f * zFar * zNear / d;
            m.m32 = -1f;
            return m;
        }
    }
}
