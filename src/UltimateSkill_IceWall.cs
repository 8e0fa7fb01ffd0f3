/*
 * Lets the player draw an ice wall during a timed input phase and then builds the wall from the
 * drawn path. Casting resets the drawing state, and a coroutine polls input every frame.
 * CheckPlayerInput turns drag movement into evenly spaced path nodes in spawnPositions and tracks
 * the total drawn length. Releasing too early calls ForceRedraw; reaching the length cap, or
 * releasing after enough length, calls FinishQTE, which starts SpawnWall on the BattleController.
 * SpawnWall groups the nodes into wall units one per frame and ends the cast. It then waits out
 * the wall duration and, at max level, places one water patch at the average position of the
 * surviving walls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using System;
using UnityEngine.EventSystems;

public class UltimateSkill_IceWall : UltimateSkill
{ 
    [Header("Icewall")]
    public float durationIncrement = 2;
    public int base_maxWallLength = 18;
    public int maxWallLengthIncrement = 3;
    /// <summary>
    /// Maximum drawable length grows by maxWallLengthIncrement for each level above 1; with the
    /// defaults, level 1 gives 18 and level 3 gives 18 + 2 * 3 = 24.
    /// </summary>
    int maxWallLength { get { return base_maxWallLength + (level - 1) * maxWallLengthIncrement; } }

    public bool showIcewallPath = true;
    public GameObject icewall_path_prefab;
    public GameObject mark_prefab;

    public GameObject icewall_prefab;
    public GameObject ui_hint_prefab;

    /// <summary>
    /// Minimum horizontal distance that SpawnWall adds up across path nodes before it places the
    /// next wall unit; with 0.3 node spacing that is roughly one unit for every four nodes.
    /// </summary>
    private float minDistanceBetweenWallUnit = 1.2f;
    /// <summary>
    /// Spacing between recorded path nodes; the finger must move more than this from
    /// lastSpawnPosition before any node is added.
    /// </summary>
    float maxNodeDistance = 0.3f;
    int maxNodeCount;
    Vector3[] icewall_path_nodes;
    /// <summary>
    /// Number of 0.3-spaced nodes that fit in the current maximum length, about 60 at level 1.
    /// Awake sizes icewall_path_nodes from the length at that moment, and the recount in
    /// SkillHintCoroutine does not resize the array.
    /// </summary>
    int CalculateMaxNodeCount()
    {
        return Mathf.CeilToInt(maxWallLength / maxNodeDistance);
    }

    /// <summary>
    /// Release threshold as a fraction of maxWallLength: at length 18, a stroke of 3.6 or less is
    /// rejected and must be redrawn. SetMinDistanceRatio changes it.
    /// </summary>
    float minDistanceRatio = 0.2f;

    [Header("Refresh retrieve ball cd")]
    public bool resetBallistaCooldown;

    [Header("Melt")]
    public bool generateWaterSurface;
    public float waterSurface_duration = 10;
    public GameObject waterSurface_prefab;

    /// <summary>
    /// Path nodes in drawing order, which SpawnWall reads; SetSpawnPositions replaces the list
    /// object itself rather than filling this one.
    /// </summary>
    List<Vector3> spawnPositions;

    /// <summary>
    /// Store the spawned icewalls
    /// </summary>
    List<GameObject> icewall_list;
   
    AttributeModifier durationMod;

    /// <summary>
    /// Cache the position of the finger last frame
    /// </summary>
    Vector3 lastSpawnPosition;
    Vector3 curFingerPosition;
    /// <summary>
    /// Sum of the full finger moves between accepted positions; it drives the progress bar, the
    /// automatic finish at maxWallLength and the too-short check on release.
    /// </summary>
    float totalLenth = 0;

    /// <summary>
    /// Raised once for each added node, with that node's position; OnIcewallRedraw is raised when a
    /// stroke is discarded.
    /// </summary>
    public Action<Vector3> OnIcewallDraw;
    public Action OnIcewallRedraw;
    private void Awake()
    {
        maxNodeCount = CalculateMaxNodeCount();
        spawnPositions = new List<Vector3>();
        icewall_path_nodes = new Vector3[maxNodeCount];
        icewall_list = new List<GameObject>();
    }

    /// <summary>
    /// Set once the first node of a stroke is added. FinishQTE builds walls only when this is true,
    /// and that first node is placed at the finger rather than stepped out from lastSpawnPosition.
    /// </summary>
    bool hasDrewValidWall = false;
    public void SetSpawnPositions(List<Vector3> _spawnPositions)
    {
        this.spawnPositions = _spawnPositions;
    }
    public List<Vector3> GetSpawnPositions()
    {
        return spawnPositions;
    }
    public List<GameObject> IcewallList { get { return icewall_list; } }
    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            // Level 3 and above also reset the retrieve-ball cooldown when drawing finishes, and
            // maxLevel adds the water patch. Each set adds a duration modifier of
            // durationIncrement * (level - 1), so level 3 with the default increment adds 4
            // seconds.
            base.Level = value;
            if (level >= 3)
            {
                resetBallistaCooldown = true;
            }
            if (level >= maxLevel)
            {
                generateWaterSurface = true;
            }

            //alter duration 
            durationMod = new AttributeModifier(durationIncrement * (level - 1), AttributeModifierAlgorithmType.Addition);
            DurationAttribute.AddModifier(durationMod);
        }
    }

    /// <summary>
    /// Only a fresh cast resets the drawing state; a call while the skill is active is ignored, so
    /// a stroke in progress is kept.
    /// </summary>
    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);
            totalLenth = 0;
            hasDrewValidWall = false;
            spawnPositions.Clear();
            icewall_list.Clear();
            createPlaceholderInstance();
        }
    }
    GameObject icewall_placeholder_instance;
    /// <summary>
    /// Spawns the joystick cursor mark only when the last input was a joystick and no mark exists
    /// yet. It appears 20 units back from the stage centre, parented to the stage, and
    /// CheckPlayerInput then moves it.
    /// </summary>
    public void createPlaceholderInstance()
    {
        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
        {
            if (icewall_placeholder_instance == null)
            {
                icewall_placeholder_instance = Instantiate(mark_prefab, SingleInstance<BattleController>.Instance.CurrentStage.transform.position + Vector3.back * 20 + Vector3.up * 0.1f,
                mark_prefab.transform.rotation, SingleInstance<BattleController>.Instance.CurrentStage.transform);
            }
        }
    }
    public void destroyPlaceholderInstance()
    {
        if (icewall_placeholder_instance != null)
        {
            Destroy(icewall_placeholder_instance);
        }
    }

    /// <summary>
    /// Waits one frame, then starts the hint coroutine on the BattleController so it runs on that
    /// object. After that it polls input every frame until inQte is cleared, which ends this
    /// coroutine.
    /// </summary>
    protected override IEnumerator SkillCoroutine()
    {
        yield return null;

        spellHintCoroutine = SingleInstance<BattleController>.Instance.StartCoroutine(SkillHintCoroutine());

        //Confirm destination
        inQte = true;
        yield return new WaitUntil(() =>
            {
                if (!inQte)
                    return true;

                CheckPlayerInput(SingleInstance<InputController>.Instance.CurPressingPosition, SingleInstance<InputController>.Instance.CurrentTouchID, SingleInstance<InputController>.Instance.CurTouchPhase);

                return false;
            });
    }
    GameObject icewall_path_go;
    UISkillHintProgressView ui_skill_hint_instance;
    /// <summary>
    /// Waits for canInput before showing the hint UI. When the skill is learned, the hint waits a
    /// further 1.7 real seconds, unaffected by time scale. Afterwards every path node is reset to
    /// the main ball's position.
    /// </summary>
    protected override IEnumerator SkillHintCoroutine()
    {
        yield return new WaitUntil(() => canInput);
        ui_skill_hint_instance = Instantiate(ui_hint_prefab).GetComponent<UISkillHintProgressView>();
        ui_skill_hint_instance.MySkill = this;
        //show ball ui and trail
        ui_skill_hint_instance.ShowUI();
        //show hint ui and cursor hit indicator
        if (!SingleInstance<BattleController>.Instance.isDisableSkillHint)
        {
            if(learnedSkill)
                yield return new WaitForSecondsRealtime(1.7f);
            if (ui_skill_hint_instance != null)
            {
                ui_skill_hint_instance.ShowUIHint();
            }
        }
        maxNodeCount = CalculateMaxNodeCount();


        for (int i = 0; i < icewall_path_nodes.Length; i++)
        {
            icewall_path_nodes[i] = SingleInstance<BattleController>.Instance.MainBall.transform.position;
        }
        yield return null;
    }

    /// <summary>
    /// The isActive guard means the call from SpawnWall and any other caller tear down only once;
    /// it also reopens input for the next cast.
    /// </summary>
    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();
            ClearMark();
            isStartDraw = false;
            canInput = true;
        }
    }
    void ClearMark()
    {
        if (icewall_path_go != null)
        {
            Destroy(icewall_path_go);

        }
    }
    
    private bool isStartDraw = false;
    /// <summary>
    /// Handles one frame of input for touch 0. It keeps the joystick mark on the ground point under
    /// the cursor, starts a stroke on Began, adds nodes on Moved, and decides on Ended whether to
    /// finish or redraw. Input is ignored unless both inQte and canInput are set.
    /// </summary>
    void CheckPlayerInput(Vector2 position, int touchID, TouchPhase phase)
    {
        if (!inQte||!canInput)
            return;

        if (SingleInstance<InputController>.Instance.LastKnownInput == ControllerType.Joystick)
        {
            if (icewall_placeholder_instance != null)
            {
                if (touchID == 0)
                {
                    if (phase == TouchPhase.Moved || phase == TouchPhase.Began)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(position);
                        RaycastHit hit;
                        if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer))
                        {
                            icewall_placeholder_instance.transform.position = hit.point + Vector3.up * 0.1f;
                        }
                    }
                }
            }
            else
                createPlaceholderInstance();
        }
        else
        {
            // Switching away from the joystick removes the mark, so only joystick play shows it.
            destroyPlaceholderInstance();
        }


        //only begin drawing when touching the "draw" button
        if (!isStartDraw)
        {
            // A stroke starts only from a fresh press, so a drag already under way when drawing
            // became possible adds no nodes.
            if (touchID == 0 && phase == TouchPhase.Began)
            {
                isStartDraw = true;
            }
        }

        if (isStartDraw && touchID == 0 && phase == TouchPhase.Moved)
        {

            Ray ray = Camera.main.ScreenPointToRay(position);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100, GlobalSettings.groundLayer))
            {
                curFingerPosition = hit.point;
                // Nodes are kept on a flat plane just above the ground, and z is capped at 3 units
                // below the stage's z so the wall cannot be drawn past that line.
                curFingerPosition.y = 0.1f;
                float zLimit= (SingleInstance<BattleController>.Instance.CurrentStage.transform.position.z - 3);
                if (zLimit < curFingerPosition.z) {
                    curFingerPosition.z = zLimit;
                
                }

                #region spawn path prefab / follow your finger
                if (showIcewallPath && icewall_path_go == null)
                {
                    //init icewall path prefab
                    icewall_path_go = Instantiate(icewall_path_prefab, curFingerPosition, icewall_path_prefab.transform.rotation);
                }
                #endregion
                
                //a new spawn posiiton for drawing, every 0.3f unit the finger move
                //to avoid some uncomfortable drawing
                float touch_ball_d = CustomMethods.GetHorizontalDistance(lastSpawnPosition, curFingerPosition);
                // A move of 0.3 or less adds nothing and leaves lastSpawnPosition in place, so
                // small moves add up until together they pass the spacing.
                if (touch_ball_d > maxNodeDistance)
                {
                    //draw first valid wall unit instantly
                    if (!hasDrewValidWall)
                    {
                        // totalLenth is zeroed here so that length counts only from the stroke's
                        // first node, not from wherever an earlier stroke left lastSpawnPosition.
                        hasDrewValidWall = true;
                        totalLenth = 0;
                        spawnPositions.Add(curFingerPosition);
                        if (OnIcewallDraw != null)
                            OnIcewallDraw(curFingerPosition);
                    }
                    else//spawn new wall unit
                    {
                        //how many spawning points in between
                        int num = Mathf.FloorToInt(touch_ball_d / maxNodeDistance);

                        #region repeatly spawn 'maxWallNodeDistance' away from last spawn position until reaches current finger position
                        Vector3 direction;
                        direction = (curFingerPosition - lastSpawnPosition).normalized;
                        Vector3 toSpawPos = curFingerPosition;
                        for (int i = 1; i <= num; i++)
                        {
                            toSpawPos = lastSpawnPosition + i * direction * maxNodeDistance;
                            spawnPositions.Add(toSpawPos);
                            if (OnIcewallDraw != null)
                                OnIcewallDraw(toSpawPos);
                        }

                        #endregion
                        totalLenth += (curFingerPosition - lastSpawnPosition).magnitude;
                    }
                    if (showIcewallPath && icewall_path_go != null)
                    icewall_path_go.transform.position = curFingerPosition;
                    lastSpawnPosition = curFingerPosition;

                    if (ui_skill_hint_instance != null)
                    {
                        // Example: 9 of 18 drawn shows 0.5; the clamp keeps the bar at 1 when the
                        // final move overshoots the cap.
                        float progress = (totalLenth / maxWallLength);
                        progress = Mathf.Clamp(progress, 0, 1);
                        ui_skill_hint_instance.UpdateProgress(progress);
                    }
                    // Reaching the cap ends the phase at once, even while the finger is still
                    // down; the inQte check keeps FinishQTE from running twice.
                    if (totalLenth >= maxWallLength)
                    {
                        if (inQte)
                        {
                            FinishQTE();
                        }
                    }
                }
            }

        }


        if (isStartDraw && touchID == 0 && phase == TouchPhase.Ended)
        {
            //too short length -> redraw
            if (totalLenth / maxWallLength <= minDistanceRatio)
            {
                ForceRedraw();
            }
            else
                FinishQTE();
        }
    }

    /// <summary>
    /// Discards the current stroke but stays in the input phase, so the next press starts a new
    /// stroke; lastSpawnPosition is left unchanged.
    /// </summary>
    public void ForceRedraw()
    {
        ui_skill_hint_instance.UpdateProgress(0);
        spawnPositions.Clear();
        totalLenth = 0;
        isStartDraw = false;
        hasDrewValidWall = false;
        inQte = true;
        ClearMark();
        if (OnIcewallRedraw != null)
            OnIcewallRedraw();
    }
    /// <summary>
    /// Builds walls only if the stroke produced nodes; the cooldown reset for level 3 and above
    /// runs in either case.
    /// </summary>
    protected override void FinishQTE()
    {
        base.FinishQTE();
        ClearMark();
        if (hasDrewValidWall)
        {
            if (ui_skill_hint_instance != null)
            {
                ui_skill_hint_instance.Close();
                ui_skill_hint_instance = null;
            }
            SingleInstance<BattleController>.Instance.StartCoroutine(SpawnWall());
            destroyPlaceholderInstance();
        }
        if (resetBallistaCooldown)
        {
            SingleInstance<BattleController>.Instance.ResetRetrieveBallCooldown();
        }
    }

    /// <summary>
    /// Walks spawnPositions once and places one wall unit per frame: first the first node alone,
    /// then each group of nodes whose summed horizontal spacing reaches 1.2 or that runs out of
    /// nodes.
    /// </summary>
    public IEnumerator SpawnWall()
    {
        Vector3 lastPoint = Vector3.zero;
        Vector3 curPoint=Vector3.zero;
        Vector3 startPoint = Vector3.zero;
        float distance = 0;
        for (int i = 0; i < spawnPositions.Count;)
        {
            if (i == 0)
            {
                curPoint = lastPoint = startPoint = spawnPositions[i];
                
                i++;
            }
            else
            {
                distance = 0;
                // startPoint is the group's first node, while distance is measured from the
                // previous group's last node; the unit sits at this group's last node.
                startPoint = spawnPositions[i];
                do
                {
                    curPoint = spawnPositions[i];
                    distance+= CustomMethods.GetHorizontalDistance(lastPoint, curPoint);
                    lastPoint = curPoint;

                    i++;
                }
                while (distance < minDistanceBetweenWallUnit && i < spawnPositions.Count);
            }
            GameObject wallUnit = Instantiate(icewall_prefab, curPoint, icewall_prefab.transform.rotation);
            wallUnit.transform.SetParent(SingleInstance<BattleController>.Instance.CurrentStage.transform);
            if (wallUnit != null&&wallUnit.activeSelf)
            {
                // Turning the group's direction by -90 degrees about Y points the unit's forward
                // axis across the drawn path. For the first unit, start and end are the same
                // point, so the direction is zero.
                Vector3 dir = curPoint - startPoint;
                dir = Quaternion.Euler(0, -90, 0) * dir;
                wallUnit.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

                icewall_list.Add(wallUnit);

                IceWall iceWallScript = wallUnit.GetComponent<IceWall>();
                if (iceWallScript != null)
                {
                    iceWallScript.SetOwner(owner);
                    // Each unit expires on its own after Duration, independent of this coroutine.
                    iceWallScript.DelayedDeath(Duration);
                }
            }
            yield return null;
        }

        // The cast ends as soon as all units exist; the rest of this coroutine only times the
        // water patch.
        CastSkillOver();

        //wait for icewall's duration
        timer = Duration - 0.1f;
        yield return new WaitUntil(() =>
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                return false;
            }
            return true;
        });
        //spawn waterSurface after icewall lasts
        if (icewall_list.Count > 0)
        {
            // Unity's null check treats destroyed objects as null, so the patch is made only if
            // some wall survived; this also keeps the count in CreateWaterSurface above zero.
            if (icewall_list.Find(iw => iw != null))
            {
                CreateWaterSurface();
            }
        }
    }

    void CreateWaterSurface()
    {
        if (waterSurface_prefab == null || !generateWaterSurface)
            return;
        //spawn water surface
        Vector3 spawnPosition = Vector3.zero;
        var count = 0;
        for (int i = 0; i < icewall_list.Count; i++)
        {
            if (icewall_list[i] != null)
            {
                spawnPosition += icewall_list[i].transform.position;
                count++;
            }
        }
        // Example: surviving walls at x 0, 2 and 4 give a patch at x 2.
        spawnPosition = spawnPosition / count;

        var ws = Instantiate(waterSurface_prefab, spawnPosition, waterSurface_prefab.transform.rotation);
        // The patch's lifetime is passed in through IGroundSurface on the spawned object.
        ExecuteEvents.Execute<IGroundSurface>(ws,
                null,
                (x, y) => x.SetTime(waterSurface_duration));
    }

    public void SetMinDistanceRatio(float r)
    {
        this.minDistanceRatio = r;
    }

}
