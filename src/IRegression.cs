using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An enemy that can be sent back to a lower tier.
/// </summary>
public interface IRegression : IEventSystemHandler
{
    bool CanRegress();
    bool Regress(int tier);
}
