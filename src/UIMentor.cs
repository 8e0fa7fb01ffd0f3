/*
 * Shows a character dialog box on the left or right with an avatar and types its text out one
 * character at a time in a coroutine paced by unscaled time. During typing, a click after a short
 * minimum wait skips to the full text. After that, the box waits for a click, a SkipCurrent
 * trigger or a timeout, then hides. Chat plays an array of lines in order, switching sides
 * whenever the speaker changes and waiting for each box to hide before the next. isShowing,
 * shownAll, skipTrigger and the wait timers are fields shared between the Say calls, the typing
 * coroutine and the wait predicates. Only one typing coroutine runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class UIMentor : MonoBehaviour
{
    /// <summary>
    /// Screen mask behind the dialog. Awake makes it transparent, and showing a mask fades it to
    /// 0.8 alpha and lets it block raycasts.
    /// </summary>
    public Image fader;
    public Sprite placeHolder;
    #region Avatars
    /// <summary>
    /// Avatar sprites are loaded from Resources on first use and cached in the matching local
    /// fields; ClearAssetReference unloads them and clears the cache, so the next access loads them
    /// again.
    /// </summary>
    const string mentorAvatarPath = "Sprites/UI_dialog_character_mentor";
    const string pedsAvatarPath = "Sprites/UI_dialog_character_ped";
    const string pigeonAvatarPath = "Sprites/UI_dialog_character_pigeon";
    const string princessAvatarPath = "Sprites/UI_dialog_character_princess";
    const string doormanAvatarPath = "Sprites/UI_dialog_character_doorman_weekly";
    const string doorman2AvatarPath = "Sprites/UI_dialog_character_doorman_survival";
    Sprite localMentorAvatar;
    Sprite localPedsAvatar;
    Sprite localPigeonAvatar;
    Sprite localPrincessAvatar;
    Sprite localDoormanAvatar;
    Sprite localDoorman2Avatar;
    public Sprite mentorAvatar
    {
        get
        {
            // The cache is checked for null, so a path that fails to load is retried on every
            // access.
            if (localMentorAvatar == null)
            {
                localMentorAvatar = Resources.Load<Sprite>(mentorAvatarPath);
            }

            return localMentorAvatar;
        }
    }

    public Sprite pedsAvatar
    {
        get
        {
            if (localPedsAvatar == null)
            {
                localPedsAvatar = Resources.Load<Sprite>(pedsAvatarPath);
            }

            return localPedsAvatar;
        }
    }

    public Sprite pigeonAvatar
    {
        get
        {
            if (localPigeonAvatar == null)
            {
                localPigeonAvatar = Resources.Load<Sprite>(pigeonAvatarPath);
            }

            return localPigeonAvatar;
        }
    }

    public Sprite princessAvatar
    {
        get
        {
            if (localPrincessAvatar == null)
            {
                localPrincessAvatar = Resources.Load<Sprite>(princessAvatarPath);
            }

            return localPrincessAvatar;
        }
    }

    public Sprite doormanAvatar
    {
        get
        {
            if (localDoormanAvatar == null)
            {
                localDoormanAvatar = Resources.Load<Sprite>(doormanAvatarPath);
            }
            return localDoormanAvatar;
        }
    }

    public Sprite doorman2Avatar
    {
        get
        {
            if (localDoorman2Avatar == null)
            {
                localDoorman2Avatar = Resources.Load<Sprite>(doorman2AvatarPath);
            }
            return localDoorman2Avatar;
        }
    }
    #endregion

    public Animator anim;
    public Image leftAvatar;
    public Image rightAvatar;
    public Text leftText;
    public Text leftInGameText;
    public Text rightText;
    public Text rightInGameText;
    public GameObject leftDialogBox;
    public GameObject rightDialogBox;
    public GameObject leftInGameDialogBox;
    public GameObject rightInGameDialogBox;
    public RectTransform rightRect;
    public RectTransform leftRect;
    [HideInInspector]
    public bool isShowing;
    [HideInInspector]
    public bool shownAll;
    /// <summary>
    /// Seconds the box takes to slide in from off screen.
    /// </summary>
    float movingInDuation = 0.2f;
    /// <summary>
    /// Seconds of typing before a click can skip the rest of the line. Callers that pass -1 get
    /// this value and defaultMaxWait in the coroutine.
    /// </summary>
    const float defaultMinWait = 0.2f;
    /// <summary>
    /// Seconds a fully typed line stays up before it hides on its own; at 999 it stays until a
    /// click or skip trigger in practice.
    /// </summary>
    const float defaultMaxWait = 999f;
    /// <summary>
    /// Counts down across the whole line rather than per character, so once 0.2 s of typing has
    /// passed, clicks can skip.
    /// </summary>
    float minWaitTimer;
    float maxWaitTimer;
    /// <summary>
    /// Per-character countdown, reset to the speak interval after each character is added.
    /// </summary>
    float timer;
    /// <summary>
    /// Realtime pause after the full text appears before dismissal input is polled.
    /// </summary>
    const float minAfter = 0.1f;
    /// <summary>
    /// Set by SkipCurrent. SkipDialog honours it only for lines marked manualSkip, and the
    /// coroutine clears it once the line ends.
    /// </summary>
    bool skipTrigger;
    /// <summary>
    /// Seconds between typed characters for each language; overrideSpeakInterval replaces these
    /// when it is positive.
    /// </summary>
    float defaultEnInterval = 0.02f;
    float defaultJaInterval = 0.06f;
    float defaultZhInterval = 0.09f;
    /// <summary>
    /// Character limits per line for languages without spaces, on the map box and the in-game box,
    /// before a line break is inserted.
    /// </summary>
    const int maxPerLine_zh_map = 17;
    const int maxPerLine_zh_ingame = 14;
    int[] positions = { 0, -200, -400, -600, -800, -1000, -1200, -1400, -1600, -1800 };
    /// <summary>
    /// Vertical offsets as fractions of the canvas height, indexed by the type passed to
    /// SetPositions.
    /// </summary>
    float[] ratios = { 0, -0.0878f, -0.1757f, -0.2638f, -0.3514f, -0.4393f, -0.5271f, -0.615f, -0.7029f, -0.7907f };

    /// <summary>
    /// Kept so a new Say or Chat can stop the running coroutine before starting its own.
    /// </summary>
    Coroutine sayCoroutine;
    Coroutine chatCoroutine;

    /// <summary>
    /// Large phones shrink both dialog boxes to 90 percent of their scale.
    /// </summary>
    private void Awake()
    {
        this.fader.canvasRenderer.SetAlpha(0.0f);

        if (GlobalGameController.isLargePhone)
        {
            rightRect.localScale *= 0.9f;
            leftRect.localScale *= 0.9f;
        }
    }

    public void SkipCurrent()
    {
        skipTrigger = true;
    }

    #region Interface
    /// <summary>
    /// A speaker side set in the data overrides isRight. Unlike the string overload, showMask
    /// defaults to true here.
    /// </summary>
    public void Say(SingleDialogData data, bool isRight = true, bool isMovingIn = true, bool showMask = true, bool isLast = false, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait, float overrideSpeakInterval = -1.0f, Extent shakeExtent = Extent.none)
    {
        if (data.leftRight != LeftRight.none)
        {
            isRight = (data.leftRight == LeftRight.right);
        }

        Say(data.content, data.manualSkip, data.speaker, isRight, isMovingIn, showMask, isLast, _minWait, _maxWait, overrideSpeakInterval, shakeExtent);
    }

    /// <summary>
    /// Uses the in-game dialog boxes and never touches the fader; its coroutine runs with the
    /// smaller in-game line limit and leaves the mask alone when the line ends.
    /// </summary>
    public void InGameSay(SingleDialogData data, bool isRight = true, bool isMovingIn = true, bool isLast = false, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait, float overrideSpeakInterval = -1.0f, Extent shake = Extent.none)
    {
        Hide();
        if (data.leftRight != LeftRight.none)
        {
            isRight = (data.leftRight == LeftRight.right);
        }

        Text textTemp = isRight ? rightInGameText : leftInGameText;
        RectTransform rectTTemp = isRight ? rightRect : leftRect;
        Image avatarTemp = isRight ? rightAvatar : leftAvatar;

        if (isRight)
        {
            rightInGameDialogBox.SetActive(true);
            rightDialogBox.SetActive(false);
        }
        else
        {
            leftInGameDialogBox.SetActive(true);
            leftDialogBox.SetActive(false);
        }

        // Hero speakers are resolved by using the enum value as a hero ID. Other unknown speakers
        // go to ShowLog with its defaults, where editorOnly is true and nothing is shown.
        switch (data.speaker)
        {
            case CharacterAvatar.none:
                avatarTemp.sprite = null;
                break;
            case CharacterAvatar.Mentor:
                avatarTemp.sprite = mentorAvatar;
                break;
            case CharacterAvatar.Peds:
                avatarTemp.sprite = pedsAvatar;
                break;
            case CharacterAvatar.Pigeon:
                avatarTemp.sprite = pigeonAvatar;
                break;
            case CharacterAvatar.Princess:
                avatarTemp.sprite = princessAvatar;
                break;
            case CharacterAvatar.Doorman:
                avatarTemp.sprite = doormanAvatar;
                break;
            case CharacterAvatar.Doorman2:
                avatarTemp.sprite = doorman2Avatar;
                break;
            case CharacterAvatar.FireKnight:
            case CharacterAvatar.IceBear:
            case CharacterAvatar.Clown:
            case CharacterAvatar.Blacksmith:
            case CharacterAvatar.Bomber:
            case CharacterAvatar.Alien:
            case CharacterAvatar.Hunter:
            case CharacterAvatar.Twins:
                avatarTemp.sprite = GetHeroDialogIcon((int)data.speaker);
                break;
            default:
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog("Error! No avatar for " + data.speaker);
                break;
        }
        // The less and great extents play the LessShake or GreatShake state from its start on any
        // layer.
        switch (shake)
        {
            case Extent.none:
                break;
            case Extent.less1:
            case Extent.less2:
            case Extent.less3:
                anim.Play("LessShake", -1, 0.0f);
                break;
            case Extent.great1:
            case Extent.great2:
            case Extent.great3:
                anim.Play("GreatShake", -1, 0.0f);
                break;
        }

        textTemp.text = string.Empty;

        // The slide-in resets the box to its anchored origin, reads that world position as the
        // target, moves the box 1500 units off screen on its side and tweens it back. The tween
        // ignores the time scale, so it still plays while UILog has paused the game.
        if ((!isShowing) && (isMovingIn))
        {
            rectTTemp.anchoredPosition = Vector2.zero;
            Vector3 targetPos = rectTTemp.position;
            if (isRight)
            {
                rectTTemp.anchoredPosition += new Vector2(1500, 0);
            }
            else
            {
                rectTTemp.anchoredPosition += new Vector2(-1500, 0);
            }
            rectTTemp.gameObject.SetActive(true);
            iTween.MoveTo(rectTTemp.gameObject, iTween.Hash("position", targetPos, "time", movingInDuation, "ignoretimescale", true));
        }
        else
        {
            rectTTemp.gameObject.SetActive(true);
        }
        isShowing = true;

        textTemp.text = string.Empty;
        // Stops any line still typing, so two coroutines never write to the boxes at once.
        if (sayCoroutine != null)
        {
            StopCoroutine(sayCoroutine);
        }
        sayCoroutine = StartCoroutine(Say_Coroutine(data.content, textTemp, data.manualSkip, isLast, _minWait, _maxWait, overrideSpeakInterval, false, true));
    }

    public void Say(string content, bool manualSkip = false, CharacterAvatar speaker = CharacterAvatar.Mentor, bool isRight = true, bool isMovingIn = true, bool showMask = false, bool isLast = false, float _minWait = defaultMinWait, float _maxWait = defaultMaxWait, float overrideSpeakInterval = -1.0f, Extent shake = Extent.none)
    {
        // Hide clears isShowing first, so the slide-in branch below runs whenever isMovingIn is
        // true.
        Hide();

        Text textTemp;
        RectTransform rectTTemp;
        Image avatarTemp;
        if (isRight)
        {
            textTemp = rightText;
            rectTTemp = rightRect;
            avatarTemp = rightAvatar;
            rightInGameDialogBox.SetActive(false);
            rightDialogBox.SetActive(true);
        }
        else
        {
            textTemp = leftText;
            rectTTemp = leftRect;
            avatarTemp = leftAvatar;
            leftInGameDialogBox.SetActive(false);
            leftDialogBox.SetActive(true);
        }

        switch (speaker)
        {
            case CharacterAvatar.none:
                avatarTemp.sprite = null;
                break;
            case CharacterAvatar.Mentor:
                avatarTemp.sprite = mentorAvatar;
                break;
            case CharacterAvatar.Peds:
                avatarTemp.sprite = pedsAvatar;
                break;
            case CharacterAvatar.Pigeon:
                avatarTemp.sprite = pigeonAvatar;
                break;
            case CharacterAvatar.Princess:
                avatarTemp.sprite = princessAvatar;
                break;
            case CharacterAvatar.Doorman:
                avatarTemp.sprite = doormanAvatar;
                break;
            case CharacterAvatar.Doorman2:
                avatarTemp.sprite = doorman2Avatar;
                break;
            case CharacterAvatar.FireKnight:
            case CharacterAvatar.IceBear:
            case CharacterAvatar.Clown:
            case CharacterAvatar.Blacksmith:
            case CharacterAvatar.Bomber:
            case CharacterAvatar.Twins:
            case CharacterAvatar.Hunter:
            case CharacterAvatar.Alien:
                avatarTemp.sprite = GetHeroDialogIcon((int)speaker);
                break;
            default:
                Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog("Error! No avatar for " + speaker);
                break;
        }
        textTemp.text = string.Empty;

        if ((!isShowing) && (isMovingIn))
        {
            rectTTemp.anchoredPosition = Vector2.zero;
            Vector3 targetPos = rectTTemp.position;
            if (isRight)
            {
                rectTTemp.anchoredPosition += new Vector2(1500, 0);
                rectTTemp.gameObject.SetActive(true);
                iTween.MoveTo(rectTTemp.gameObject, iTween.Hash("position", targetPos, "time", movingInDuation, "ignoretimescale", true));
            }
            else
            {
                rectTTemp.anchoredPosition += new Vector2(-1500, 0);
                rectTTemp.gameObject.SetActive(true);
                iTween.MoveTo(rectTTemp.gameObject, iTween.Hash("position", targetPos, "time", movingInDuation, "ignoretimescale", true));
            }
        }
        else
        {
            rectTTemp.gameObject.SetActive(true);
        }
        // Fades the mask to 0.8 alpha over 0.3 s, ignoring the time scale, and makes it catch
        // clicks behind the dialog.
        if (showMask)
        {
            fader.CrossFadeAlpha(0.8f, 0.3f, true);
            fader.raycastTarget = true;
        }

        isShowing = true;

        switch (shake)
        {
            case Extent.none:
                break;
            case Extent.less1:
            case Extent.less2:
            case Extent.less3:
                anim.Play("LessShake", -1, 0.0f);
                break;
            case Extent.great1:
            case Extent.great2:
            case Extent.great3:
                anim.Play("GreatShake", -1, 0.0f);
                break;
            default:
                break;
        }

        textTemp.text = string.Empty;

        if (sayCoroutine != null)
        {
            StopCoroutine(sayCoroutine);
        }
        sayCoroutine = StartCoroutine(Say_Coroutine(content, textTemp, manualSkip, isLast, _minWait, _maxWait, overrideSpeakInterval));
    }

    /// <summary>
    /// Hides only the two boxes. The fader keeps its alpha, and isShowing going false is what lets
    /// ChatCoroutine move on to its next line.
    /// </summary>
    public void Hide()
    {
        isShowing = false;

        rightRect.gameObject.SetActive(false);
        leftRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// type must be 0 to 9 to index ratios. For example, type 2 on a canvas 1920 high gives -0.1757
    /// × 1920 ≈ -337.3 on y.
    /// </summary>
    public void SetPositions(int type)
    {
        gameObject.GetComponent<RectTransform>().anchoredPosition =
            new Vector2(0, ratios[type] * Singleton<UIGlobalCanvas>.Instance.GetComponent<RectTransform>().sizeDelta.y);
    }

    public void ResetPosition()
    {
        gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }
    #endregion

    /// <summary>
    /// Picks the wrapping mode and interval from the current language, then types the content into
    /// uiContent one step per timer tick. After that it sets shownAll, waits for dismissal, fades
    /// the mask out if asked and hides the boxes.
    /// </summary>
    IEnumerator Say_Coroutine(string content, Text uiContent, bool manualSkip, bool isLast, float _minWait, float _maxWait, float overrideSpeakInterval, bool needToDisableMask = true, bool inGame = false)
    {
        // Matches if the buffered step contains an ASCII letter or digit, one of the listed
        // full-width punctuation marks, or a newline. Such steps never start a forced new line.
        const string K_ENGLISH_REGEX = "[a-zA-Z0-9，。？！、：“”…～\\n]";

        bool wrapBySpace = false;
        shownAll = false;
        float defaultInterval = 0.03f;
        // English and unknown languages use Unity word wrapping, which is measured first. Japanese
        // and Chinese use overflow with manually inserted breaks. Unknown languages keep the 0.03
        // s interval.
        switch (Singleton<TextDatabase>.Instance.currentLanguage)
        {
            case Language.enUS:
                {
                    wrapBySpace = true;
                    defaultInterval = defaultEnInterval;
                    uiContent.horizontalOverflow = HorizontalWrapMode.Wrap;
                    break;
                }
            case Language.ja:
                {
                    wrapBySpace = false;
                    defaultInterval = defaultJaInterval;
                    uiContent.horizontalOverflow = HorizontalWrapMode.Overflow;
                    break;
                }
            case Language.zhCN:
            case Language.zhTW:
                {
                    wrapBySpace = false;
                    defaultInterval = defaultZhInterval;
                    uiContent.horizontalOverflow = HorizontalWrapMode.Overflow;
                    break;
                }
            default:
                {
                    wrapBySpace = true;
                    uiContent.horizontalOverflow = HorizontalWrapMode.Wrap;
                    break;
                }
        }

        float curSpeakInterval = overrideSpeakInterval > 0 ? overrideSpeakInterval : defaultInterval;

        bool getButton = false;
        // -1 is the sentinel ChatCoroutine passes for the default waits.
        if (_minWait == -1) { _minWait = defaultMinWait; }
        if (_maxWait == -1) { _maxWait = defaultMaxWait; }
        this.minWaitTimer = _minWait;
        this.maxWaitTimer = _maxWait;

        yield return null;

        bool skipping = false;
        bool firstLeft = false;
        bool firstRight = false;
        bool inTag = false;
        string suffix = string.Empty;
        int wordCount = 0;
        // Sets the full text and waits a frame so the text generator lays out the wrapped lines,
        // then records where each line starts. It then clears the text, switches to overflow and
        // retypes, adding a newline at each recorded start. A word being typed therefore stays on
        // the line it ends up on, instead of jumping lines once it grows too long.
        if (wrapBySpace)
        {
            uiContent.text = content;
            yield return null;
            var sb = new System.Text.StringBuilder((content.Length) + 10);
            List<int> lineIndex = new List<int>();
            foreach (var item in uiContent.cachedTextGenerator.lines)
            {
                lineIndex.Add(item.startCharIdx);
            }
            uiContent.text = string.Empty;
            uiContent.horizontalOverflow = HorizontalWrapMode.Overflow;
            int index = 0;
            int indexForLine = 1;
            foreach (char c in content)
            {
                if ((indexForLine < lineIndex.Count) && (index == lineIndex[indexForLine]))
                {
                    // If the content already has a newline right before this point, no second
                    // break is added.
                    if (!sb[sb.Length - 1].Equals('\n'))
                    {
                        sb.Append('\n');
                    }
                    indexForLine++;
                }
                sb.Append(c);
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Dialog, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_dialog));
                timer = curSpeakInterval;
                if (!skipping)
                {
                    // WaitUntil polls WaitForTimer each frame. Once skipping is set, later
                    // characters are appended without waiting, so the rest of the line is finished
                    // in the same frame.
                    yield return new WaitUntil(() => WaitForTimer(ref minWaitTimer, ref getButton));
                    if (getButton)
                    {
                        anim.Play("SkipCurrentBoxOnly", -1, 0.0f);
                        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Dialog, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_dialogFast));
                        skipping = true;
                    }
                }
                index++;
                uiContent.text = sb.ToString();
            }
        }
        else
        {
            // Rich-text tags are buffered into suffix rather than typed. For example, in
            // <color=red>字</color> the opening tag, the character and the closing tag all gather
            // in suffix until the second '>'. That whole run is then added as one step and counted
            // as one character, so the Text never shows half a tag.
            for (int i = 0; i < content.Length; i++)
            {
                char c = content[i];
                if (c.Equals('<'))
                {
                    if (!firstLeft)
                    {
                        inTag = true;
                        firstLeft = true;
                        suffix += c;
                        continue;
                    }
                    else
                    {
                        suffix += c;
                        firstLeft = false;
                        continue;
                    }
                }
                else if (c.Equals('>'))
                {
                    if (!firstRight)
                    {
                        firstRight = true;
                        suffix += c;
                        continue;
                    }
                    else
                    {
                        firstRight = false;
                        inTag = false;
                    }
                }
                else if (inTag)
                {
                    suffix += c;
                    continue;
                }
                suffix += c;

                // A newline step sets the count to -1, which the increment below turns into 0 for
                // the new line.
                if (suffix.Equals("\n"))
                {
                    wordCount = -1;
                }

                Regex rgx = new Regex(K_ENGLISH_REGEX);
                if (!wrapBySpace)// for No-space languages
                {
                    // On the map, once 17 steps are on a line, the next step that does not match
                    // the regex goes on a new line. If that step is punctuation such as "，" it
                    // stays on the line and the count keeps growing until a non-matching step
                    // breaks.
                    if (wordCount >= (inGame ? maxPerLine_zh_ingame : maxPerLine_zh_map))
                    {
                        if (!rgx.IsMatch(suffix))
                        {
                            uiContent.text += '\n';
                            wordCount = 0;
                        }
                    }
                }
                wordCount++;

                uiContent.text += suffix;
                suffix = string.Empty;
                AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Dialog, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_dialog));
                timer = curSpeakInterval;
                if (!skipping)
                {
                    yield return new WaitUntil(() => WaitForTimer(ref minWaitTimer, ref getButton));
                    if (getButton)
                    {
                        anim.Play("SkipCurrentBoxOnly", -1, 0.0f);
                        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Dialog, SingleInstance<AudioDictionary>.Instance.getAudioClip(AudioDictionary.audioKey.ui_dialogFast));
                        skipping = true;
                    }
                }
                else
                {
                    // After a skip, zhCN and jaJPMachine still add one step per frame, while other
                    // languages finish the line in the same frame.
                    switch (Singleton<TextDatabase>.Instance.currentLanguage)
                    {
                        case Language.zhCN:
                        case Language.jaJPMachine:
                            {
                                yield return null;
                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }
        // ChatCoroutine waits on this flag to fire its callback once the last line is fully typed.
        shownAll = true;

        yield return new WaitForSecondsRealtime(minAfter);
        // _maxWait is counted down by SkipDialog through the ref on each poll.
        yield return new WaitUntil(() => { return SkipDialog(manualSkip, ref _maxWait); });
        // Clears any trigger that was set during this line so it cannot end the next line.
        if (skipTrigger)
        {
            skipTrigger = false;
        }
        // Each Say line fades the mask out when it ends, and the next line with showMask fades it
        // back in. InGameSay passes false here.
        if (needToDisableMask)
        {
            fader.CrossFadeAlpha(0f, 0.3f, true);
            fader.raycastTarget = false;
        }

        Hide();
    }

    /// <summary>
    /// Returns true when the per-character timer has run out. It also returns true and sets
    /// getButton on a click, but only once min has dropped below 0 and the waiting panel is not
    /// shown. Both counters fall by unscaled time, so typing keeps pace while the game is paused.
    /// </summary>
    bool WaitForTimer(ref float min, ref bool getButton)
    {
        if (timer <= 0)
        {
            return true;
        }
        if ((min < 0) && (Input.GetMouseButtonDown(0)) && !Singleton<UIGlobalCanvas>.Instance.waitingPanel.foreground.activeInHierarchy)
        {
            getButton = true;
            return true;
        }
        min -= Time.unscaledDeltaTime;
        timer -= Time.unscaledDeltaTime;
        return false;
    }

    /// <summary>
    /// max is checked before it is decremented, so a line hides on the first poll after its wait
    /// reaches zero. Lines marked manualSkip ignore clicks and end only on skipTrigger or timeout.
    /// Other lines end on a click while the waiting panel is hidden.
    /// </summary>
    bool SkipDialog(bool manualSkip, ref float max)
    {
        bool timeOut = false;
        bool getButton = false;
        if (max <= 0)
        {
            timeOut = true;
        }
        max -= Time.unscaledDeltaTime;
        if (manualSkip)
        {
            if (skipTrigger)
            {
                return true;
            }
        }
        else if ((Input.GetMouseButtonDown(0)) && (!Singleton<UIGlobalCanvas>.Instance.waitingPanel.foreground.activeInHierarchy))
        {
            getButton = true;
        }
        return getButton ? true : timeOut;
    }

    /// <summary>
    /// Stopping the old chat and hiding first means a new chat replaces a running one; the old
    /// typing coroutine is stopped by the first Say.
    /// </summary>
    public void Chat(SingleDialogData[] dialogs, int position = 0, bool showMask = true, bool isMovingIn = true)
    {
        if (chatCoroutine != null)
        {
            StopCoroutine(chatCoroutine);
        }
        Hide();

        chatCoroutine = StartCoroutine(ChatCoroutine(dialogs, position, showMask, isMovingIn));
    }

    /// <summary>
    /// Reads dialogs[0] unguarded, so the array needs at least one line.
    /// </summary>
    public IEnumerator ChatCoroutine(SingleDialogData[] dialogs, int position = 0, bool showMask = true, bool isMovingIn = true, Action shownAllCallback = null)
    {
        bool isRight = true;
        CharacterAvatar speaker = dialogs[0].speaker;

        SetPositions(position);

        if (showMask)
        {
            fader.CrossFadeAlpha(0.8f, 0.3f, true);
            fader.raycastTarget = true;
        }

        for (int i = 0; i < dialogs.Length; i++)
        {
            SingleDialogData sd = dialogs[i];
            // The first speaker is placed on the right, and the side flips on each change of
            // speaker. For speakers A, A, B, A the boxes are right, right, left, right.
            if (sd.speaker != speaker)
            {
                //change team!
                isRight = !isRight;
            }
            speaker = sd.speaker;

            // -1 for both waits selects the defaults in the coroutine. The line's own speech rate
            // and shake are passed through, and only the final line is flagged isLast.
            Say(sd, isRight, isMovingIn, showMask, (i == (dialogs.Length - 1)), -1, -1, sd.speechRate, sd.shake);

            // The callback runs once the last line is fully typed, before it is dismissed.
            if ((i == (dialogs.Length - 1)) && (shownAllCallback != null))
            {
                yield return new WaitUntil(() => { return shownAll; });
                shownAllCallback();
            }

            // Moves on only after the typing coroutine calls Hide, which clears isShowing.
            yield return new WaitWhile(() => { return isShowing; });
        }

        if (showMask)
        {
            fader.CrossFadeAlpha(0f, 0.3f, true);
            fader.raycastTarget = false;
        }
    }

    /// <summary>
    /// Searches the current player's hero inventory, then the hero sequence, then the global hero
    /// pool for the ID. If none has it, the result is null and the avatar shows no sprite.
    /// </summary>
    Sprite GetHeroDialogIcon(int id)
    {
        Hero target = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroInventory.Heros.Find(h => h.ID == id);
        if (target != null)
        {
            return target.DialogIcon;
        }
        target = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence.heros.Find(h => h.ID == id);
        if (target != null)
        {
            return target.DialogIcon;
        }

        target = Singleton<HeroPool>.Instance.GetHero(id);
        if (target != null)
        {
            return target.DialogIcon;
        }

        return null;
    }

    /// <summary>
    /// Unloads the cached avatars and clears the cache so the getters load them again on next use.
    /// </summary>
    public void ClearAssetReference()
    {
        Resources.UnloadAsset(localMentorAvatar);
        Resources.UnloadAsset(localPedsAvatar);
        Resources.UnloadAsset(localPrincessAvatar);
        Resources.UnloadAsset(localPigeonAvatar);
        Resources.UnloadAsset(localDoormanAvatar);
        Resources.UnloadAsset(localDoorman2Avatar);

        localMentorAvatar = null;
        localPedsAvatar = null;
        localPrincessAvatar = null;
        localPigeonAvatar = null;
        localDoormanAvatar = null;
        localDoorman2Avatar = null;
    }
}
