/*
 * Surrounds the ball with a vortex field. Zombies entering its trigger may be damaged once by a
 * random roll and are then pulled toward the ball while it is on the ground. Radius, chance,
 * damage and pull force all grow with level. On enable the field is shown, and a coroutine waits
 * for the battle to begin before sizing the trigger and particles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BallModifier_Vacuum : BallModifier {
    #region EXPOSE


    public GameObject dragFxPrefab;
    public GameObject field;
    public bool showGizmos;
    public DamageCalculator.Param param;
    public AudioClip[] audio_suck;

    #endregion
    #region PRIVATE METHODS

    private SphereCollider rangeTrigger;
    /// <summary>
    /// Holds colliders that passed the roll in OnTriggerEnter. OnTriggerStay pulls only these, and
    /// a zombie that re-enters and passes again is added again.
    /// </summary>
    private List<Collider> affecttedZombies = new List<Collider>();


    bool isShowing
    {
        get{ return field.activeInHierarchy; }
    }

    #endregion
    #region Properties

    /// <summary>
    /// At level 2 these give radius 4, chance 0.4 and damage multiplier 1.5.
    /// </summary>
    float radius	{ get { return 3f + 0.5f * level; } }
    float probability	{ get { return 0.3f + 0.05f * level; } }
    float damageMultiplier	{ get { return 0.5f + 0.5f * level; } }


    #endregion


    #region MonoBehaviour


    protected override void OnEnable()
    {
        base.OnEnable();
        field.SetActive(true);
        rangeTrigger = this.GetComponent<SphereCollider>();

        // Restarts on every enable, so the sizing waits for IsBattleBegan each time.
        StartCoroutine(DelayStart());
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        field.SetActive(false);
    }

    private IEnumerator DelayStart()
    {
        yield return new WaitUntil(
            () => SingleInstance<BattleController>.Instance.IsBattleBegan
        );

        // Dynamic Vortex Size Depending on Level
        rangeTrigger.radius = radius;
        var main = field.GetComponent<ParticleSystem>().main;
        // The particle size is four times the radius, so radius 4 gives a start size of 16.
        main.startSize = radius*4;
    }


    protected override void Update()
    {
        base.Update();
        // Keeps the field 0.49 units below the ball every frame.
        field.transform.position = transform.position + Vector3.down * 0.49f;
    }

    void OnTriggerEnter(Collider other)
    {
        if (CustomMethods.HasLayer(other.gameObject, hitLayer.value))
        {
            var zombieLogic = other.GetComponent<ZombieLogic>();
            // Only activated, standing, grounded, non-boss zombies qualify, and then only if a
            // random roll falls under the level-based chance.
            if (zombieLogic != null && zombieLogic.IsActivated && !zombieLogic.IsUnderground && !zombieLogic.isCrawling && !zombieLogic.IsFallDown && !zombieLogic.isInTheAir && !zombieLogic.isBoss && Random.Range(0f, 1f) < probability)
            {
                var inst = SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(dragFxPrefab, other.transform.position, other.transform);
                inst.SetActive(true);

                Character enemy = null;
                var attr = other.GetComponent<IAttributeContainerReference<Character>>();
                if (attr != null)
                {
                    enemy = attr.GetClassInstance();
                }

                var cdd = DamageCalculator.Calculate(Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero, enemy, damageMultiplier, this.gameObject,param);
                // Delivers the damage through the event system to the DamagableZombieLogic on the
                // collider's object.
                ExecuteEvents.Execute<DamagableZombieLogic>(other.gameObject, null, (y, eventData) => y.OnApplyDamage(cdd, true));

                affecttedZombies.Add(other);

                playAudio(audio_suck);
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        // Pulls only listed zombies, and only while the parent ball is on the ground.
        if (affecttedZombies.Contains(other) && GetComponentInParent<PinballPhysicalLogic>().IsOnGround)
            other.attachedRigidbody.AddForce(
                GetForce(other.transform.position)
            );
    }

    void OnDrawGizmos()
    {
        if (showGizmos)
        {
            Gizmos.color = new Color(1, 0.3f, 0.2f, 0.5f);
            Gizmos.DrawSphere(transform.position, radius);
        }
    }

    private Vector3 GetForce(Vector3 origin)
    {
        Vector3 direction = (transform.position - origin).normalized;
        // The force is horizontal, and z is kept only when negative, so targets are never pushed
        // toward +z. It is not renormalized after z is zeroed. At level 2 the scale is 80000 +
        // 20000 = 100000.
        return new Vector3(direction.x, 0, direction.z > 0 ? 0 : direction.z) * (80000 + 10000 * level);
    }
    #endregion
}
