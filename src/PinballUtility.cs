/*
 * Scene-wide helper for presentation effects: pooled text and icon popups, camera shakes, slow
 * motion, short pauses, and overlays such as the movie mask, speed line and cinematic title. Start
 * caches the shake, slow-motion and pause components it finds in the scene. Methods that use them
 * therefore need Start to have run and those components to exist. Popups come from
 * BattleController's pool and are parented under WorldUILogic or BattleUILogic. Flags stop a
 * second movie mask or speed line from being created while one exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Instances come through SingleInstance, and the protected constructor keeps outside code from
/// calling new on this class.
/// </summary>
public class PinballUtility : SingleInstance<PinballUtility>
{
    public Canvas canvas;

    public GameObject popupIndicator;

    public GameObject popupImageIndicator;

    private CameraShakeLanvirel mainCameraShake;

    private CameraShakeFov cameraShakeFov;

    public SlowMotion slowMotion;

    private ShortPause shortPause;

    private bool movieMaskCreated = false;

    public GameObject movieMaskPrefab;

    public GameObject moveMaskLargePrefab;

    private GameObject movieMaskInstance;

    private bool speedLineCreated = false;

    private GameObject speedLineInstance;

    /// <summary>
    /// PopupIndicatorByScreenRatio adds this to the y ratio, lifting those popups by 8% of the
    /// screen height.
    /// </summary>
    private float floatingIndicatorHeight = 0.08f;
    public float defaultPopupPositionOffset = 50f;

    /// <summary>
    /// Sets the upper bound of the random size boost in PopupIndicator: 0.3 lets random popups
    /// reach 1.3 times fontSize.
    /// </summary>
    public float sizeOffset = 0.3f;

    public int defaultFontSize { get; set; }

    public GameObject ui_finger_prefab;

    [Header("Cinematic Title")]
    public GameObject cinematic_title_prefab;

    private GameObject cinematic_title_instance;

    /// <summary>
    /// As a field initializer, the path is resolved when the component is constructed, before Awake
    /// or Start.
    /// </summary>
    private string speedLinePrefab = GlobalGameAssetManager.GetResourcePath("Speedline", PrefabsGenre.UI);

    protected PinballUtility()
    {
    }

    public GameObject MovieMaskInstance
    {
        get
        {
            return movieMaskInstance;
        }
    }

    void Start()
    {
        mainCameraShake = FindObjectOfType<CameraShakeLanvirel>();
        cameraShakeFov = FindObjectOfType<CameraShakeFov>();
        slowMotion = FindObjectOfType<SlowMotion>();
        shortPause = FindObjectOfType<ShortPause>();
    }

    public UIDynamicText PopupInWorldCanvas(Vector3 pos, string txt, Color color, float size = 1f, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal)
    {
        GameObject tmp = BattleController.Instance.gameObjectPool.Spawn(popupIndicator, pos, Quaternion.identity);
        tmp.transform.SetParent(WorldUILogic.Instance.transform, true);
        // Parenting with worldPositionStays true also rewrites local scale to keep the old world
        // size, so local scale is reset here to follow the parent.
        tmp.transform.localScale = Vector3.one;
        
        var dynamicText = tmp.GetComponent<UIDynamicText>();
        if (dynamicText != null)
        {
            dynamicText.Popup(txt, color, size, style);
        }
        // This is null when the spawned object has no UIDynamicText.
        return dynamicText;
    }

    public void PopupIndicator(Vector2 screenPosition, string txt, float fontSize, bool isRandom, Color color, float _posOffset = 0f, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal)
    {
        float x = 0f, y = 0f;
        if (isRandom)
        {
            // The random jitter spans plus or minus _posOffset horizontally but only half of that
            // vertically.
            x = UnityEngine.Random.Range(screenPosition.x - _posOffset, screenPosition.x + _posOffset);
            y = UnityEngine.Random.Range(screenPosition.y - _posOffset * 0.5f, screenPosition.y + _posOffset * 0.5f);
        }
        else
        {
            x = screenPosition.x;
            y = screenPosition.y;
        }
        
        // Limit position
        x = Mathf.Clamp(x, Screen.width * 0.05f, Screen.width * 0.95f);
        // Keeps the popup within 5% to 95% of the screen; on a screen 1920 wide, x = 10 becomes
        // 96.
        y = Mathf.Clamp(y, Screen.height * 0.05f, Screen.height * 0.95f);
        
        // Size effect
        float size = isRandom ? UnityEngine.Random.Range(1f, 1f * (1f + this.sizeOffset)) : 1f;

        Vector3 t = new Vector3(x, y, 0f);
        GameObject tmp = BattleController.Instance.gameObjectPool.Spawn(popupIndicator, t, Quaternion.identity);
        // With worldPositionStays false the spawn point is kept as a local position, so the next
        // line sets the pixel coordinates back as the world position.
        tmp.transform.SetParent(BattleUILogic.Instance.floatIndicators, false);
        tmp.transform.position = t;
        
        var dynamicText = tmp.GetComponent<UIDynamicText>();
        if (dynamicText != null)
        {
            dynamicText.Popup(txt, color, fontSize * size, style);
        }
    }

    public void PopupIndicatorByScreenRatio(float x, float y, string txt, float fontSize, bool isRandom, Color color, float _posOffset, UIDynamicText.PopupStyle style = UIDynamicText.PopupStyle.normal)
    {
        // x and y are screen fractions. On 1920 by 1080, x 0.5 and y 0.2 become (960, 0.28 * 1080
        // = 302.4).
        PopupIndicator(new Vector2(x * Screen.width, (floatingIndicatorHeight + y) * Screen.height), txt, fontSize, isRandom, color, _posOffset, style);
    }

    public void FloatingIndicator(float xx, float yy, string txt, float size = 1f, Color color = default(Color))
    {
        // This clamp is narrower than PopupIndicator's: 5% to 90% of each screen dimension.
        float tmp_xx = Mathf.Clamp(xx, Screen.width * 0.05f, Screen.width * 0.9f);
        float tmp_yy = Mathf.Clamp(yy, Screen.height * 0.05f, Screen.height * 0.9f);

        GameObject tmp = BattleController.Instance.gameObjectPool.Spawn(popupIndicator, new Vector3(tmp_xx, tmp_yy, 0), Quaternion.identity);
        tmp.transform.SetParent(BattleUILogic.Instance.floatIndicators, true);
        
        var dynamicText = tmp.GetComponent<UIDynamicText>();
        if (dynamicText != null)
        {
            dynamicText.FloatUp(txt, color, size, true);
        }
    }

    public void FloatingIndicator(float xx, float yy, string txt, Color color = default(Color))
    {
        // The overloads without a size use 55. The Vector3 overloads first convert the world point
        // through Camera.main.
        FloatingIndicator(xx, yy, txt, 55f, color);
    }

    public void FloatingIndicator(Vector3 t, string txt, float size, Color color = default(Color))
    {
        Vector3 t2 = Camera.main.WorldToScreenPoint(t);
        FloatingIndicator(t2.x, t2.y, txt, size, color);
    }

    public void FloatingIndicator(Vector3 t, string txt, Color color = default(Color))
    {
        FloatingIndicator(Camera.main.WorldToScreenPoint(t), txt, 55f, color);
    }

    public void PopupImageIndicator(Vector3 pos, Sprite image, float scale)
    {
        // Assigning to a Vector2 drops the screen-space depth before spawning.
        Vector2 t2 = Camera.main.WorldToScreenPoint(pos);
        GameObject tmp = BattleController.Instance.gameObjectPool.Spawn(popupImageIndicator, t2, Quaternion.identity);
        tmp.transform.SetParent(BattleUILogic.Instance.floatIndicators, true);
        tmp.transform.position = t2;
        tmp.transform.localScale = Vector3.one * scale;
        
        var dynamicText = tmp.GetComponent<UIDynamicText>();
        if (dynamicText != null)
        {
            dynamicText.SetIcon(image);
            // Starts the popup after the icon is set, with empty text, white color and scale as
            // its size.
            dynamicText.Popup(string.Empty, Color.white, scale);
        }
    }

    public void CameraShake(float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0, bool unscaleTime = false)
    {
        // If a shake is already running, the call is ignored and its parameters are dropped, so
        // the running shake keeps its own settings.
        if (!mainCameraShake.ifShake)
        {
            mainCameraShake.ifShake = true;
            mainCameraShake.damperMode = damperMode;
            mainCameraShake.frequency = frequency;
            mainCameraShake.duration = duration;
            mainCameraShake.offsetScale = offsetScale;
            mainCameraShake.unscaleTime = unscaleTime;
        }
    }

    public void CameraShakeStopPrevious(float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0)
    {
        // Unlike CameraShake, this always restarts. unscaleTime is not written, so its previous
        // value carries over.
        mainCameraShake.stopShake();

        mainCameraShake.ifShake = true;
        mainCameraShake.damperMode = damperMode;
        mainCameraShake.frequency = frequency;
        mainCameraShake.duration = duration;
        mainCameraShake.offsetScale = offsetScale;
    }

    /// <summary>
    /// Works on a shake component passed in rather than the cached one. It also skips a busy shake
    /// and leaves unscaleTime unchanged.
    /// </summary>
    public static void CameraShake(CameraShakeLanvirel cameraShake, float duration = 1f, float offsetScale = 0.5f, float frequency = 30f, int damperMode = 0)
    {
        if (!cameraShake.ifShake)
        {
            cameraShake.ifShake = true;
            cameraShake.damperMode = damperMode;
            cameraShake.frequency = 30f;
            cameraShake.duration = duration;
            cameraShake.offsetScale = offsetScale;
        }
    }

    public void StartCameraShakeFov(float duration = 0.5f, float frequency = 10f, float offsetScale = 5f,
                                    float damp = 0.9f, CameraShakeFov.Mode mode = CameraShakeFov.Mode.fix)
    {
        // Does nothing when Start found no CameraShakeFov. Otherwise it restarts even if a shake
        // is in progress.
        if (cameraShakeFov != null)
        {
            cameraShakeFov.mode = mode;
            cameraShakeFov.InShake = true;
            cameraShakeFov.duration = duration;
            cameraShakeFov.frequency = frequency;
            cameraShakeFov.offsetScale = offsetScale;
            cameraShakeFov.dampMultiplier = damp;
        }
    }

    public void SlowMotionOctagonAdjust(float slowTimeLength = 1f, float slowTimeValueMin = 0.1f, float slowTime1 = 0.1f, float slowTime2 = 0.1f)
    {
        // Only writes settings on the SlowMotion component and raises its slowTimeTrigger flag;
        // nothing here waits or restores time.
        slowMotion.slowTimeType = SlowMotion.SlowTimeType.OctagonAdjust;
        slowMotion.slowTime1 = slowTime1;
        slowMotion.slowTime2 = slowTime2;
        slowMotion.slowTimeTrigger = true;
        slowMotion.slowTimeLength = slowTimeLength;
        slowMotion.slowTimeValueMin = slowTimeValueMin;
    }

    /// <summary>
    /// Unlike the octagon variant, slowTime1 and slowTime2 keep their previous values.
    /// </summary>
    public void SlowMotionInstant(float slowTimeValueMin = 0.1f, float slowTimeLength = 10000000000000f)
    {
        slowMotion.slowTimeType = SlowMotion.SlowTimeType.Instant;
        slowMotion.slowTimeTrigger = true;
        slowMotion.slowTimeLength = slowTimeLength;
        slowMotion.slowTimeValueMin = slowTimeValueMin;
    }

    public void StopSlowMotion()
    {
        slowMotion.Reset();
    }

    public void ShortPause(float sTime = 0.5f)
    {
        shortPause.OnShortPause(sTime);
    }

    public void CreateMovieMask(MovieMaskStyle movieMaskStyle = MovieMaskStyle.normal)
    {
        // The style matters only when no mask exists yet; a later call with another style keeps
        // the current mask.
        var prefab = (movieMaskStyle == MovieMaskStyle.large) ? moveMaskLargePrefab : movieMaskPrefab;
        
        if (!movieMaskCreated)
        {
            movieMaskCreated = true;
            movieMaskInstance = Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
            if (canvas == null)
            {
                Canvas curCanvas = null;
                if (GlobalGameController.currentScene.Equals("MapCore"))
                {
                    curCanvas = MapCanvas.Instance.canvasOverlay;
                }
                else if (GlobalGameController.currentScene.Equals("BattleScene"))
                {
                    curCanvas = BattleUILogic.Instance.MyCanvas;
                }
                else
                {
                    Canvas[] canvases = FindObjectsOfType<Canvas>();

                    // Falls back to the canvas with the highest sortingOrder. The strict
                    // comparison keeps the first of equal canvases, and if none exceeds -100,
                    // index 0 is used.
                    int curSortOrder = -100;
                    int targetIndex = 0;
                    for (int i = 0; i < canvases.Length; ++i)
                    {
                        if (canvases[i].sortingOrder > curSortOrder)
                        {
                            curSortOrder = canvases[i].sortingOrder;
                            targetIndex = i;
                        }
                    }

                    curCanvas = canvases[targetIndex];
                }
                // Passing false keeps the prefab's local layout relative to the chosen canvas.
                movieMaskInstance.transform.SetParent(curCanvas.transform, false);
            }
            else
            {
                movieMaskInstance.transform.SetParent(canvas.transform, false);
            }
            // The last sibling is drawn after the others, so the mask covers the rest of that
            // canvas.
            movieMaskInstance.transform.SetAsLastSibling();
        }
    }

    public void DestroyMovieMask()
    {
        if (movieMaskCreated)
        {
            // The flag clears at once, so CreateMovieMask can make a new mask while this one is
            // still fading out.
            movieMaskCreated = false;
            if (movieMaskInstance != null)
            {
                movieMaskInstance.GetComponent<MovieMaskGroup>().FadeOutAndDestroy();
            }
        }
    }

    public void DestroyMovieMaskInstantly()
    {
        if (movieMaskCreated)
        {
            movieMaskCreated = false;
            if (movieMaskInstance != null)
            {
                Destroy(movieMaskInstance);
            }
        }
    }

    public void CreateSpeedLine()
    {
        if (!speedLineCreated)
        {
            speedLineCreated = true;
            speedLineInstance = GlobalGameAssetManager.LoadAndInstantiate(speedLinePrefab);
            speedLineInstance.transform.SetParent(BattleUILogic.Instance.transform, false);
            // After parenting, the speed line is counted in childCount, so childCount - 3 leaves
            // two siblings after it. With 10 children it moves to index 7 and is drawn beneath
            // indices 8 and 9.
            speedLineInstance.transform.SetSiblingIndex(BattleUILogic.Instance.transform.childCount - 3);
        }
    }

    public void DestroySpeedLine()
    {
        if (speedLineCreated)
        {
            speedLineCreated = false;
            Destroy(speedLineInstance);
        }
    }

    public GameObject ShowFingerHint(Vector3 pos, bool inWorldCoordinate = true, float size = 1f)
    {
        if (ui_finger_prefab != null)
        {
            GameObject hint_instance = Instantiate(ui_finger_prefab, pos, ui_finger_prefab.transform.rotation);
            hint_instance.transform.SetParent(WorldUILogic.Instance.transform, true);
            // Deactivating around the scale change makes the instance run OnDisable and OnEnable
            // again once it has its final size.
            hint_instance.SetActive(false);

            hint_instance.transform.localScale = Vector3.one * size;

            hint_instance.SetActive(true);
            try
            {
                // A missing HintAnimLogic throws here; the exception is logged and the hint is
                // still returned.
                hint_instance.GetComponent<HintAnimLogic>().SetTrigAnim(3);
            }
            catch (System.NullReferenceException e)
            {
                Debug.LogException(e);
            }
            
            return hint_instance;
        }

        return null;
    }

    public GameObject ShowCinematicTitle(string content = "", float duration = 3f, float offsetY = 0f)
    {
        if (cinematic_title_prefab != null)
        {
            // Any title on screen is hidden and forgotten before a new one is made, so only the
            // newest is tracked.
            if (cinematic_title_instance != null)
            {
                cinematic_title_instance.GetComponent<BossCinematicUI>().HideBossName();
                cinematic_title_instance = null;
            }
            
            if (cinematic_title_instance == null)
            {
                cinematic_title_instance = Instantiate(cinematic_title_prefab, cinematic_title_prefab.transform.position, cinematic_title_prefab.transform.rotation);
                cinematic_title_instance.GetComponent<BossCinematicUI>().ShowBossName(content, duration);
                if (offsetY != 0f)
                {
                    // Applied after ShowBossName. A zero offset leaves the prefab's position.
                    cinematic_title_instance.transform.localPosition += Vector3.up * offsetY;
                }
            }
        }

        // Without a prefab, the current title is returned unchanged, and it may be null.
        return cinematic_title_instance;
    }

    public void DestroyCinematicTitle()
    {
        if (cinematic_title_instance != null)
        {
            // This only hides through BossCinematicUI and drops the reference; no Destroy call
            // happens here.
            cinematic_title_instance.GetComponent<BossCinematicUI>().HideBossName();
            cinematic_title_instance = null;
        }
    }
}
