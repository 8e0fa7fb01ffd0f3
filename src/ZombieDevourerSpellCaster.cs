/*
 * Drives the devourer's two spells from Update, which checks summon before eat each frame so that
 * a full stomach is emptied before more food is sought. Starting a spell sets isCastingSpell,
 * stamps lastCastSpellTIme and runs one coroutine. The eat coroutine steers through IMovable
 * toward the food that FindFood picks until it is within eatDistance, waits eatTime, then calls
 * ExecuteSkill to swallow it. The summon coroutine waits summonTime and spawns one zombie per
 * filled stomach room through ZombiePool. FinishCastSpell ends either spell by stopping every
 * coroutine on this component and clearing the approaching, eating and summoning flags.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The devourer's spells. Eating: it walks to the nearest food (anything on foodLayer within
/// spellRadius), swallows it, and grows; each swallow fills one room of its stomach. Summoning:
/// with a full stomach it spits the swallowed ones out as summonZombieName zombies in front of it
/// and empties its stomach.
/// </summary>
public class ZombieDevourerSpellCaster : BasicCharacterSpellCaster
{
    const int SPELL_EAT = 0;
    const int SPELL_SUMMON = 1;

    public LayerMask foodLayer;
    public string summonZombieName;
    public int maxStomachRoom = 3;
    public float growPerFood = 0.25f;
    public float eatDistance = 1.5f;
    public float eatTime = 2f;
    public float approachTimeout = 8f;
    public float summonTime = 2f;
    /// <summary>
    /// Local offset of the point zombies are summoned at.
    /// </summary>
    public Vector3 summonOffset = new Vector3(0f, 0f, 2f);

    protected IMovable movable;
    protected Vector3 initScale;
    /// <summary>
    /// Fixed buffer for the overlap query, so at most 16 colliders in range are looked at and no
    /// array is allocated per search.
    /// </summary>
    readonly Collider[] foodInRange = new Collider[16];
    GameObject food;
    int currentStomachRoom;
    float growupProgress;
    bool approaching;
    bool eating;
    bool summoning;

    public int CurrentStomachRoom { get { return currentStomachRoom; } }
    /// <summary>
    /// growPerFood for every food swallowed.
    /// </summary>
    public float GrowupProgress { get { return growupProgress; } }
    public bool IsApproachingToFood { get { return approaching; } }
    public bool IsEatingFood { get { return eating; } }
    public bool IsSummoning { get { return summoning; } }
    public Vector3 SummonZombiePosition { get { return transform.TransformPoint(summonOffset); } }

    protected override void Awake()
    {
        base.Awake();
        movable = GetComponent<IMovable>();
        // Growth is computed from this first scale, so it does not compound: after two foods at
        // 0.25 the progress is 0.5 and the scale is initScale times 1.25.
        initScale = transform.localScale;
    }

    void Update()
    {
        // While interrupted, a running spell is ended and no new one starts.
        if (IsInterrupted)
        {
            if (isCastingSpell)
                FinishCastSpell();
            return;
        }
        if (CanCastSpell(SPELL_SUMMON))
            StartCastSpell(SPELL_SUMMON);
        else if (CanCastSpell(SPELL_EAT))
            StartCastSpell(SPELL_EAT);
    }

    GameObject FindFood()
    {
        int n = Physics.OverlapSphereNonAlloc(transform.position, spellRadius, foodInRange, foodLayer);
        GameObject nearest = null;
        float nearestDistance = float.MaxValue;
        for (int i = 0; i < n; i++)
        {
            GameObject candidate = foodInRange[i].gameObject;
            IHealth health = candidate.GetComponent<IHealth>();
            // Skips the devourer's own collider and dead bodies; an object without IHealth still
            // counts as food.
            if (candidate == gameObject || (health != null && health.IsDead))
                continue;
            // Squared distance orders candidates the same as distance, with no square root.
            float distance = (candidate.transform.position - transform.position).sqrMagnitude;
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = candidate;
            }
        }
        return nearest;
    }

    public override bool CanCastSpell(int spellID)
    {
        if (isCastingSpell)
            return false;
        if (spellID == SPELL_SUMMON)
            return currentStomachRoom >= maxStomachRoom;
        // Eating also needs the cooldown to have passed, room in the stomach and food in range;
        // summoning ignores the cooldown.
        return !InCoolDown && currentStomachRoom < maxStomachRoom && FindFood() != null;
    }

    public override void StartCastSpell(int spellID = 0)
    {
        isCastingSpell = true;
        lastCastSpellTIme = Time.time;
        // Any spell id other than SPELL_SUMMON starts eating.
        StartCoroutine(spellID == SPELL_SUMMON ? SummonCoroutine() : EatCoroutine());
    }

    IEnumerator EatCoroutine()
    {
        food = FindFood();
        approaching = true;
        while (approaching)
        {
            // The approach gives up when the spell was ended elsewhere, the food is gone or
            // hidden, or approachTimeout seconds have passed since the cast began.
            if (!isCastingSpell || food == null || !food.activeInHierarchy || Time.time - lastCastSpellTIme > approachTimeout)
            {
                FinishCastSpell();
                yield break;
            }
            Vector3 offset = food.transform.position - transform.position;
            // Height is ignored, so food above or below on a slope still counts as reached.
            offset.y = 0f;
            if (offset.magnitude <= eatDistance)
                approaching = false;
            else if (movable != null)
                movable.SetDestination(food.transform.position);
            yield return null;
        }
        if (movable != null)
            movable.ClearDestination();
        eating = true;
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(SPELL_EAT, 1f, true));
        yield return new WaitForSeconds(eatTime);
        // The spell may have been ended during the wait; only a cast still running swallows.
        if (isCastingSpell)
            ExecuteSkill();
        FinishCastSpell();
    }

    IEnumerator SummonCoroutine()
    {
        summoning = true;
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(SPELL_SUMMON, 1f, true));
        yield return new WaitForSeconds(summonTime);
        if (isCastingSpell && !string.IsNullOrEmpty(summonZombieName))
        {
            LevelLogic stage = SingleInstance<BattleController>.Instance.CurrentStage;
            // One zombie per filled room; a failed spawn is skipped, but the stomach is still
            // emptied afterwards.
            for (int i = 0; i < currentStomachRoom; i++)
            {
                GameObject zombie = Singleton<ZombiePool>.Instance.Spawn(summonZombieName, SummonZombiePosition, transform.rotation, stage.transform);
                if (zombie == null)
                    continue;
                stage.AddZombie(zombie);
                ExecuteEvents.Execute<IActive>(zombie, null, (x, y) => x.SetActive(true));
            }
            currentStomachRoom = 0;
        }
        FinishCastSpell();
    }

    /// <summary>
    /// Swallows the food it reached, and grows.
    /// </summary>
    public override void ExecuteSkill()
    {
        if (food == null || !food.activeInHierarchy)
            return;
        GameObject swallowed = food;
        // The food is first killed through its IDeath handlers and then made to disappear.
        ExecuteEvents.Execute<IDeath>(swallowed, null, (x, y) => x.OnDeath(0, true));
        ExecuteEvents.Execute<IDeath>(swallowed, null, (x, y) => x.OnDisappear());
        food = null;
        // Clamped so that an extra swallow cannot push the count past maxStomachRoom.
        currentStomachRoom = Mathf.Min(currentStomachRoom + 1, maxStomachRoom);
        growupProgress += growPerFood;
        transform.localScale = initScale * (1f + growupProgress * 0.5f);
    }

    public override void FinishCastSpell()
    {
        base.FinishCastSpell();
        // Stops whichever spell coroutine is running, so an interruption also cancels a wait in
        // progress.
        StopAllCoroutines();
        // Movement is only steered while approaching or eating, so only then is the destination
        // cleared.
        if ((approaching || eating) && movable != null)
            movable.ClearDestination();
        approaching = false;
        eating = false;
        summoning = false;
    }
}
