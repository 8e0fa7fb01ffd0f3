/*
 * Base for talents tied to an ultimate skill, with empty virtual Init, Start and End hooks for
 * subclasses to override.
 */
using UnityEngine;

public class TalentSkill : Talent
{
    public TalentSkill()
    {
    }

    public virtual void Init(UltimateSkill skill)
    {
    }

    public virtual void Start(UltimateSkill skill)
    {
    }

    public virtual void End(UltimateSkill skill)
    {
    }
}
