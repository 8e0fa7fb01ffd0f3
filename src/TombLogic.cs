using UnityEngine;

/// <summary>
/// A tomb that raises zombies of its own tier while it stands; how long it has stood counts when it
/// is broken.
/// </summary>
public class TombLogic : ZombieSpawnerLogic, IEvolvable
{
    protected float appearTime;
    protected int maxTier = 3;

    /// <summary>
    /// Seconds since the tomb appeared.
    /// </summary>
    public float LifeTime { get { return Time.time - appearTime; } }

    public int Tier { get { return zombieTier; } }

    public int MaxTier
    {
        get { return maxTier; }
        set { maxTier = value; }
    }

    protected virtual void OnEnable()
    {
        appearTime = Time.time;
        ResetSpawnCount();
    }

    public void SetTier(int tier)
    {
        zombieTier = Mathf.Clamp(tier, 1, maxTier);
    }
}
