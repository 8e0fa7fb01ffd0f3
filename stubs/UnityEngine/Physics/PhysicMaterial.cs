// Stand-in for the engine's PhysicMaterial (UnityEngine): a collider's surface asset; only assigned by the game, so it holds nothing.
namespace UnityEngine
{
    public class PhysicMaterial : Object
    {
    }
}
