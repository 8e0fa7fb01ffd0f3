/// <summary>
/// Forces an explosion applies to rigidbodies: the explosion force (with its radius multiplier
/// and upward modifier) and the push force, used only when applyPhsics is set.
/// </summary>
[System.Serializable]
public struct ExplosionPhysicsParameter
{
    public bool applyPhsics;
    public float explosionForce;
    public float explosionImpactRadiusMulitplier;
    public float explosionUpModifier;
    public float explosionPushForce;
}
