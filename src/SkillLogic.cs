/*
 * Base component for a spawned skill: it holds the owning character, its metadata, and a level
 * whose setter clamps to 1–5, so assigning 0 gives 1 and 9 gives 5.
 */
using UnityEngine;

public class SkillLogic : MonoBehaviour , ILevelable , IHasOwner<Character>
{
    protected Character owner;

    SkillMetaData skillMeta;
    public SkillMetaData SkillMeta { get { return skillMeta; } set { skillMeta = value; }}

    public virtual void SetOwner(Character _owner)
    {
        owner = _owner;
    }

    public Character GetOwner()
    {
        return owner;
    }

    protected int level = 1;
    protected int maxLevel = 5;
    protected int minLevel = 1;

    public virtual int Level { get { return level; } set { level = Mathf.Clamp(value, minLevel, maxLevel); } }
    public int MaxLevel { get { return maxLevel; } }

}
