/*
 * Creates speech bubbles from two prefab styles and places them in one of three ways: under a UI
 * anchor, on the global screen canvas, or in the world-space dialog panel, where they turn toward
 * the camera. Every show method picks the prefab with the same switch, instantiates a fresh copy,
 * positions it and calls StartDialog, which takes over the bubble's text and lifetime. The caller
 * gets the new bubble back. The hero helpers turn a hero or an index into an anchor from the
 * battle UI's hero sequence, then route through ShowDialogByAnchor.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialogManager : Singleton<DialogManager> {

    public enum DialogBubbleStyle {
        none,
        upperLeft_mid,
        lowerRight_small
    }
    
    RectTransform canvas;
    /// <summary>
    /// Resolved on first read and cached, so UIGlobalCanvas must exist by the time a screen-canvas
    /// bubble is shown.
    /// </summary>
    public RectTransform Canvas { 
        get
        {
            if (canvas == null)
            {
                canvas = UIGlobalCanvas.Instance.GetComponent<RectTransform>();
            }

            return canvas;
        }
    }

    public UIDialogBubble uiDialogBubble_lowRight_small;
    public UIDialogBubble uiDialogBubble_upperLeft_mid;
    /// <summary>
    /// Every world-canvas call overwrites this, so it only ever refers to the look-at component of
    /// the most recently created world bubble.
    /// </summary>
    public AlwaysLookAtCamera lookatCameraComp;

    const float defaultMinWait = 0.2f;
    const float defaultMaxWait = 999;
    const float minAfter = 0.2f;

    protected DialogManager() { }

    public UIDialogBubble ShowDialogByAnchor(RectTransform anchor, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, Color fontColor, Color bubbleColor, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait) {
        UIDialogBubble uiBubble;
        switch (bubbleStyle) {
            // Any unlisted style, including none, falls through to the small lower-right prefab;
            // the other two methods use the same switch.
            default:
            case DialogBubbleStyle.lowerRight_small: uiBubble = uiDialogBubble_lowRight_small; break;
            case DialogBubbleStyle.upperLeft_mid: uiBubble = uiDialogBubble_upperLeft_mid; break;
        }

        var b = GameObject.Instantiate<UIDialogBubble>(uiBubble);

        // Passing false keeps the prefab's local position, rotation and scale, so the bubble is
        // laid out relative to the anchor rather than where it was spawned.
        b.transform.SetParent(anchor, false);
        b.transform.localPosition += (Vector3)offset;

        b.StartDialog(txt, _minWait, _maxWait, false, bubbleColor, fontColor);

        return b;
    }

    /// <summary>
    /// 显示与ui对话
    /// </summary>
    /// <param name="position">世界位置</param>
    /// <param name="offset">偏移量</param>
    /// <param name="txt">文本</param>
    /// <param name="bubbleStyle">对话气泡类型</param>
    public UIDialogBubble ShowDialog(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, Color fontColor, Color bubbleColor, UIDialogBubble.Style _style = UIDialogBubble.Style.typing, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait) {
        UIDialogBubble uiBubble;
        switch (bubbleStyle) {
            default:
            case DialogBubbleStyle.lowerRight_small: uiBubble = uiDialogBubble_lowRight_small; break;
            case DialogBubbleStyle.upperLeft_mid: uiBubble = uiDialogBubble_upperLeft_mid; break;
        }
        // Only x and y are kept; the z of position is dropped.
        Vector2 finalPos = new Vector2(position.x + offset.x, position.y + offset.y); 
        UIDialogBubble b = GameObject.Instantiate<UIDialogBubble>(uiBubble);
        RectTransform rect = b.GetComponent<RectTransform>();

        // The bubble has no parent yet, so this also sets its local position, and SetParent with
        // false keeps that local value. finalPos therefore ends up measured inside the canvas
        // rather than in world space: position (100, 50, 0) with offset (10, 20) gives local (110,
        // 70, 0).
        rect.position = finalPos;
        rect.SetParent(Canvas, false);
        // Forces unit scale whatever scale the prefab carries.
        rect.localScale = Vector3.one;

        b.StartDialog(txt, _minWait, _maxWait, false, bubbleColor, fontColor, _style);

        return b;
    }

    public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, UIDialogBubble.Style _style = UIDialogBubble.Style.typing,  float _minWait = defaultMinWait, float _maxWait = defaultMaxWait, float bubbleSize = 1) {
        // Forwards with null begin and over callbacks. The null literals cannot convert to
        // UIDialogBubble.Style, so the call resolves to the overload that takes the two Actions.
        return ShowDialogInWorldCanvas(position, offset, txt, bubbleStyle, null, null, _style, _minWait, _maxWait, bubbleSize);
    }

    /// <summary>
    /// Shortcut where only the size can be changed; it uses typing style and the default wait
    /// range.
    /// </summary>
    public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, float bubbleSize = 1) {
        return ShowDialogInWorldCanvas(position, offset, txt, bubbleStyle, null, null, UIDialogBubble.Style.typing, defaultMinWait, defaultMaxWait, bubbleSize);
    }

    public UIDialogBubble ShowDialogInWorldCanvas(Vector3 position, Vector2 offset, string txt, DialogBubbleStyle bubbleStyle, System.Action OnDialogBegan, System.Action OnDialogOver, UIDialogBubble.Style _style = UIDialogBubble.Style.typing,  float _minWait = defaultMinWait, float _maxWait = defaultMaxWait, float bubbleSize = 1) {
        UIDialogBubble uiBubble;
        switch (bubbleStyle) {
            default:
            case DialogBubbleStyle.lowerRight_small: uiBubble = uiDialogBubble_lowRight_small; break;
            case DialogBubbleStyle.upperLeft_mid: uiBubble = uiDialogBubble_upperLeft_mid; break;
        }
        // Here the full Vector3 is kept, and the offset adds only to x and y.
        Vector3 finalPos = position + (Vector3)offset;
        UIDialogBubble b = GameObject.Instantiate<UIDialogBubble>(uiBubble);
        // Each bubble gets its own look-at component, added only if the prefab lacks one. Its
        // maxDistanceToCamera is set to 30 on every call.
        lookatCameraComp = b.GetOrAddComponent<AlwaysLookAtCamera>();
        lookatCameraComp.maxDistanceToCamera = 30;
        RectTransform rect = b.GetComponent<RectTransform>();

        rect.transform.position = finalPos;
        // SetParent keeps the world position here, so finalPos stays a world point inside the
        // dialog panel. The next line then replaces whatever scale the parenting produced; a
        // bubbleSize of worldCanvasSmallBubbleSize gives 0.7 on every axis.
        rect.SetParent(SingleInstance<WorldUILogic>.Instance.dialogPanel);
        rect.localScale = Vector3.one * bubbleSize;

        // Callbacks are assigned before StartDialog so they are already in place when the dialog
        // starts.
        b.OnDialogBegan = OnDialogBegan;
        b.OnDialogOver = OnDialogOver;
        b.StartDialog(txt, _minWait, _maxWait, true, _style);

        return b;
    }

    public const float worldCanvasSmallBubbleSize = 0.7f;

    /// <summary>
    /// 发送无行为的对话，对话会在minWait到maxWait的时间内随机结束
    /// </summary>
    public UIDialogBubble FirstHeroFastDialog(string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait) {

        // Always uses the first hero anchor, with no offset and black text on a white bubble.
        var heroAvator = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors[0];
        var dialog = this.ShowDialogByAnchor(heroAvator, new Vector2(0f, 0f), text, DialogBubbleStyle.upperLeft_mid, Color.black, Color.white, _minWait, _maxWait);
        
        return dialog;
    }

    /// <summary>
    /// 发送无行为的对话，对话会在minWait到maxWait的时间内随机结束
    /// </summary>
    public UIDialogBubble HeroIconFastDialog(int id, string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait) {

        RectTransform heroAvator = null;
        // With three anchors, id 1 uses anchor 1. With a single anchor, any id that is out of
        // range, such as 2, falls back to anchor 0. With two anchors, id 5 logs an error and
        // returns null, so callers must handle null.
        if (id < SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors.Count)
        {
            heroAvator = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors[id];
        }
        else if (SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors.Count == 1)
        {
            heroAvator = SingleInstance<BattleUILogic>.Instance.heroSequenceUI.heroDialogAnchors[0];
        }
        else {
            Debug.LogErrorFormat("Failed to find hero ui anchor of id {0}", id);
            return null;
        }

        var dialog = this.ShowDialogByAnchor(heroAvator, new Vector2(-50f, 0f), text, DialogBubbleStyle.upperLeft_mid, Color.black, Color.white, _minWait, _maxWait);

        return dialog;
    }

    public UIDialogBubble HeroIconFastDialog(Hero hero, string text, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait) {
        // The hero's place in the current player's hero list is used directly as the anchor index,
        // so the anchors must follow the order of that list. A hero that is not in the list gives
        // -1 and a null result.
        int index = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.FindIndex(h => h == hero);
        if (index > -1)
        {
            return HeroIconFastDialog(index, text, _minWait, _maxWait);
        }
        else {
            return null;
        }
    } 
}
