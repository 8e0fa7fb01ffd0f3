/*
 * Builds a rotating lightning blade twice radius long. Initialize stretches the two line
 * renderers, trail effects and box collider out to radius on each side, and stores the damage
 * multiplier and owner. Update turns the blade's yaw toward that of mainBall. Every object on
 * damagableLayer it touches takes the same precomputed damage and, if it handles effects, a shock
 * effect.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class LightningSaber : MonoBehaviour, IHasOwner<Character>
{
    public BattleEffect.BasicParam shockEffectParam;

    public LayerMask damagableLayer;

    public GameObject[] fx_trails;
    [Header("Line Renderer")]
    private LineRenderer[] lines;

    public GameObject fx_hit;

    public DamageCalculator.Param damageParam;

    public bool canClearZombieBuffs;

    BoxCollider m_Collider;

    Character owner;

    CalculatedDamageData damagedData = CalculatedDamageData.One;

    Collider[] heap;

    Transform mainBall;

    public void Initialize(float radius, Character owner, Transform _mainball, float _damageMultiplier)
    {
        m_Collider = GetComponent<BoxCollider>();
        heap = new Collider[25];
        lines = GetComponentsInChildren<LineRenderer>();
        // Must be set before SetOwner below, which precomputes damage from damageParam.
        damageParam.attackMultiplier = _damageMultiplier;
        for (int i = 0; i < lines.Length; i++)
        {
            if (i == 0)
            {
                // The first line reaches radius forward and the second radius back, together
                // spanning the collider's length.
                lines[i].SetPosition(1, Vector3.forward * radius);
            }
            if (i == 1)
            {
                lines[i].SetPosition(1, Vector3.back * radius);
            }
        }
        for (int i = 0; i < fx_trails.Length; i++)
        {
            var localPos = fx_trails[i].transform.localPosition;
            // Each trail keeps its side of the centre but moves out to exactly radius.
            localPos.z = Mathf.Sign(localPos.z) * radius;
            fx_trails[i].transform.localPosition = localPos;
        }
        SetOwner(owner);
        mainBall = _mainball;
        m_Collider.size = new Vector3(.5f, .5f, 2 * radius);
    }

    void Update()
    {
        if (mainBall != null)
        {
            // Only the y rotation is followed, easing toward it by 15 times the frame time each
            // frame.
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, mainBall.transform.rotation.eulerAngles.y, 0), 15f * Time.deltaTime);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, damagableLayer.value))
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(other.gameObject))
            {
                if (canClearZombieBuffs)
                {
                    // Strips every effect whose sender is a zombie before adding the shock.
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.KillAll((be) => { return be.Sender != null && be.Sender.IsZombie; }));
                }
                var shockEffect = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, shockEffectParam, owner);
                if (shockEffect != null)
                {
                    ExecuteEvents.Execute<IEffectable>(other.gameObject, null, (x, y) => x.Add(shockEffect));
                }
            }


            if (fx_hit != null)
            {
                var hitPos = other.transform.position;
                hitPos.y = transform.position.y;
                SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_hit, hitPos);
            }

            ExecuteEvents.Execute<IOnAppyDamage>(other.gameObject, null, (x, y) => x.OnApplyDamage(damagedData, true));
        }
    }

    public void SetOwner(Character _owner)
    {
        owner = _owner;
        // Damage is calculated once, with no target, so every hit uses the same value until the
        // owner is set again.
        damagedData = DamageCalculator.Calculate(owner, null, 1, gameObject, damageParam);
    }

    public Character GetOwner()
    {
        return owner;
    }
}
