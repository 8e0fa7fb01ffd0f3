using UnityEngine.EventSystems;

/// <summary>
/// Something with tiers (1 to MaxTier) that a tier change upgrades.
/// </summary>
public interface IEvolvable : IEventSystemHandler
{
    int Tier { get; }
    int MaxTier { get; set; }
    void SetTier(int tier);
}
