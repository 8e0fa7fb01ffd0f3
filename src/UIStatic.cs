using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI helpers shared by the tutorials and the battle texts.
/// </summary>
public static class UIStatic
{
    /// <summary>
    /// The colour of good news in battle texts.
    /// </summary>
    public static readonly Color UI_color_positive = new Color(0f, 1f, 0f, 1f);

    /// <summary>
    /// A point of a UI element's rectangle in world space: the middle of its top edge for top,
    /// else its centre.
    /// </summary>
    public static Vector3 GetWorldPositionOfUIRect(Transform uiTransform, UIRectPoint point)
    {
        RectTransform rectTransform = uiTransform as RectTransform;
        if (rectTransform == null)
        {
            return uiTransform.position;
        }
        Rect rect = rectTransform.rect;
        Vector3 local = new Vector3(rect.x + rect.width / 2f, rect.y + rect.height / 2f, 0f);
        if (point == UIRectPoint.top)
        {
            local.y = rect.y + rect.height;
        }
        return rectTransform.TransformPoint(local);
    }

    /// <summary>
    /// Darkens the map but for the button: the replace button is laid over it at the focus size
    /// and presses the button when pressed.
    /// </summary>
    public static void FocusMapUIButtonAndRegisterReplaceButton(Button button, Button replaceButton, float focusSize)
    {
        replaceButton.transform.position = button.transform.position;
        RectTransform replaceRect = replaceButton.transform as RectTransform;
        if (replaceRect != null)
        {
            replaceRect.sizeDelta = new Vector2(focusSize, focusSize);
        }
        replaceButton.onClick.AddListener(() => button.onClick.Invoke());
        if (SingleInstance<UITutorialScreenMask>.Instance != null)
        {
            SingleInstance<UITutorialScreenMask>.Instance.Show();
        }
    }
}
