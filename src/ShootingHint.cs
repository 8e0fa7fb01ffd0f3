/*
 * Shows a finger over the battle UI when the cannon activates, and removes it when aiming starts
 * or the ball is released. Handlers are added on enable and removed on disable, which also hides
 * the finger so it does not outlive the component. The isShowingHint guard stops repeated
 * activations from making a second finger.
 */
using PELSARA;
using UnityEngine;

/// <summary>
/// Shows a finger over the battle screen while the cannon is loaded and waits to be aimed, and
/// hides it when aiming starts or the ball is released.
/// </summary>
public class ShootingHint : HintComponent
{
    public GameObject fingerPrefab;
    public Vector2 fingerPosition;

    protected override void OnEnable()
    {
        base.OnEnable();
        CannonLogic.OnCannonActivated += HandleOnCannonActivated;
        CannonLogic.OnCannonStartAiming += HandleOnCannonStartAiming;
        CannonLogic.OnCannonReleased += HandleOnCannonReleased;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CannonLogic.OnCannonActivated -= HandleOnCannonActivated;
        CannonLogic.OnCannonStartAiming -= HandleOnCannonStartAiming;
        CannonLogic.OnCannonReleased -= HandleOnCannonReleased;
        HideHint();
    }

    void HandleOnCannonActivated(CannonLogic cannon)
    {
        // No finger appears unless the hint is activated and no tutorial, pause or cinematic is
        // running.
        if (IsActivated && !inTutorial && !isGamePaused && !inCinematic)
        {
            ShowHint();
        }
    }

    void HandleOnCannonStartAiming(CannonLogic cannon)
    {
        HideHint();
    }

    void HandleOnCannonReleased(GameObject ball)
    {
        HideHint();
    }

    public override void ShowHint()
    {
        if (isShowingHint)
        {
            return;
        }
        isShowingHint = true;
        hintInstance = Instantiate(fingerPrefab);
        RectTransform rect = hintInstance.GetComponent<RectTransform>();
        // Passing false keeps the prefab's own layout, so fingerPosition is an anchored offset
        // inside the battle UI.
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform, false);
        rect.anchoredPosition = fingerPosition;
    }

    public override void HideHint()
    {
        // The flag is cleared even when there is no instance, so the next activation can show a
        // finger again.
        isShowingHint = false;
        if (hintInstance != null)
        {
            Destroy(hintInstance);
            hintInstance = null;
        }
    }
}
