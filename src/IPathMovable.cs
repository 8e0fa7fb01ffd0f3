using UnityEngine.EventSystems;

/// <summary>
/// A character that walks along a path, once or patrolling back and forth.
/// </summary>
public interface IPathMovable : IEventSystemHandler
{
    CustomPath CurrentPath { get; }
    bool PatrolAlongPath { get; set; }
    void SetPath(CustomPath path);
}
