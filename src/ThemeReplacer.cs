using UnityEngine;

// where this script is attached to, it will be replaced with the appropriate material
public class ThemeReplacer: MonoBehaviour {
	static string[] materialNames_Crate = new string[] {
		"prop_general_crate_mat",
		"prop_general_crate_blue_mat",
	};

	public ThemeReplacer() {}

	public void replaceMaterial(Material newMaterial)
	{
		ParticleSystemRenderer[] pSR = this.GetComponentsInChildren<ParticleSystemRenderer> ();
		foreach (ParticleSystemRenderer ren in pSR) {
			foreach (string part in materialNames_Crate) {
				// Prefix match, so instanced names such as "... (Instance)" still match; the
				// length check keeps Substring from throwing.
				if (part.Length <= ren.sharedMaterial.name.Length && part == ren.sharedMaterial.name.Substring(0, part.Length)) {
					// The same passed material is tinted and shared by every matching renderer.
					newMaterial.color = Color.white;
					ren.material = newMaterial;
				}
			}
		}
	}

}
