/*
 * Full-screen dimming overlay for tutorials that fades in and out and reports being shown, hidden
 * and clicked through static events. Show fades the alpha to 0.5, or to 0.8 when darkMask is set,
 * and turns on raycast blocking so taps land here. Hide fades to zero and stops blocking. The
 * sibling index recorded in Awake lets callers move the mask in the hierarchy and later put it
 * back.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UITutorialScreenMask : SingleInstance<UITutorialScreenMask>, IPointerDownHandler
{
    public static event Action OnScreenMaskShown;
    public static event Action OnScreenMaskClicked;
    public static event Action OnScreenMaskHide;

    public bool darkMask = false;

    private bool inTutorial = false;

    private Animator anim;
    private Image image;
    private int originalSiblingIndex;

    private bool interactable = true;

    private void Awake()
    {
        image = GetComponent<Image>();
        EnableImage();
        // The mask starts fully transparent and click-through, so the enabled image shows nothing
        // until Show is called.
        image.canvasRenderer.SetAlpha(0);
        image.raycastTarget = false;
        originalSiblingIndex = transform.GetSiblingIndex();
    }

    public void OnPointerDown(PointerEventData data)
    {
        // While interactable is false, taps are swallowed without raising OnScreenMaskClicked.
        if (!interactable)
        {
            return;
        }
        if (OnScreenMaskClicked != null)
        {
            OnScreenMaskClicked();
        }
    }

    public void Hide()
    {
        image.CrossFadeAlpha(0f, 0.3f, true);
        image.raycastTarget = false;
        if (OnScreenMaskHide != null)
        {
            OnScreenMaskHide();
        }
    }

    public void Show()
    {
        float alpha = 0.5f;
        if(darkMask)
        {
            alpha = 0.8f;
        }

        image.CrossFadeAlpha(alpha, 0.3f, true);
        image.raycastTarget = true;
        if (OnScreenMaskShown != null)
        {
            OnScreenMaskShown();
        }
    }

    public void EnableImage()
    {
        image.enabled = true;
    }

    public void DisableImage()
    {
        image.enabled = false;
    }

    public void ResetToOriginalSiblingIndex()
    {
        transform.SetSiblingIndex(originalSiblingIndex);
    }


}
