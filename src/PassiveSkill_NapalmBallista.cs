/*
 * Lays burning ground trails from ballista shots. A cannon shot attaches a muzzle effect to the
 * cannon and starts a coroutine that makes a trail effect follow the main ball. Hitting a zombie
 * or landing ends that follow and lays one fire trail from the ship to just past the impact point.
 * The trail damages objects on the hit layer at a fixed tick rate, ignites them for a level-based
 * time and destroys itself after a level-based duration. The createdFireTrail, ballistaImpact and
 * coroutineRunning flags tie these events together, so each shot yields one trail and one
 * follower.
 */
using System.Collections;
using UnityEngine;

public class PassiveSkill_NapalmBallista : PassiveSkill
{
    [Header("Level 1-5")]
    public LayerMask hitLayer;
    public GameObject fireTrailPrefab;

    public float baseTrailDuration;
    public float trailDurationPerlevel;

    public float baseIgniteDuration;
    public float igniteDurationPerLevel;

    [Header("Level 1-5")]
    public float baseFireTrailDamageScale;
    public float fireTrailDamageScalePerLevel;
    public float fireTrailTicksPerSecond;

    [Header("Level 5")]
    public float trailThicknessMultiplier;

    [Header("FX")]
    public GameObject ballistaFXAttachment;
    public GameObject trailFXAttachment;

    protected float calculatedDamageScale
    {
        get
        {
            // Scales linearly from level 1, then multiplies by the owner's attack; e.g. base 0.5,
            // step 0.1, level 3 and attack 40 give 0.7 × 40 = 28. Level 0 or below gives 0.
            return level >= 1 ? (baseFireTrailDamageScale + fireTrailDamageScalePerLevel * (level - 1)) * owner.GetAttribute(AttributeType.attack).CurrentValue : 0;
        }
    }

    /// <summary>
    /// Filled only by the Level setter, so both stay at zero until a level is assigned.
    /// </summary>
    protected float calculatedFireTrailDuration;
    protected float calculatedIgniteDuration;

    protected bool createdFireTrail = false;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;
            calculatedFireTrailDuration = baseTrailDuration + trailDurationPerlevel * (value - 1);
            calculatedIgniteDuration = baseIgniteDuration + igniteDurationPerLevel * (value - 1);
        }
    }

    protected GameObject ballistaFXInstance;
    protected GameObject trailFXInstance;
    protected GameObject currentTrailInstance;

    protected GameObject leftTrailInstance;
    protected GameObject rightTrailInstance;

    private bool ballistaImpact;
    private bool coroutineRunning;

    private void OnEnable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot += onBallistaImpact;
        PinballPhysicalLogic.OnLandOnground += onLandOnGround;
        CannonLogic.OnCannonActivated += onCannonActivated;
    }
    private void OnDisable()
    {
        PinballPhysicalLogic.onPinballHitZombieFromBallistaShoot -= onBallistaImpact;
        CannonLogic.OnCannonActivated -= onCannonActivated;
        PinballPhysicalLogic.OnLandOnground -= onLandOnGround;
        coroutineRunning = false;
        ballistaImpact = false;
    }

    GameObject createFireTrail(Vector3 endPosition, Vector3 startPosition,bool main)
    {
        // Only the main trail is tracked: a new one removes the previous one, while non-main
        // trails live until their timer ends.
        if (main && currentTrailInstance != null)
        {
            Destroy(currentTrailInstance);
        }
        var direction = (endPosition - startPosition);
        direction.Normalize();
        // Extends the trail 1.5 units past the impact along the shot direction, then flattens both
        // ends just above the ground. Example: start (0, 0, 0) and end (0, 0, 4) become an end of
        // (0, 0.01, 5.5), so the trail is centred at z 2.75 with a length of 5.5.
        endPosition += direction * 1.5f;
        endPosition = new Vector3(endPosition.x, 0.01f, endPosition.z);
        startPosition = new Vector3(startPosition.x, 0.01f, startPosition.z);
        GameObject trail = Instantiate(fireTrailPrefab, (endPosition + startPosition) / 2, Quaternion.identity);
        trail.transform.rotation = Quaternion.LookRotation(endPosition - startPosition, Vector3.up);
        // The trail's local z axis carries its length and x its width, so scale z is set to the
        // distance between the ends.
        trail.transform.localScale = new Vector3(0.3f, 1, (endPosition - startPosition).magnitude);
        if (main)
        {
            currentTrailInstance = trail;
        }

        DamagableOnTouch_Ext trailScript = trail.GetComponent<DamagableOnTouch_Ext>();
        trailScript.damagableLayerWhenTouching = hitLayer;
        trailScript.additionalEffect = BattleEffectName.burn;
        trailScript.effectParam.duration = calculatedIgniteDuration;
        trailScript.effectParam.initDegree = 1;
        // Fixed damage per tick, truncated to an integer.
        trailScript.SetDamage((int)calculatedDamageScale);
        trailScript.SetOwner(owner);
        trailScript.damageMode = DamagableOnTouch.DamageMode.fix;
        trailScript.dealsDamageOnTick = true;
        trailScript.ticksPerSecond = fireTrailTicksPerSecond;
        StartCoroutine(destroyFireTrailAfterDuration(trail, calculatedFireTrailDuration));
        if (level >= 5)
        {
            // Level 5 and above widens only the x axis.
            trail.transform.localScale = new Vector3(trail.transform.localScale.x * trailThicknessMultiplier, trail.transform.localScale.y, trail.transform.localScale.z);
        }        
        return trail;
    }

    void createBallistaFXInstance()
    {
        ballistaFXInstance = Instantiate(ballistaFXAttachment);
        ballistaFXInstance.SetActive(false);
    }

    void createNapalmInstance()
    {
        trailFXInstance = Instantiate(trailFXAttachment);
        trailFXInstance.SetActive(false);
    }

    IEnumerator destroyFireTrailAfterDuration(GameObject obj, float dur)
    {
        while(dur > 0)
        {
            dur -= Time.deltaTime;
            yield return null;
        }
        // The trail may already have been destroyed when a newer main trail replaced it.
        if (obj != null)
        {
            Destroy(obj);
        }
    }

    IEnumerator attachFXToBall()
    {
        coroutineRunning = true;
        // Runs until onBallistaImpact sets ballistaImpact. The trail effect is created on the
        // first pass that finds it missing and is hidden on frames with no main ball.
        while (!ballistaImpact)
        {
            if (trailFXInstance != null)
            {
                if (SingleInstance<BattleController>.Instance.MainBall != null)
                {
                    trailFXInstance.transform.position = SingleInstance<BattleController>.Instance.MainBall.transform.position;
                    trailFXInstance.SetActive(true);
                }
                else
                {
                    trailFXInstance.SetActive(false);
                }
            }
            else
            {
                createNapalmInstance();
            }
            yield return null;
        }
        // Resetting both flags lets the next cannon shot start a fresh follower.
        ballistaImpact = false;
        coroutineRunning = false;
    }    

    void onCannonActivated(CannonLogic cl)
    {
        // Allows one new trail for this shot.
        createdFireTrail = false;

        if (ballistaFXInstance == null)
        {
            createBallistaFXInstance();
        }
        ballistaFXInstance.SetActive(true);
        ballistaFXInstance.transform.SetParent(cl.frontPosition);
        ballistaFXInstance.transform.localPosition = Vector3.zero;
        if (trailFXInstance != null)
        {
            // Clears the trail effect's particles so the new follow does not start with the old
            // ones.
            trailFXInstance.GetComponentInChildren<ParticleSystem>().Clear();
        }
        
        // This guard keeps a second follower from starting while one is still running.
        if (!coroutineRunning)
        {
            StartCoroutine(attachFXToBall());
        }
        else
        {
            Debug.Log("The coroutine for PassiveSkill_NapalmBallista is already running");
        }
    }

    void onLandOnGround(PinballPhysicalLogic pinball)
    {
        bool b = false;
        // Landing goes through the same path as a zombie hit, with no impacted object and a
        // throwaway flag.
        onBallistaImpact(pinball, null, ref b);
    }

    void onBallistaImpact(PinballPhysicalLogic ppl, GameObject impactedObject, ref bool keepDefaultLogic)
    {
        // Only set while a follower is running, so a hit with no follower cannot leave a stale
        // flag that would end the next follower at once.
        ballistaImpact = coroutineRunning;

        if (ballistaFXInstance != null)
        {
            ballistaFXInstance.SetActive(false);
        }
        if (!createdFireTrail)
        {
            // The trail runs from the ship to the impact point.
            createFireTrail(ppl.transform.position, SingleInstance<BattleController>.Instance.Ship.transform.position,true);
            createdFireTrail = true;
        }
    }
}
