using UnityEngine;

/// <summary>
/// Shows and hides its object.
/// </summary>
public class UI_ToggleGameObject : MonoBehaviour
{
    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
