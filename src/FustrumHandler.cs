/*
 * Only culling sees a taller frustum: before culling the camera gets a perspective matrix whose
 * vertical angle is scaled by 1 + extraCullheight, and OnPreRender restores the normal projection
 * for drawing.
 */
using UnityEngine;

public class FustrumHandler : MonoBehaviour {

	[Range (0.0f, 1.0f)]
	public float extraCullheight;
	public new Camera camera;
	public float newarr;
	private void Start()
	{
		if (camera == null)
		{
			camera = GetComponent<Camera>();
		}
	}

	private void OnPreCull()
	{
		float aspect = camera.aspect;
		float fov = camera.fieldOfView;
		float tan = Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
		float tan_tanaspect = tan * aspect;

		float new_fov = fov * (1.0f + extraCullheight);
		float new_tan = Mathf.Tan(new_fov * Mathf.Deg2Rad * 0.5f);
		// Keeps horizontal width fixed: tan(half fov) times aspect is divided by the new tangent;
		// newarr is then added on top.
		float new_aspect = tan_tanaspect / new_tan + newarr;

		camera.projectionMatrix = Matrix4x4.Perspective(new_fov, new_aspect, camera.nearClipPlane, camera.farClipPlane);
	}

	private void OnPreRender()
	{
		camera.ResetProjectionMatrix();
	}
}
