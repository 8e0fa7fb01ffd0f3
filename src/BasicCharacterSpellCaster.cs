using UnityEngine;

/// <summary>
/// Base of the zombie spell casters: the layers and radius a spell reaches, the interval between
/// casts, and when a cast is interrupted.
/// </summary>
public class BasicCharacterSpellCaster : AbstracterCharacterSpellCaster
{
    public LayerMask effectableLayer;
    public float spellRadius = 5f;
    public float spellInterval = 10f;
    /// <summary>
    /// Seconds the effect a spell puts on its targets lasts.
    /// </summary>
    public float spellDuration = 5f;
    /// <summary>
    /// Starting degree of the effect a spell puts on its targets.
    /// </summary>
    public float spellInitDegreeMultiplier = 1f;

    protected IAttributeContainerReference<Character> characterRef;
    protected IFaintable characterFaintable;
    protected IStimulatable characterStimulatable;
    protected ICrawl characterCrawl;
    protected IHealth characterHealth;

    protected override void Awake()
    {
        base.Awake();
        characterRef = GetComponent<IAttributeContainerReference<Character>>();
        characterFaintable = GetComponent<IFaintable>();
        characterStimulatable = GetComponent<IStimulatable>();
        characterCrawl = GetComponent<ICrawl>();
        characterHealth = GetComponent<IHealth>();
    }

    public override float SpellInterval { get { return spellInterval * castSkillIntervalMultiplier; } }

    public override float SpellRadius { get { return spellRadius; } }

    /// <summary>
    /// No spell can go on while the caster is inactive, dead, fainted, stimulated or crawling, or
    /// while zombies are paused.
    /// </summary>
    public bool IsInterrupted
    {
        get
        {
            return !isActivated
                || (characterHealth != null && characterHealth.IsDead)
                || (characterFaintable != null && characterFaintable.InFaint)
                || (characterStimulatable != null && characterStimulatable.IsStimulated)
                || (characterCrawl != null && characterCrawl.isCrawling)
                || SingleInstance<BattleController>.Instance.PauseZombieBehavior;
        }
    }
}
