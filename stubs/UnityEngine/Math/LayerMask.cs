// Stand-in for the engine's LayerMask (UnityEngine): a bit mask of layers, with the layer names the game uses.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // Index = layer number; the engine's built-in layers first, then the game's own from 8.
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            "Enemy", "impenetrableEnemy", "Pinball", "IgnoreZombiePinball", "Ground", "Destructable", "Flipper", "UnWalkable",
            "BlockBall_UnblockZombie", "BlockBallOnly", "UnblockBall_BlockZombie", "GroundSurface", "Character", "ignoreBall&Zombie", "ParticleEffect",
        };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int bits) => new LayerMask { value = bits };

        // -1 for a name no layer has.
        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(names, layerName);
    }
}
