using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something with a level up to a max level (a hero, a skill).
/// </summary>
public interface ILevelable : IEventSystemHandler
{
    int Level { get; }
    int MaxLevel { get; }
}
