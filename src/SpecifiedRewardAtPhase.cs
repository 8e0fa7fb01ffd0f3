using System.Collections.Generic;

/// <summary>
/// A bonus chest due from a survival phase on, holding one of the listed drops.
/// </summary>
[System.Serializable]
public class SpecifiedRewardAtPhase
{
    public int phase;
    public List<DropItemInfo> dropItemInfoList = new List<DropItemInfo>();
}
