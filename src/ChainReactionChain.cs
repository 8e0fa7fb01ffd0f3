/*
 * Stretches a chain effect between two anchor objects every frame. Initialize supplies the
 * anchors. Update then keeps the object at their midpoint, facing from the first anchor to the
 * second, and lays a straight line renderer between them. It also scrolls the line's texture,
 * tunes both trail particle systems to the chain's length and sizes the box collider to span the
 * gap. When either anchor is missing or inactive the chain deactivates itself, so Initialize must
 * run before the object's first Update.
 */
using UnityEngine;

public class ChainReactionChain : MonoBehaviour
{
    public ParticleSystem particle_chain_trail_1;
    public ParticleSystem particle_chain_trail_2;

    [Header("Line Renderer")]
    public float lineOffsetSpeed = 10;
    LineRenderer line;
    int line_points_num = 20;
    Vector3[] line_points;
    Vector2 lineOffset;
    Vector2 lineTiling = Vector2.one;

    BoxCollider m_Collider;
    Vector3 m_Collider_Size;

    GameObject anchor_1, anchor_2;

    Vector3 posDiff;

    public float emissionRateToSpeed = 0.6f;
    /// <summary>
    /// Particle settings for each trail, captured once in Awake so Update can rewrite rates without
    /// fetching the modules again each frame.
    /// </summary>
    Emission emission1, emission2;

    void Awake()
    {
        emission1 = new Emission(particle_chain_trail_1);
        emission2 = new Emission(particle_chain_trail_2);

        m_Collider = GetComponent<BoxCollider>();
        m_Collider_Size = m_Collider.size;
        line = GetComponent<LineRenderer>();
        line_points = new Vector3[line_points_num];
    }

    void Update()
    {
        if (anchor_1 != null && anchor_1.gameObject.activeSelf &&
            anchor_2 != null && anchor_2.gameObject.activeSelf)
        {
            transform.position = (anchor_1.transform.position + anchor_2.transform.position) / 2f;
            posDiff = anchor_2.transform.position - anchor_1.transform.position;
            var dis = posDiff.magnitude;
            transform.rotation = Quaternion.LookRotation(posDiff);

            // Speed is derived from half the gap; for example, anchors 8 apart with a start
            // lifetime of 2 give 4 / 2 = 2.
            var speed = CalculateParticleSpeed(dis / 2f , particle_chain_trail_1);
            AdjustEmissionRateDueToSpeed(emission1, speed);
            AdjustEmissionRateDueToSpeed(emission2, speed);

            for (int i = 0; i < line_points.Length; i++)
            {
                line_points[i] = anchor_1.transform.position + i * (anchor_2.transform.position - anchor_1.transform.position) / line_points_num;
            }
            // The last point is pinned to the second anchor so the line always ends exactly on it.
            line_points[line_points.Length - 1] = anchor_2.transform.position;


            line.SetPositions(line_points);
            lineOffset.x += lineOffsetSpeed * Time.deltaTime;

            // Chains longer than 10 units repeat the texture twice along the line instead of once.
            if (dis > 10)
            {
                lineTiling.Set(2, 1);
            }
            else
            {
                lineTiling.Set(1, 1);
            }

            line.material.mainTextureScale = lineTiling;
            line.material.mainTextureOffset = lineOffset;

            if (m_Collider != null)
            {
                // Because the object sits at the midpoint and faces along posDiff, setting the
                // local z size to the distance makes the box reach both anchors.
                m_Collider_Size.z = dis;
                m_Collider.size = m_Collider_Size;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void Initialize(GameObject obj1, GameObject obj2)
    {
        anchor_1 = obj1;
        anchor_2 = obj2;
    }

    float CalculateParticleSpeed(float distance, ParticleSystem particle)
    {
        var speed = distance / particle.main.startLifetime.constant;
        return speed;
    }

    void AdjustEmissionRateDueToSpeed(Emission emission, float speed)
    {
        emission.mainStartSpeed.constant = speed;
        emission.mainModule.startSpeed = emission.mainStartSpeed;
        // The rate grows linearly with speed; speed 10 with the default 0.6 gives a maximum rate
        // of 6 per second.
        emission.emissionRate.constantMax = emissionRateToSpeed * speed;
        emission.emissionModule.rateOverTime = emission.emissionRate;
    }

    public struct Emission
    {
        public ParticleSystem.MainModule mainModule;
        public ParticleSystem.MinMaxCurve mainStartSpeed;
        public ParticleSystem.EmissionModule emissionModule;
        public ParticleSystem.MinMaxCurve emissionRate;

        public Emission(ParticleSystem particle)
        {
            mainModule = particle.main;
            mainStartSpeed = mainModule.startSpeed;
            emissionModule = particle.emission;
            emissionRate = emissionModule.rateOverTime;
        }
    }
}
