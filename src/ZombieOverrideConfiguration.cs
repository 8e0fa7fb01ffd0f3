using UnityEngine;

/// <summary>
/// Placed on a zombie set in a stage by hand: the tier and element it starts with.
/// </summary>
public class ZombieOverrideConfiguration : MonoBehaviour
{
    [System.Serializable]
    public class Data
    {
        public bool doOverrideTier;
        public int overrideTier = 1;
        public bool doOverrideElement;
        public ElementType overrideElement;
    }

    public Data data = new Data();
}
