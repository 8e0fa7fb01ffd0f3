/*
 * Base behaviour for timed ground patches that balls and enemies run into. On enable it registers
 * for stage end and turns active, which starts a life countdown, rerolls its scale and plays the
 * expand animation and bubbles; Update turns it inactive when the countdown runs out. Trigger
 * entry sends enemies to AffectZombie and, outside fever, registers balls with their
 * PinballGameLogic, whose returned count decides when the group entry hook runs, while exit and
 * OnDisable use a count of zero to strip the group tint. AffectBall, StopAffectBall, AffectZombie
 * and the explosion hooks are virtual points that subclasses fill in. TransformMesh gives a
 * subclass a randomly wobbled outline.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class GroundSurfaceObject : MonoBehaviour, IGroundSurface, IEventSystemHandler, IElemental, IActive
{
    /// <summary>
    /// Signature of the static enter and exit notifications, raised with this patch and the ball's
    /// GameObject before the ball is registered with or released from its PinballGameLogic.
    /// </summary>
    public delegate void GroundSurfaceEvent(IGroundSurface surface, GameObject pinball);
    public static event GroundSurfaceEvent OnPinballEnterGroundSurfaceTrigger;
    public static event GroundSurfaceEvent OnPinballExitGroundSurfaceTrigger;

    public static float surfaceLayerHeight = 0.005f;

    public bool doAffectZombie;
    public bool doAffectBall = true;
    public float baseTime = 10f;
    public ParticleSystem fx_bubble;
    public ElementType element;
    public EffectableObjectColorMod colorMod;

    /// <summary>
    /// Used by TransformMesh: meshTransformDistance is the band, measured inward from the outermost
    /// vertex, that counts as border; meshTransformSize is the ± fraction by which each pivot's
    /// distance from the centre is randomly scaled; pivotCount is how many border vertices become
    /// pivots and must be at least 1, since it divides the border count.
    /// </summary>
    public float meshTransformDistance, meshTransformSize;
    public int pivotCount;

    /// <summary>
    /// Range of the random factor applied to the Awake scale each time the patch activates.
    /// </summary>
    public float scaleMin = 1.3f;
    public float scaleMax = 1.5f;

    protected Animator anim;
    protected bool isActive;
    protected string surfaceID;
    protected Collider[] checkOverlayColliderHeap;
    /// <summary>
    /// Last ball whose entry was accepted; a single reference, so a second ball entering replaces
    /// the first, and any ball's exit clears it.
    /// </summary>
    protected PinballPhysicalLogic ballInTouch;
    /// <summary>
    /// Remaining life in seconds; any value at or below zero makes the next SetActive(true) restart
    /// from baseTime.
    /// </summary>
    protected float lifeTimer = -1;
    protected Vector3 initScale;

    protected AudioSource m_Audio;
    public static System.Action<GroundSurfaceObject> OnGroundSurfaceSetTimer;

    protected virtual void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        checkOverlayColliderHeap = new Collider[10];
        initScale = transform.localScale;
        // Pins the patch to y = 0 so it lies on the ground plane whatever height it was placed at.
        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);

        m_Audio = GetComponent<AudioSource>();
    }

    protected virtual void Update()
    {
        if (isActive)
        {
            // Counts down while positive; once a frame's subtraction takes it below zero (0.01 −
            // 0.016 = −0.006), the next frame clamps it to 0 and deactivates, and that 0 lets a
            // later SetActive(true) restart the full baseTime.
            if (lifeTimer > 0f)
            {
                lifeTimer -= Time.deltaTime;
            }
            else if (lifeTimer < 0f)
            {
                lifeTimer = 0f;
                SetActive(false);
            }
        }
    }

    protected virtual void OnEnable()
    {
        BattleController.OnStageFinishedCallbackList.Add(GameController_OnLevelFinished);

        SetActive(true);
    }

    protected virtual void OnDisable()
    {
        BattleController.OnStageFinishedCallbackList.Remove(GameController_OnLevelFinished);

        // Zeroing the timer makes the SetActive(true) in the next OnEnable start a fresh baseTime
        // instead of resuming the old countdown.
        lifeTimer = 0f;

        // Unity sends no trigger exit when the patch itself is disabled. The touching ball is
        // released here instead, so it loses any per-surface effect, and the group tint once no
        // patch of the group is left under it.
        if (ballInTouch != null)
        {
            PinballGameLogic pinball = ballInTouch.GetComponent<PinballGameLogic>();
            // Short-circuits: RemoveGroundSurfaceObject runs only when the ball has a
            // PinballGameLogic and this patch has an ID; otherwise the group exit runs
            // unconditionally.
            if (pinball == null || surfaceID == null || pinball.RemoveGroundSurfaceObject(this) == 0)
            {
                OnBallExitGroundSurfaceGroup(ballInTouch.gameObject);
            }
            StopAffectBall(ballInTouch.gameObject);
        }

        ballInTouch = null;
    }

    public virtual void OnTriggerEnter(Collider col)
    {
        if (!isActive)
        {
            return;
        }

        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.enemyLayer) && doAffectZombie)
        {
            AffectZombie(col.gameObject);
        }

        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) && doAffectBall)
        {
            // During fever the ball is not registered, no event is raised and no effect is
            // applied.
            if (SingleInstance<BattleController>.Instance.feverManager.InFever) return;

            if (OnPinballEnterGroundSurfaceTrigger != null)
            {
                OnPinballEnterGroundSurfaceTrigger(this, col.gameObject);
            }

            PinballGameLogic pinball = col.GetComponent<PinballGameLogic>();
            if (pinball != null)
            {
                // The count comes back from the ball; 1 is taken as its first patch of the group,
                // so the entry hook runs once per group, while every accepted patch still records
                // the ball and applies AffectBall. Zero or less leaves the ball untouched.
                int count = pinball.AddGroundSurfaceObject(this);
                if (count == 1)
                {
                    OnBallEnterGroundSurfaceGroup(col.gameObject);
                }
                if (count > 0)
                {
                    ballInTouch = col.GetComponent<PinballPhysicalLogic>();
                    AffectBall(col.gameObject);
                }
            }
        }
    }

    public virtual void OnTriggerExit(Collider col)
    {
        // Unlike entry, this is not gated by isActive, so a ball leaving a deactivated patch is
        // still released.
        if (CustomMethods.HasLayer(col.gameObject, GlobalSettings.ballLayer) && doAffectBall)
        {
            if (OnPinballExitGroundSurfaceTrigger != null)
            {
                OnPinballExitGroundSurfaceTrigger(this, col.gameObject);
            }

            PinballGameLogic pinball = col.GetComponent<PinballGameLogic>();
            if (pinball != null)
            {
                int count = pinball.RemoveGroundSurfaceObject(this);
                if (count == 0)
                {
                    OnBallExitGroundSurfaceGroup(col.gameObject);
                }
                ballInTouch = null;
                StopAffectBall(col.gameObject);
            }
        }
    }

    public void Die()
    {
        // Hands the GameObject back to the battle pool instead of destroying it.
        SingleInstance<BattleController>.Instance.gameObjectPool.AddObjectToPool(gameObject);
    }

    protected virtual void TransformMesh()
    {
        MeshFilter meshFilter = GetComponentInChildren<MeshFilter>();
        // Reading MeshFilter.mesh gives this object its own mesh instance, so the reshaping below
        // does not alter the shared asset.
        Mesh mesh = meshFilter.mesh;

        float maxMag = 0f;
        Vector3[] vertices = mesh.vertices;

        List<int> border = new List<int>();
        // The first pass finds the largest horizontal distance from the local origin; the second
        // keeps every vertex beyond maxMag − meshTransformDistance as border, e.g. maxMag 1 and
        // distance 0.1 keep those past 0.9.
        for (int i = 0; i < vertices.Length; i++)
        {
            float d = CustomMethods.GetHorizontalDistance(Vector3.zero, vertices[i]);
            if (d > maxMag) maxMag = d;
        }
        float borderMag = Mathf.Max(maxMag - meshTransformDistance, 0f);
        for (int i = 0; i < vertices.Length; i++)
        {
            float d = CustomMethods.GetHorizontalDistance(Vector3.zero, vertices[i]);
            if (d > borderMag)
            {
                border.Add(i);
            }
        }
        // Orders border vertices by bearing from +z, 0–180° on the +x side and 180–360° on the
        // other, so the list walks around the outline starting from forward.
        border.Sort(delegate (int a, int b)
        {
            float angX = vertices[a].x > 0f ? Vector3.Angle(Vector3.forward, vertices[a]) : (360f - Vector3.Angle(Vector3.forward, vertices[a]));
            float angY = vertices[b].x > 0f ? Vector3.Angle(Vector3.forward, vertices[b]) : (360f - Vector3.Angle(Vector3.forward, vertices[b]));
            return angX.CompareTo(angY);
        });

        // Integer division: 40 border vertices with pivotCount 6 give an interval of 6, pivots at
        // indices 0, 6, …, 30, and the leftover vertices 31–39 fall to the closing segment.
        int pivotInterval = border.Count / pivotCount;
        Vector3 ppTangent = new Vector3();
        Vector3 npTangent = new Vector3();

        // Multiplying a position scales its distance from the local origin, so each pivot moves in
        // or out, e.g. meshTransformSize 0.2 gives factors from 0.8 to 1.2.
        vertices[border[0]] *= UnityEngine.Random.Range(-meshTransformSize, meshTransformSize) + 1f;

        for (int i = 1; i < pivotCount; i++)
        {
            vertices[border[pivotInterval * i]] *= UnityEngine.Random.Range(-meshTransformSize, meshTransformSize) + 1f;

            // (z, 0, −x) is the pivot vector turned 90° in the XZ plane toward increasing bearing,
            // and (−z, 0, x) points the other way; half of each becomes a control offset, so the
            // curve leaves one pivot and reaches the next along the outline.
            ppTangent.Set(vertices[border[pivotInterval * (i - 1)]].z, 0, -vertices[border[pivotInterval * (i - 1)]].x);
            npTangent.Set(-vertices[border[pivotInterval * i]].z, 0, vertices[border[pivotInterval * i]].x);

            // Replaces each vertex between two pivots with BezierCurve.GetPointCubic at t = j /
            // pivotInterval, so with an interval of 6 the five in-between vertices get t = 1/6 …
            // 5/6.
            for (int j = 1; j < pivotInterval; j++)
            {
                vertices[border[pivotInterval * (i - 1) + j]] = BezierCurve.GetPointCubic(vertices[border[pivotInterval * (i - 1)]],
                                                                                            vertices[border[pivotInterval * (i - 1)]] + ppTangent * 0.5f,
                                                                                            vertices[border[pivotInterval * i]] + npTangent * 0.5f,
                                                                                            vertices[border[pivotInterval * i]],
                                                                                            (float)j / pivotInterval);
            }
        }

        // Connect last-to-first
        {
            // The closing segment runs from the last pivot back to border[0]; its length is
            // border.Count − (pivotCount − 1) × interval, 40 − 30 = 10 in the example, so vertices
            // 31–39 get t = 1/10 … 9/10.
            ppTangent.Set(vertices[border[pivotInterval * (pivotCount - 1)]].z, 0, -vertices[border[pivotInterval * (pivotCount - 1)]].x);
            npTangent.Set(-vertices[border[0]].z, 0, vertices[border[0]].x);

            for (int j = 1; j < border.Count - ((pivotCount - 1) * pivotInterval); j++)
            {
                vertices[border[pivotInterval * (pivotCount - 1) + j]] = BezierCurve.GetPointCubic(vertices[border[pivotInterval * (pivotCount - 1)]],
                                                                                              vertices[border[pivotInterval * (pivotCount - 1)]] + ppTangent * 0.5f,
                                                                                              vertices[border[0]] + npTangent * 0.5f,
                                                                                              vertices[border[0]],
                                                                                              (float)j / (border.Count - ((pivotCount - 1) * pivotInterval)));
            }

            // Mesh.vertices hands out a copy, so the edits take effect only when the array is
            // assigned back.
            mesh.vertices = vertices;
        }
    }

    public virtual void SetActive(bool active)
    {
        this.isActive = active;

        if (active)
        {
            // A running countdown is kept, so reactivating does not extend it; only a spent or
            // reset timer restarts at baseTime and fires OnGroundSurfaceSetTimer.
            if (lifeTimer <= 0)
            {
                SetTime(baseTime);
            }

            anim.Play("Expand");
            if (fx_bubble != null) fx_bubble.Play();

            // Rerolled on every activation from the Awake scale, e.g. initScale 2 with a range of
            // 1.3–1.5 gives 2.6–3.0.
            transform.localScale = initScale * UnityEngine.Random.Range(scaleMin, scaleMax);
        }
        else
        {
            // Deactivation only clears the flag and plays the disappear effects; the GameObject
            // stays enabled, and only trigger entry and the countdown read the flag.
            anim.Play("Disappear");
            if (fx_bubble != null) fx_bubble.Stop();
        }
    }

    public bool IsActivated => isActive;
    public string ID => surfaceID;

    public ElementType GetElement()
    {
        return element;
    }
    public void SetElement(ElementType _element)
    {
        element = _element;
    }

    public virtual void SetTime(float duration)
    {
        lifeTimer = duration;
        if (OnGroundSurfaceSetTimer != null)
        {
            OnGroundSurfaceSetTimer(this);
        }
    }

    public void SetTimerByPercentage(float p)
    {
        // Scales the remaining time without raising OnGroundSurfaceSetTimer, e.g. 6 s left with p
        // = 0.5 leaves 3 s.
        lifeTimer *= p;
    }

    public virtual void OnBallEnterGroundSurfaceGroup(GameObject ball)
    {

    }

    public virtual void OnBallExitGroundSurfaceGroup(GameObject ball)
    {
        // Removes the tint by name from the ball's ChangeColorLogic; this runs once per group
        // exit, while AffectBall pushes the tint on every accepted entry.
        if (!string.IsNullOrEmpty(colorMod.name) && ball != null)
        {
            IChangeColorMod changeMod = ball.GetComponent<ChangeColorLogic>();
            if (changeMod != null)
            {
                changeMod.RemoveColorChange(colorMod.name);
            }
        }
    }

    public virtual void AffectBall(GameObject ball)
    {
        if (!string.IsNullOrEmpty(colorMod.name))
        {
            // Sent through ExecuteEvents to the IChangeColorMod handlers on the ball; an empty
            // name means the patch has no tint.
            ExecuteEvents.Execute<IChangeColorMod>(ball, null, (x, y) =>
            {
                x.PushColorChange(colorMod);
            });
        }
    }

    /// <summary>
    /// Empty hooks for subclasses; apart from the tint, the base applies no effect.
    /// </summary>
    public virtual void StopAffectBall(GameObject ball)
    {

    }

    public virtual void AffectZombie(GameObject zombie)
    {

    }

    public virtual void OnAffectedByExplosion(GameObject explosion)
    {

    }
    public virtual void OnAffectedByExplosion(ElementType elementType)
    {

    }

    private void GameController_OnLevelFinished(int obj)
    {
        // Stage end deactivates the patch; the value passed in is ignored.
        SetActive(false);
    }
}
