// Stand-in for the engine's Space (UnityEngine): whether a move or turn is along world or local axes.
namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }
}
