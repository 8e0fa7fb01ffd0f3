using UnityEngine;

/// <summary>
/// One piece of a ball switch: a ball hit turns it on (or back off, when toggleOnHit), unless its
/// state is locked, and tells onHit.
/// </summary>
public class MultistageObject : MonoBehaviour, IBallHit
{
    public delegate void OnHit(MultistageObject sender, bool isActive);
    public static event OnHit onHit;

    public bool isActive;
    public bool lockState;
    public bool toggleOnHit;
    public GameObject activeIndicator;

    void Update()
    {
        if (activeIndicator != null && activeIndicator.activeSelf != isActive)
            activeIndicator.SetActive(isActive);
    }

    public void OnBallHit(Collider ball, Vector3 position)
    {
        if (lockState)
            return;
        isActive = toggleOnHit ? !isActive : true;
        if (onHit != null)
            onHit(this, isActive);
    }

    public void reset()
    {
        if (!lockState)
            isActive = false;
    }
}
