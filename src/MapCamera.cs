/*
 * Drives a map camera that scrolls along world Z. Each frame it holds the camera within soft Z
 * bounds using spring-back forces. It also turns vertical mouse or first-touch drags into
 * rigidbody forces and raycasts each press and release to detect taps on level points. A tap that
 * stays under the drag threshold runs HitLevelPoint, which focuses the camera through
 * FocusToPosition, waits, then selects the point and sets hasMenu; hasMenu, isFocusing and the
 * other checks in isMapInteractionBlocked then gate all input. When MapManager reports a loaded
 * map, it places the camera, the pointer indicator and any queued unlock sequence, while
 * quickFocusCalculations shows or hides three park images by distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs a Rigidbody on the same GameObject: drags and bounds move the camera only through forces
/// on it, while focus tweens move the transform directly.
/// </summary>
public class MapCamera : MonoBehaviour
{
    /// <summary>
    /// Scales each frame's pointer delta in pixels; a 50 px move at 0.4 becomes 20, which adds 20
    /// to totalDrag and a force of 20000 along Z.
    /// </summary>
    public float sensibility = 0.4f;

    /// <summary>
    /// Taken from Camera.main and used for tap raycasts and MoveToTransform; drags and focus tweens
    /// move this component's own transform instead.
    /// </summary>
    private Camera m_Camera;

    public float xMin = 100f;

    public float xMax = 200f;

    /// <summary>
    /// zMin and zMax are soft Z bounds: past them RestrictCameraPosition adds a restoring force
    /// each frame, and it hard-clamps maximumOvershoot further out.
    /// </summary>
    public float zMin = 50f;

    public float zMax = 150f;

    /// <summary>
    /// With the defaults (zMin 50, zMax 150) the hard Z range is 40 to 160.
    /// </summary>
    public float maximumOvershoot = 10f;

    //The multiplier that defines how fast the camera will snap back after overshooting the border.
    public float overshootMultiplier = 10f;

    //Defines how much panning up should focus the camera above the level.
    public Vector3 cameraFocusOffset = new Vector3(1f, 7f, -4.5f);

    //Defines the maximum value that the focusing can increment
    public Vector3 maxFocusOffset = new Vector3(0f, 3f, -3f);

    //The duration of the focus on the point when the current level is changed.
    public float focusOnJustFinishedLevelDuration = 1f;

    //The duration of the focus on a new point.
    public float focusDuration = 0.5f;

    //The duration to focus when dropping a new point.
    public float focusNewLevelDuration = 1f;

    //The duration to wait while new level is dropping.
    public float waitForNewLevelDropDuration = 1.5f;

    //Should update the latest levelpoint park image?
    private bool latestShouldPop = true;

    //Should update the survival mode park image?
    private bool survivalShouldPop = true;

    //Should update the weekly mode park image?
    private bool weeklyShouldPop = true;


    /// <summary>
    /// hitLPForceWait holds HitLevelPoint before it opens the menu, and dropLPForceWait holds
    /// UnlockNewLevelQueue before it starts; this class only reads them.
    /// </summary>
    [Header("External References")]
    
    public bool hitLPForceWait;
    public bool dropLPForceWait;

    /// <summary>
    /// Holds the previous frame's pointer screen position, so dragDiff is a per-frame delta; the
    /// reset to the world position when blocked is overwritten by the next press.
    /// </summary>
    private Vector3 startPosition;
    /// <summary>
    /// Set on press and cleared only when input is blocked or a menu opens, so it stays true after
    /// a release.
    /// </summary>
    private bool isDragging;
    /// <summary>
    /// True only while FocusToPosition waits out its tween; it also makes overlapping focus
    /// requests return at once.
    /// </summary>
    private bool isFocusing;
    /// <summary>
    /// Set by HitLevelPoint once a point is selected and cleared by CancelMenu or setHasMenu; while
    /// true, map input is blocked.
    /// </summary>
    private bool hasMenu;
    /// <summary>
    /// Until the map-loaded handler sets this, Update only clamps the position.
    /// </summary>
    private bool isMapLoaded;
    
    //Vector to store camera's current displacement.
    private Vector3 dragDiff;

    private Rigidbody m_RigidBody;

    //Reference for the pointer that points to the currentPoint in the map.
    public GameObject pointerPrefab;

    /// <summary>
    /// Raised in HitLevelPoint after the focus starts but before the menu wait, so subscribers see
    /// the point before SelectLevelPoint runs.
    /// </summary>
    public static Action<LevelPoint> OnHitLevelPoint;
    //Reference to the park images
    public GameObject latestUIReference;
    public GameObject survivalUIReference;
    /// <summary>
    /// The survival and weekly LevelPointScene references are cached in the map-loaded handler;
    /// their active state gates the matching park images.
    /// </summary>
    [HideInInspector]
    private LevelPointScene survivalLPSReference;
    public GameObject weeklyUIReference;
    [HideInInspector]
    private LevelPointScene weeklyLPSReference;
    //Distance up the map from the currentLevelPoint that the camera needs to be to stop displaying the park image.
    public float minPosZCloseDistance = 0f;
    //Distance down the map from the currentLevelPoint that the camera needs to be to stop displaying the park image.
    public float minNegZCloseDistance = 0f;

    //Used to determine which is the farthest point
    public int largestID;

    /// <summary>
    /// Set by placeIndicator; while null, quickFocusCalculations does nothing, and focusOnCurrent
    /// needs it set.
    /// </summary>
    LevelPoint farthestPoint;

    /// <summary>
    /// The one indicator instance this class created; it is destroyed before a new one is placed.
    /// </summary>
    GameObject pointerReference;

    /// <summary>
    /// The level point under the pointer at press time; a release over that same point counts as a
    /// tap. It is cleared when a press or release misses, when drag reaches the threshold, or when
    /// input is blocked.
    /// </summary>
    private LevelPoint storedLevelPoint;

    //Distance that the mouse needs to be dragged in order for the camera to not press a level point.
    public float minimumDragNeededForLevelTouch;

    public float minimumHorizontalDrag;

    /// <summary>
    /// Sum of scaled drag magnitudes, reset to 0 only when a press lands on a level point other
    /// than storedLevelPoint.
    /// </summary>
    public float totalDrag;

    /// <summary>
    /// Last point passed to HitLevelPoint past its early-progress guard.
    /// </summary>
    private LevelPoint currentLevelPoint;
    
    /// <summary>
    /// Subscribes to static events; OnDisable removes the same handlers so a disabled camera gets
    /// no callbacks.
    /// </summary>
    void OnEnable()
    {
        MapManager.OnMapLoaded += Handle_MapManager_OnMapLoaded;

        MapCanvas.OnUIPrepareBattlePanelClosed += MapCanvas_OnUIPrepareBattlePanelClosed;
    }

    void OnDisable()
    {
        MapManager.OnMapLoaded -= Handle_MapManager_OnMapLoaded;

        MapCanvas.OnUIPrepareBattlePanelClosed -= MapCanvas_OnUIPrepareBattlePanelClosed;
    }

    public void setHasMenu(bool value){
        hasMenu = value;
    }

    void Start()
    {
        m_Camera = Camera.main;

        m_RigidBody = GetComponent<Rigidbody>();

        isFocusing = false;
        hasMenu = false;
    }

    void Update()
    {
        // Clamping runs before the loaded check so the bounds and their spring-back forces apply
        // even before the map exists.
        transform.position = RestrictCameraPosition(transform.position);

        if (!isMapLoaded)
        {
            return;
        }
        // Runs before the blocked check, so park images keep updating during focus tweens and
        // unlock sequences.
        quickFocusCalculations();
        //Since we cannot interact with the map reset all values.
        if (isMapInteractionBlocked())
        {

            isDragging = false;

            startPosition= transform.position;

            dragDiff = Vector3.zero;

            storedLevelPoint = null;

            return;
        }
        // Desktop tap detection. The raycast hits a child collider, so the level point is read
        // from the hit's parent and may be null for other objects. Example: press on A, move a
        // little, release on A → HitLevelPoint(A); if drag reached the threshold in between,
        // storedLevelPoint was cleared and the release does nothing.
        if(!Input.touchSupported){

            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0)){
                if(Physics.Raycast(m_Camera.ScreenPointToRay(Input.mousePosition),out RaycastHit lvlHit ) && lvlHit.transform.parent != null){
                    LevelPoint levPo = lvlHit.transform.parent.GetComponent<LevelPoint>();
                    if(Input.GetMouseButtonDown(0)){
                        if(storedLevelPoint != levPo){
                            totalDrag = 0;
                            storedLevelPoint = levPo;
                        }
                    } else if(Input.GetMouseButtonUp(0)){
                        if(levPo != null && levPo == storedLevelPoint){
                            StartCoroutine(HitLevelPoint(storedLevelPoint));
                        }
                    }
                }else{
                    // A press or release over nothing clears the stored point, so pressing A and
                    // releasing on empty ground cancels the tap.
                    storedLevelPoint = null;
                }
            }
        }

        // Mirrors the mouse path using only the first touch's Began and Ended phases.
        if(Input.touchSupported && Input.touchCount>0){

            if(Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Ended){
                if(Physics.Raycast(m_Camera.ScreenPointToRay(Input.GetTouch(0).position),out RaycastHit lvlHit ) && lvlHit.transform.parent != null){
                    LevelPoint levPo = lvlHit.transform.parent.GetComponent<LevelPoint>();
                    if(Input.GetTouch(0).phase == TouchPhase.Began){
                        if(storedLevelPoint != levPo){
                            totalDrag = 0;
                            storedLevelPoint = levPo;
                        }
                    } else if(Input.GetTouch(0).phase == TouchPhase.Ended){
                        if(levPo != null && levPo == storedLevelPoint){
                            StartCoroutine(HitLevelPoint(storedLevelPoint));
                        }
                    }
                }else{
                    storedLevelPoint = null;
                }
            }
        }

        //Stop function if the tutorial is still disabling map draging
        if (isMapLoaded && !Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.tutorialData.hasUnlockedMapDrag)
        {
            return;
        }

        // dragDiff becomes the pointer movement since the previous frame; a still mouse gives
        // zero.
        if (!Input.touchSupported)
        {
            if (Input.GetMouseButtonDown(0))
            {
                startPosition = Input.mousePosition;
                isDragging = true;
            }

            if (isDragging && Input.GetMouseButton(0))
            {
                dragDiff = Input.mousePosition - startPosition;
                startPosition = Input.mousePosition;
            }
        }
        else
        {
            // Only the first touch drives dragging; further fingers are ignored.
            if (Input.touchSupported && Input.touchCount >= 1)
            {
                TouchPhase phase = Input.GetTouch(0).phase;

                if (phase == TouchPhase.Began)
                {
                    startPosition = new Vector3(Input.GetTouch(0).position.x, Input.GetTouch(0).position.y,
                        0);
                    isDragging = true;
                }

                if (isDragging)
                {
                    // A Stationary touch yields a zero delta, stopping new force while the finger
                    // rests.
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Stationary)
                    {
                        Vector3 newPos = new Vector3(Input.GetTouch(0).position.x,
                            Input.GetTouch(0).position.y, 0);
                        dragDiff = newPos - startPosition;
                        startPosition = newPos;
                    }
                }
            }
        }

        if (isDragging)
        {
            // After a mouse release or touch end dragDiff is no longer refreshed, so this scaling
            // shrinks the leftover delta every frame: 50, 20, 8, 3.2 at 0.4.
            dragDiff *= sensibility;
            totalDrag += dragDiff.magnitude;

            // With a threshold of 30 and sensibility 0.4, about 75 px of pointer movement cancels
            // the pending tap.
            if (totalDrag >= minimumDragNeededForLevelTouch)
            {
                storedLevelPoint = null;
            }

            // Only vertical screen motion is used: dragging up (positive y) pushes the camera
            // toward lower Z, scaled by 1000.
            m_RigidBody.AddForce(new Vector3(0, 0, -dragDiff.y) * 1000);
        }
    }

    /// <summary>
    /// Any one of the four conditions blocks input; Update then resets all drag and tap state each
    /// frame.
    /// </summary>
    public bool isMapInteractionBlocked(){
        return hasMenu || isFocusing || PinballUtility.Instance.MovieMaskInstance != null || InputController.IsTouchOverUI();
    }

    /// <summary>
    /// Adds a force proportional to the overshoot, then clamps Z. Example: zMin 50, multiplier 10,
    /// overshoot 10: z 45 gets a +50 Z force; z 35 is also returned as 40. The caller must assign
    /// the returned vector.
    /// </summary>
    private Vector3 RestrictCameraPosition(Vector3 pos)
    {
        if (pos.z < zMin)
        {
            m_RigidBody.AddForce(new Vector3(0, 0, Mathf.Abs(pos.z - zMin)) * overshootMultiplier);
        }

        if (pos.z > zMax)
        {
            m_RigidBody.AddForce(new Vector3(0, 0, -Mathf.Abs(pos.z - zMax)) * overshootMultiplier);
        }

        pos = new Vector3(pos.x, pos.y, Mathf.Clamp(pos.z, zMin - maximumOvershoot, zMax + maximumOvershoot));
        return pos;
    }

    /// <summary>
    /// Moves Camera.main, not this transform, by a fixed per-frame step taken from the first
    /// frame's deltaTime; e.g. distance 10, duration 0.5, deltaTime 0.02 gives 0.4 per frame, about
    /// 25 frames. It stops within 0.01 units and 0.01 degrees.
    /// </summary>
    public IEnumerator MoveToTransform(Vector3 vector, Quaternion rotation, float duration)
    {
        float stepPosition = (Vector3.Distance(m_Camera.transform.position, vector) / duration) * Time.deltaTime;
        float stepRotation = (Quaternion.Angle(m_Camera.transform.rotation, rotation) / duration) * Time.deltaTime;
        yield return null;
        while (Vector3.Distance(m_Camera.transform.position, vector) > 0.01 ||
               Quaternion.Angle(m_Camera.transform.rotation, rotation) > 0.01)
        {
            m_Camera.transform.position = Vector3.MoveTowards(m_Camera.transform.position, vector, stepPosition);
            m_Camera.transform.rotation = Quaternion.RotateTowards(m_Camera.transform.rotation, rotation, stepRotation);
            yield return null;
        }
    }

    public IEnumerator HitLevelPoint(LevelPoint levelPoint)
    {

        // While the farthest reached point id is below 3, tapping any point at or below it only
        // starts a dialog: farthest 2, tap id 1 → dialog; tap id 3 → proceeds.
        if (Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId < 3 && levelPoint.id <= Singleton<GlobalGameController>.Instance.CurrentPlayer.currentSave.mapData.farthestLevelPointId)
        {
            Singleton<DialogEventManager>.Instance.StartChat("c1_d7a",false,false, 2);
            yield break;
        }

        currentLevelPoint = levelPoint;
        levelPoint.Select(true);
        // If another focus is already running, this call returns at once and the camera does not
        // retarget, but the wait below still waits for that focus.
        StartCoroutine(FocusToPosition(levelPoint.transform.position + cameraFocusOffset));
        OnHitLevelPoint?.Invoke(levelPoint);
        // The menu flag is set only after focus ends, no other menu is open and the external hold
        // is released; input stays blocked until CancelMenu.
        while (isFocusing || hasMenu || hitLPForceWait)
        {
            yield return null;
        }
        isDragging = false;
        hasMenu = true;
        MapManager.Instance.currentMap.SelectLevelPoint(levelPoint);

    }

    public IEnumerator UnlockNewLevelQueue(List<LevelPoint> pointList)
    {
        //Wait until force wait is false.
        yield return new WaitWhile(() => dropLPForceWait);
        // The movie mask blocks map input through isMapInteractionBlocked for the whole unlock
        // sequence.
        PinballUtility.Instance.CreateMovieMask();
        yield return new WaitForSeconds(focusOnJustFinishedLevelDuration);

        var map = MapManager.Instance.currentMap;
        if (pointList.Count > 0)
        {
            int unlockedPathCount = 0;
            //Show dotted path from previous point to unlocked point.
            foreach(LevelPointPath path in map.pathList) {
                if(path.endLevelPoint != null && path.endLevelPoint.LevelProgressData != null)
                {
                    if(path.endLevelPoint.LevelProgressData.st == LevelStatus.justUnlocked)
                    {
                        // Paths to just-unlocked points start staggered: the nth starts after n ×
                        // waitForNewLevelDropDuration, so with 1.5 the third starts at 3 s.
                        path.ActivatePath(focusDuration, unlockedPathCount * waitForNewLevelDropDuration);
                        unlockedPathCount++;
                    }
                }
            }
            Vector3 pos = pointList[0].transform.position;
            pos += cameraFocusOffset;
            // The first point is focused alone and unlocked 0.3 s after the camera arrives.
            yield return StartCoroutine(FocusToPosition(pos, true));
            yield return new WaitForSeconds(0.3f);
            pointList[0].Unlock();
            yield return new WaitForSeconds(waitForNewLevelDropDuration);
        }

        if (pointList.Count > 1)
        {
            // The remaining points share one view at their averaged position and unlock 0.5 s
            // apart; the first point is included in the average.
            Vector3 pos = GetCenterPointOfLevelPoints(pointList);
            yield return StartCoroutine(FocusToPosition(pos, true));
            for (int i = 1; i < pointList.Count; i++)
            {
                pointList[i].Unlock();
                yield return new WaitForSeconds(0.5f);
            }

            yield return new WaitForSeconds(waitForNewLevelDropDuration);

        }

        //Clear it for the next time we want to unlock some levels
        PinballUtility.Instance.DestroyMovieMask();
        // When started from the map-loaded handler, pointList is this same list, so it is emptied
        // too.
        map.interestedLevels.Clear();
    }

    /// <summary>
    /// Tweens only Y and Z and forces X to 0; callers pass a position that already includes
    /// cameraFocusOffset. It waits the duration rather than tween completion, and while a focus
    /// runs, new requests are dropped.
    /// </summary>
    public IEnumerator FocusToPosition(Vector3 position, bool unlockNewLevel = false)
    {
        if (isFocusing)
        {
            yield break;
        }

        isFocusing = true;
        float duration = unlockNewLevel ? focusNewLevelDuration : focusDuration;

        iTween.MoveTo(gameObject,
            iTween.Hash("position", new Vector3(0f,position.y,position.z),
                        "time", duration,
                        "easetype", iTween.EaseType.easeInOutSine));
        yield return new WaitForSeconds(duration);

        isFocusing = false;
    }

    /// <summary>
    /// Clearing hasMenu releases HitLevelPoint's wait and unblocks map input.
    /// </summary>
    public void CancelMenu(float delay = 0)
    {
        hasMenu = false;
    }

    //Returns the average position of a group of level points.
    Vector3 GetCenterPointOfLevelPoints(List<LevelPoint> list)
    {
        Vector3 average = Vector3.zero;
        for (int i = 0; i < list.Count; i++)
        {
            average += list[i].transform.position;
        }

        average.y = 0f;
        average.x /= list.Count;
        average.z /= list.Count;
        average += cameraFocusOffset;
        return average;

    }

    /// <summary>
    /// The camera starts at the current point's Z plus the offset, e.g. z 120 → (1, 7, 115.5),
    /// clamped; isMapLoaded is set even without a current point.
    /// </summary>
    void Handle_MapManager_OnMapLoaded(Map map)
    {
        if (map.currentPoint != null)
        {
            Vector3 currentPointLocation = map.currentPoint.transform.position;
            transform.position =
                RestrictCameraPosition(new Vector3(0, 0, currentPointLocation.z) + cameraFocusOffset);
            placeIndicator();
        }

        isMapLoaded = true;
        // These cached references must exist before quickFocusCalculations reads them.
        survivalLPSReference = map.survivalStartLevelPoint.GetComponent<LevelPoint>().LevelPointScene;
        weeklyLPSReference = map.weeklyLevelPoint.GetComponent<LevelPoint>().LevelPointScene;

        if (map.interestedLevels.Count > 0)
        {
            StartCoroutine(UnlockNewLevelQueue(map.interestedLevels));            
        }

    }

    /// <summary>
    /// Needs currentMap.currentPoint non-null; the map-loaded handler calls it only then. The
    /// pointer is parented without keeping its world position, then placed at indicator_offset in
    /// the point's local space.
    /// </summary>
    public void placeIndicator() {
        if(pointerReference != null){
            Destroy(pointerReference);
        }
        LevelPoint currentLvl = MapManager.Instance.currentMap.currentPoint;
        farthestPoint = findMostRecentlyPlayedLevelPoint();
        farthestPoint = findActiveLevelPointWithLargestID(MapManager.Instance.currentMap);
        if(!currentLvl.didCreateIndicator){
            var tempObj = Instantiate(pointerPrefab, currentLvl.indicator_offset, Quaternion.Euler(Vector3.zero));
            tempObj.transform.SetParent(currentLvl.transform, false);
            tempObj.transform.localPosition = currentLvl.indicator_offset + new Vector3(0f, 0f, 0);
            pointerReference = tempObj;
        }
    }

    LevelPoint findMostRecentlyPlayedLevelPoint()
    {
        return MapManager.Instance.currentMap.currentPoint;
    }

    /// <summary>
    /// Skips Puzzle and Hero points and keeps the active one with id strictly between 0 and
    /// largestID; with largestID 10 and active ids 3, 7, 12 it returns 7, and null if none qualify.
    /// </summary>
    LevelPoint findActiveLevelPointWithLargestID(Map map)
    {
        int currentLargest = 0;
        LevelPoint levelReference = null;
        foreach (LevelPoint lp in map.levelPoints)
        {
            if (lp.type == LevelPointType.Puzzle || lp.type == LevelPointType.Hero)
            {
                continue;
            }
            if (lp.isActiveAndEnabled == true 
                && lp.LevelPointScene.gameObject.activeSelf == true 
                && lp.id > currentLargest 
                && lp.id < largestID)
            {
                levelReference = lp;
                currentLargest = lp.id;
            }
        }

        return levelReference;
    }

    void MapCanvas_OnUIPrepareBattlePanelClosed(LevelPoint obj)
    {
        CancelMenu();
    }

    /// <summary>
    /// Entering a MapZone trigger starts that zone's transition; trigger events rely on this
    /// object's Rigidbody.
    /// </summary>
    private void OnTriggerEnter(Collider coll)
    {
        if (coll.GetComponent<MapZone>() != null)
        {
            MapZone zone = coll.GetComponent<MapZone>();
            zone.beginTransition();
        }
    }

    /// <summary>
    /// Targets farthestPoint from placeIndicator, not the map's current point.
    /// </summary>
    public void focusOnCurrent(){
        StartCoroutine(FocusToPosition(farthestPoint.transform.position + cameraFocusOffset));
    }

    public void focusOnSurvival()
    {
        StartCoroutine(FocusToPosition(MapManager.Instance.currentMap.survivalStartLevelPoint.transform.position +
                                       cameraFocusOffset));
    }

    public void FocusOnWeekly()
    {
        StartCoroutine(FocusToPosition(MapManager.Instance.currentMap.weeklyLevelPoint.transform.position +
                                       cameraFocusOffset));
    }

    /// <summary>
    /// Handles three targets the same way: the side of the target on Z picks minNegZCloseDistance
    /// or minPosZCloseDistance, compared to the full 3D distance. Farther than that (and, for
    /// survival and weekly, with the scene active), the image is shown and popped once, then
    /// latched until the camera comes back within range, which hides it and re-arms. Example:
    /// threshold 20, camera 30 away → one pop. Pops wait for the map to be Initialized.
    /// </summary>
    void quickFocusCalculations(){
        if(farthestPoint != null){
            //Latest level point calculations
            if(transform.position.z < farthestPoint.transform.position.z){
                if((transform.position-farthestPoint.transform.position).magnitude>minNegZCloseDistance){
                    if(latestShouldPop && MapManager.Instance.currentMap.Initialized){
                        latestUIReference.gameObject.SetActive(true);
                        latestUIReference.GetComponent<UISpritePop>().Pop();
                        latestShouldPop = false;
                    }
                }else{
                    latestUIReference.gameObject.SetActive(false);
                    latestShouldPop = true;
                }
            }else{
                if((transform.position-farthestPoint.transform.position).magnitude>minPosZCloseDistance){
                    if(latestShouldPop && MapManager.Instance.currentMap.Initialized){
                        latestUIReference.gameObject.SetActive(true);
                        latestUIReference.GetComponent<UISpritePop>().Pop();
                        latestShouldPop = false;
                    }
                }else{
                    latestUIReference.gameObject.SetActive(false);
                    latestShouldPop = true;
                }
            }

            //Survival points calculations
            if (transform.position.z < MapManager.Instance.currentMap.survivalStartLevelPoint.transform.position.z)
            {
                if ((transform.position - MapManager.Instance.currentMap.survivalStartLevelPoint.transform.position)
                    .magnitude > minNegZCloseDistance && survivalLPSReference.gameObject.activeSelf)
                {
                    if (survivalShouldPop && MapManager.Instance.currentMap.Initialized)
                    {
                        survivalUIReference.gameObject.SetActive(true);
                        survivalUIReference.GetComponent<UISpritePop>().Pop();
                        survivalShouldPop = false;
                    }
                }
                else
                {
                    survivalUIReference.gameObject.SetActive(false);
                    survivalShouldPop = true;
                }
            }
            else
            {
                if ((transform.position - MapManager.Instance.currentMap.survivalStartLevelPoint.transform.position)
                    .magnitude > minPosZCloseDistance && survivalLPSReference.gameObject.activeSelf)
                {
                    if (survivalShouldPop && MapManager.Instance.currentMap.Initialized)
                    {
                        survivalUIReference.gameObject.SetActive(true);
                        survivalUIReference.GetComponent<UISpritePop>().Pop();
                        survivalShouldPop = false;
                    }
                }
                else
                {
                    survivalUIReference.gameObject.SetActive(false);
                    survivalShouldPop = true;
                }
            }

            //Weekly points calculations
            if (transform.position.z < MapManager.Instance.currentMap.weeklyLevelPoint.transform.position.z)
            {
                if ((transform.position - MapManager.Instance.currentMap.weeklyLevelPoint.transform.position)
                    .magnitude > minNegZCloseDistance && weeklyLPSReference.gameObject.activeSelf)
                {
                    if (weeklyShouldPop && MapManager.Instance.currentMap.Initialized)
                    {
                        weeklyUIReference.gameObject.SetActive(true);
                        weeklyUIReference.GetComponent<UISpritePop>().Pop();
                        weeklyShouldPop = false;
                    }
                }
                else
                {
                    weeklyUIReference.gameObject.SetActive(false);
                    weeklyShouldPop = true;
                }
            }
            else if ((transform.position - MapManager.Instance.currentMap.weeklyLevelPoint.transform.position)
                     .magnitude > minPosZCloseDistance && weeklyLPSReference.gameObject.activeSelf)
            {
                if (weeklyShouldPop && MapManager.Instance.currentMap.Initialized)
                {
                    weeklyUIReference.gameObject.SetActive(true);
                    weeklyUIReference.GetComponent<UISpritePop>().Pop();
                    weeklyShouldPop = false;
                }
            }
            else
            {
                weeklyUIReference.gameObject.SetActive(false);
                weeklyShouldPop = true;
            }
        }
    }
}
