using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Something that changes while the hero's fever lasts.
/// </summary>
public interface IFeverable : IEventSystemHandler
{
    void EnterFever(float duration = 99f);
    void ExitFever();
}
