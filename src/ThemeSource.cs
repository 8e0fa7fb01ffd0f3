/*
 * Caches the first child MeshRenderer on enable and returns its material, or null if there is
 * none.
 */
using UnityEngine;

public class ThemeSource: MonoBehaviour {
	protected MeshRenderer materialSource;

	void OnEnable() {
		materialSource = this.GetComponentInChildren<MeshRenderer> ();
	}

	public Material getMaterial() {
		if (materialSource != null) {
			return materialSource.material;
		}
		return null;
	}

}
