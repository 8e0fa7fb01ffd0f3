using UnityEngine;

/// <summary>
/// The battle's world-space canvas: UIPanel holds health bars and timers over objects,
/// dialogPanel the speech bubbles.
/// </summary>
public class WorldUILogic : SingleInstance<WorldUILogic>
{
    public Transform UIPanel;
    public Transform dialogPanel;
}
