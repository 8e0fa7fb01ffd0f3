using UnityEngine.EventSystems;

/// <summary>
/// An object that belongs to a stage of the level, by id.
/// </summary>
public interface ILevelID : IEventSystemHandler
{
    int LevelID { get; set; }
}
