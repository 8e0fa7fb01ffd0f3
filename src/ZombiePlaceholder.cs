using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place in a zombie phase group where a zombie appears; which one depends on the difficulty.
/// </summary>
public class ZombiePlaceholder : MonoBehaviour
{
    /// <summary>
    /// Settings a phase group gives all its placeholders.
    /// </summary>
    [System.Serializable]
    public class Param
    {
        public bool randomElement;
        /// <summary>
        /// None keeps each zombie's own element.
        /// </summary>
        public ElementType element = ElementType.None;
    }

    public List<ZombiePlaceHolderUnit> units = new List<ZombiePlaceHolderUnit>();
    public bool isLeader;

    /// <summary>
    /// The first unit for the difficulty, or ZombiePlaceHolderUnit.None.
    /// </summary>
    public ZombiePlaceHolderUnit GetUnit(LevelDifficulty difficulty)
    {
        ZombiePlaceHolderUnit unit = units.Find(u => u.difficulty == difficulty);
        return unit ?? ZombiePlaceHolderUnit.None;
    }

    /// <summary>
    /// Spawns the zombie of the difficulty here, under the same parent, made group leader when it
    /// is the leader of a group that can have one. Null when no zombie stands here at this
    /// difficulty.
    /// </summary>
    public GameObject Initialize(LevelDifficulty difficulty, Param param, bool canHaveLeader, ZombieGroupLeader.OverrideData leaderOverrideData)
    {
        ZombiePlaceHolderUnit unit = GetUnit(difficulty);
        if (unit.zombieName == null)
            return null;
        GameObject zombie = Singleton<ZombiePool>.Instance.Spawn(unit.zombieName, transform.position, transform.rotation, transform.parent, 1f, unit.zombieTier, param.element);
        if (zombie != null && isLeader && canHaveLeader)
        {
            ZombieGroupLeader leader = zombie.GetComponent<ZombieGroupLeader>();
            if (leader == null)
                leader = zombie.AddComponent<ZombieGroupLeader>();
            leader.overrideData = leaderOverrideData;
        }
        return zombie;
    }
}
