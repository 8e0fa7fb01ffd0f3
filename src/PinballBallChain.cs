/*
 * Stretches a damaging chain between two anchor objects. Each frame Update recentres and turns
 * this object between the anchors, rebuilds the line points, scrolls the texture, sizes the box
 * collider to the gap and retunes both trail particle systems to the span. Initialize must supply
 * the anchors first, because Update deactivates the object whenever either anchor is missing or
 * inactive. Anything on the damageable layers that enters the trigger gets a pooled shock effect
 * and damage computed for the owner. PlayAttenuationEffect starts a coroutine that makes the line
 * flicker, and disabling the component ends the flicker and leaves the line shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinballBallChain : MonoBehaviour, IHasOwner<Character>
{
    public ParticleSystem particle_chain_trail_1;
    public ParticleSystem particle_chain_trail_2;

    public float castDamageInterval = 2f;
    public float emissionRateToSpeed = 0.6f;

    [Header("Line Renderer")]
    public float lineOffsetSpeed = 10f;
    private LineRenderer line;
    private Vector3[] line_points;
    /// <summary>
    /// Update divides the span by this count while it loops over line_points, which Awake sizes
    /// from it, so the two only match if the count is not changed after Awake.
    /// </summary>
    private int line_points_num = 20;
    private Vector2 lineOffset;
    private Vector2 lineTiling = Vector2.one;

    [Header("Atten")]
    public float atten_time_start = 0.04f;
    public float atten_time_end = 0.02f;
    public float atten_time_random_multiplier = 0.2f;
    public float atten_interval_start = 0.04f;
    public float atten_interval_end = 0.02f;
    private float atten_Duration = 3f;

    public BattleEffect.BasicParam shockEffectParam;
    
    public LayerMask damagableLayer;
    
    public DamageCalculator.Param damageParam;
    
    
    private bool atten_Triggered;
    private Coroutine attenCoroutine;

    private BoxCollider m_Collider;
    private Vector3 m_Collider_Size;
    
    private Character owner;
    private GameObject anchor_1;
    private GameObject anchor_2;
    private Vector3 posDiff;

    private CalculatedDamageData damagedData;

    private Emission emission1;
    private Emission emission2;

    /// <summary>
    /// Caches a particle system's main and emission modules, with copies of their speed and rate
    /// curves, so Update can rewrite them every frame.
    /// </summary>
    public struct Emission
    { 
        public ParticleSystem.MinMaxCurve mainStartSpeed;
        public ParticleSystem.MainModule mainModule;
        public ParticleSystem.EmissionModule emissionModule;
        public ParticleSystem.MinMaxCurve emissionRate;
        public Emission(ParticleSystem particle)
        {
            mainStartSpeed = particle.main.startSpeed;
            mainModule = particle.main;
            emissionModule = particle.emission;
            emissionRate = emissionModule.rateOverTime;
        }
    }

    private void Awake()
    {
        emission1 = new Emission(particle_chain_trail_1);
        emission2 = new Emission(particle_chain_trail_2);
        
        m_Collider = GetComponent<BoxCollider>();
        m_Collider_Size = m_Collider.size;
        
        line = GetComponent<LineRenderer>();
        line_points = new Vector3[line_points_num];
    }
    
    void OnEnable()
    {
        // Starts the flicker that PlayAttenuationEffect asked for while this component was
        // disabled.
        if(atten_Triggered && attenCoroutine == null)
        {
            attenCoroutine = StartCoroutine(PlayAttenuationEffectCoroutine());
        }
    }

    void OnDisable()
    {
        // Clears the flicker flag and shows the line, so a chain disabled during a hidden phase
        // comes back visible.
        StopAttenuationEffect();
    }
    // Update is called once per frame
    void Update()
    {
        if (anchor_1 != null && anchor_1.gameObject.activeSelf && anchor_2 != null && anchor_2.gameObject.activeSelf)
        {
            // The chain sits at the midpoint and faces from anchor_1 to anchor_2, so its local z
            // axis runs along the chain.
            transform.position = (anchor_1.transform.position + anchor_2.transform.position) / 2;
            posDiff = (anchor_2.transform.position - anchor_1.transform.position);
            float length = posDiff.magnitude;
            transform.rotation = Quaternion.LookRotation(posDiff);
            
            // Speed is half the chain length divided by trail 1's start lifetime, so a particle
            // covers half the span in one lifetime. For example, length 8 and lifetime 0.5 give
            // speed 8 and a maximum emission rate of 0.6 × 8 = 4.8 for both systems.
            float speed = CalculateParticleSpeed(length/2, particle_chain_trail_1); 
            
            AdjustEmissionRateDueToSpeed(emission1, speed);
            AdjustEmissionRateDueToSpeed(emission2, speed);
            
            //Update Line Position
            for (int i = 0; i < line_points.Length; i++)
            {
                line_points[i] = anchor_1.transform.position +
                                 i * (anchor_2.transform.position - anchor_1.transform.position) / line_points_num;
            }

            // Point i sits at i/20 of the span, so the loop stops at 19/20. Pinning the last point
            // to anchor_2 makes the line reach the end.
            line_points[line_points.Length - 1] = anchor_2.transform.position;
            line.SetPositions(line_points);
            
            //Adjust Line
            lineOffset.x += lineOffsetSpeed * Time.deltaTime;

            // Chains longer than 10 units tile the texture twice along the line; shorter ones show
            // it once.
            if (length > 10)
            {
                lineTiling.Set(2f, 1f);
            }
            else
            {
                lineTiling.Set(1f, 1f);
            }
            
            
            line.material.mainTextureScale =
                lineTiling;
            line.material.mainTextureOffset = lineOffset;
            
            if (m_Collider != null)
            {
                // Only the z extent follows the chain length, which lies along local z. x and y
                // keep the size cached in Awake.
                m_Collider_Size.z = length;
                m_Collider.size = m_Collider_Size;
            }
        }
        else {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts the flicker once; calls made while it is already triggered are ignored, new duration
    /// included. If the component is disabled, only the flag is set, and OnEnable starts the
    /// coroutine.
    /// </summary>
    public void PlayAttenuationEffect(float duration = 3f)
    {
        if(!atten_Triggered)
        {
            atten_Triggered = true;
            atten_Duration = duration;

            if(enabled)
            {
                attenCoroutine = StartCoroutine(PlayAttenuationEffectCoroutine());
            }
        }
    }

    public void StopAttenuationEffect()
    {
        atten_Triggered =  false;
        line.enabled = true;
    }

    /// <summary>
    /// Each loop keeps the line visible for interval seconds, then hides it for attenTime. Progress
    /// is clamped, so the values hold their end settings after atten_Duration. With the defaults, a
    /// cycle starts at 0.02 s visible and 0.032–0.048 s hidden, and ends at 0.04 s visible and
    /// 0.016–0.024 s hidden.
    /// </summary>
    private IEnumerator PlayAttenuationEffectCoroutine()
    {
        float attenTime = atten_time_start;
        float interval = atten_interval_end;
        float startTime = Time.time;
        float progress = 0;
        while(atten_Triggered)
        {
            progress = (Time.time - startTime) / atten_Duration;
            progress = Mathf.Clamp01(progress);

            interval = Mathf.Lerp(atten_interval_end, atten_interval_start, progress);
            attenTime = Mathf.Lerp(atten_time_start, atten_time_end, progress) *
                        Random.Range(1f - atten_time_random_multiplier, 1f + atten_time_random_multiplier);
            yield return new WaitForSeconds(interval);
            line.enabled = false;
            yield return new WaitForSeconds(attenTime);
            line.enabled = true;
        }

        line.enabled = true;
    }

    void OnTriggerEnter(Collider other)
    {
        
        // Skip if not the same layer
        if (!CustomMethods.HasLayer(other.gameObject, damagableLayer.value)) return;


        //Set Shock Debuff if possible
        if(ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject)){
            // A shock effect is fetched from the pool only for targets that implement IEffectable,
            // and it is added only if the pool returns one.
            BattleEffect shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock , shockEffectParam , owner);
            if (shockEffect != null)
            {
                ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(shockEffect,false));
            }
        }

        //Apply Damage
        // Find character
        var attributeClassInstanceRef = other.GetComponent<IAttributeContainerReference<Character>>();
        // A collider with no attribute container reference gives a null damaged character, and
        // damage is still calculated and sent.
        var damagedCharacter = attributeClassInstanceRef == null ? null : attributeClassInstanceRef.GetClassInstance();

        damagedData = DamageCalculator.Calculate(owner, damagedCharacter, 1f, gameObject, damageParam);

        ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damagedData,true));
    }

    public void Initialize(GameObject _ball_1, GameObject _ball_2, Character owner)
    {
        anchor_1 = _ball_1;
        anchor_2 = _ball_2;
        SetOwner(owner);
    }

    private float CalculateParticleSpeed(float distance, ParticleSystem particle)
    {
        float speed = distance / particle.main.startLifetime.constant;
        return speed;
    }

    private void AdjustEmissionRateDueToSpeed(Emission emission ,float speed)
    {
        emission.mainStartSpeed.constant = speed;
        emission.mainModule.startSpeed = emission.mainStartSpeed;
        emission.emissionRate.constantMax = emissionRateToSpeed * speed;
        emission.emissionModule.rateOverTime = emission.emissionRate;
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }
}
