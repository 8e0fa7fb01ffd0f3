/*
 * Base spell caster that records when the last spell was cast and whether a cast is in progress,
 * while subclasses supply the interval, the radius, per-spell permission and the casting
 * behaviour.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class AbstracterCharacterSpellCaster : MonoBehaviour, ISpellCaster, IActive, IEventSystemHandler
{
	public bool drawGizmos;
	[HideInInspector]
	public float lastCastSpellTIme = 0;

	protected bool isActivated = false;

	protected virtual void Awake()
	{
	}

	protected virtual float castSkillIntervalMultiplier
	{
		get { return 1f; }
	}

	public float LastCastSpellTime { get { return lastCastSpellTIme; } }

	public virtual void SetActive(bool active)
	{
		isActivated = active;
	}
	public virtual bool IsActivated { get { return isActivated; } }

	public virtual bool CanCastSpell(int spellID)
	{
		return true;
	}


	public virtual float SpellInterval { get { return 10f; } }
	/// <summary>
	/// True for SpellInterval seconds after lastCastSpellTIme; with the start value 0 and the
	/// default of 10, the first 10 seconds of play count as cooldown.
	/// </summary>
	public virtual bool InCoolDown { get { return Time.time - lastCastSpellTIme < SpellInterval; } }
	public bool isCastingSpell { get; set; }


	public virtual void StartCastSpell(int spellID = 0)
	{
	
	}

	/// <summary>
	/// Clears only the casting flag; the base StartCastSpell does nothing, so subclasses set the
	/// flag and the cast time.
	/// </summary>
	public virtual void FinishCastSpell()
	{
		isCastingSpell = false;
	}

	public virtual void ExecuteSkill()
	{

	}

	public virtual float SpellRadius { get { return 10f; } }
}
