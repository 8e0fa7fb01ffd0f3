/*
 * Flickers a disco ball. Every interval it switches the emissive texture between two UV offsets
 * and takes a random color from the gradient for both the material and the nearby light. At the
 * same time it switches the light between its full range and a reduced range.
 */
using UnityEngine;

public class DiscoBallLight : MonoBehaviour {

	private Renderer m_Renderer;
    private int emissiveTexID;
    private int emissiveColorID;
	private float changeEmissiveUVTimer;
	public float changeEmissiveUVInterval = 0.5f;

    /// <summary>
    /// Starts at 1, so the first change moves away from the zero offset.
    /// </summary>
    private int id = 1;
    private Vector2[] uv;

    public Gradient lightColor;
    private Light m_Light;
    private float lightRadius;
    public float lightRadiusDiff = 0.5f;

	void Awake () {
        m_Renderer = GetComponent<Renderer>();
        emissiveTexID = Shader.PropertyToID("_EmissiveTex");
        emissiveColorID = Shader.PropertyToID("_EmissiveColor");

        uv = new Vector2[2];
        uv[0] = Vector2.zero;
        uv[1] = new Vector2(0, 0.5f);
		changeEmissiveUVTimer = changeEmissiveUVInterval;

        // Looks for the light among the parent's children; with no light found, the component
        // disables itself.
        m_Light = transform.parent.GetComponentInChildren<Light>();
        if(m_Light != null)
        {
            lightRadius = m_Light.range;
        }
        else
        {
            this.enabled = false;
        }
	}
	
	void Update () {
        if (m_Light == null) { return; }
        if (changeEmissiveUVTimer > 0) {
			changeEmissiveUVTimer -= Time.deltaTime;
		} else if (changeEmissiveUVTimer < 0) {
			changeEmissiveUVTimer = changeEmissiveUVInterval;
            var clr = lightColor.Evaluate(Random.Range(0.0f, 1.0f));
            m_Renderer.material.SetTextureOffset("_EmissiveTex", uv[id]);
            m_Renderer.material.SetColor(emissiveColorID, clr);
            if (m_Light != null)
            {
                // The range follows the offset: id 0 uses the original range, and id 1 multiplies
                // it by lightRadiusDiff, so 10 × 0.5 = 5.
                m_Light.range = (id == 0) ? lightRadius : lightRadius * lightRadiusDiff;
                m_Light.color = clr;
            }
            id++;
            if(id >= uv.Length) { id = 0; }
		}
	}
}
