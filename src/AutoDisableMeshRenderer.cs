using UnityEngine;

/// <summary>
/// A border mesh shown only when asked: hidden from the start.
/// </summary>
public class AutoDisableMeshRenderer : MonoBehaviour
{
    private MeshRenderer meshRenderer;

    private void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        Hide();
    }

    public void Show()
    {
        if (meshRenderer != null)
        {
            meshRenderer.enabled = true;
        }
    }

    public void Hide()
    {
        if (meshRenderer != null)
        {
            meshRenderer.enabled = false;
        }
    }
}
