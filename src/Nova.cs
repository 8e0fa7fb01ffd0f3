/*
 * A sphere waits for a short delay and then expands from initSize to endSize over expandTime.
 * While it expands, it switches off ground surfaces within its reach at intervals, and any
 * affectable object entering its trigger gets optional damage plus an effect owned by the current
 * hero. Start calls Prepare only once, so after OnDisable resets the state, Prepare must be called
 * again for the sphere to burst.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Nova : MonoBehaviour
{
    public float expandDelayTime = 0.2f;
    public float expandTime = 3f;
    public LayerMask affectableLayer;
    public float initSize = 1f;
    public float endSize = 20f;

    //SURFACE
    float checkSurfaceInterval = 0.5f;
    float checkSurfaceTimer;
    int surfaceLayer;
    public float checkSurfaceRadius = 10f;

    Collider[] surfaceHeap;

    public bool canDealDamage;
    public CalculatedDamageData damageData;

    /// <summary>
    /// Three states: above zero it counts down, below zero the delay has just elapsed and Burst
    /// fires once, and exactly zero is idle. An expandDelayTime of zero therefore never bursts.
    /// </summary>
    float expandDelayTimer;
    float expandTimer;

    bool isBursting = false;
    Vector3 initScale;
    Vector3 endScale;

    public BattleEffectName effectName = BattleEffectName.chill;
    public BattleEffect.BasicParam effectParam;

    public void Prepare()
    {
        expandDelayTimer = expandDelayTime;
    }

    public void Burst()
    {
        expandTimer = expandTime;
        isBursting = true;
    }

    private void OnDisable()
    {
        transform.localScale = initScale;
        isBursting = false;
        expandTimer = 0;
        expandDelayTimer = 0;
        // Reset here; on the first run the timer starts at zero, so the first surface check
        // happens on the first bursting frame.
        checkSurfaceTimer = checkSurfaceInterval;
    }

    private void Awake()
    {
        initScale = Vector3.one * initSize;
        endScale = Vector3.one * endSize;

        // A bitmask with only the GroundSurface layer's bit set, ready for physics queries.
        surfaceLayer = 1 << LayerMask.NameToLayer("GroundSurface");
        surfaceHeap = new Collider[20];
    }

    private void Start()
    {
        Prepare();
    }

    private void Update()
    {
        if (expandDelayTimer > 0)
        {
            expandDelayTimer -= Time.deltaTime;
        }
        else if (expandDelayTimer < 0)
        {
            expandDelayTimer = 0;
            Burst();
        }

        if (isBursting)
        {
            if (expandTimer > 0)
            {

                //check surface interval
                if (checkSurfaceTimer > 0)
                {
                    checkSurfaceTimer -= Time.deltaTime;
                }
                else
                {
                    checkSurfaceTimer = checkSurfaceInterval;
                    CheckAndClearSurface();
                }

                // For example, with expandTime 3 and 1.5 seconds left, t is 0.5, so the default
                // sizes give a scale of 10.5.
                transform.localScale = Vector3.Lerp(initScale, endScale, 1f - (expandTimer / expandTime));
                expandTimer -= Time.deltaTime;
            }
            else if (expandTimer < 0)
            {
                expandTimer = 0;
                isBursting = false;
            }
        }
    }

    private void CheckAndClearSurface()
    {
        // The search radius follows the sphere's current size, capped at checkSurfaceRadius. Only
        // as many surfaces as surfaceHeap holds (20) are returned.
        int surfaceNum = Physics.OverlapSphereNonAlloc(transform.position,
            Mathf.Min(transform.localScale.x, checkSurfaceRadius), surfaceHeap, surfaceLayer);

        for (int i = 0; i < surfaceNum; i++)
        {
            Collider collider = surfaceHeap[i];

            ExecuteEvents.Execute<IGroundSurface>(collider.gameObject, null,
                                (x, y) => x.SetActive(false));
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Shifts the object's layer into a bit and tests it against the mask. For example, layer 8
        // becomes 256.
        if (isBursting && ((1 << other.gameObject.layer & affectableLayer.value) > 0))
        {
            if (canDealDamage)
            {
                ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null,
                                                (x, y) => x.OnApplyDamage(damageData, true));
            }

            //effect application
            if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
            {
                BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(effectName, effectParam, GlobalGameController.Instance.CurrentPlayer.CurrentHero);
                if (effect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null,
                                        (x, y) => x.Add(effect, false));
                }
            }
        }
    }
}
