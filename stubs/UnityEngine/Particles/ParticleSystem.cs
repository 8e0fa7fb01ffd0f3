// Stand-in for the engine's ParticleSystem (UnityEngine): play state, a particle count that Emit raises and Clear empties, and
// the module values the game sets. Nothing is simulated: particles neither move, age nor collide.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public struct ParticleCollisionEvent
    {
        public Vector3 intersection { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 velocity { get; set; }
    }

    public partial class ParticleSystem : Component
    {
        private MinMaxGradient mainStartColor = new MinMaxGradient(Color.white);
        private MinMaxCurve mainStartSize = 1f;
        private MinMaxCurve mainStartSpeed = 5f;
        private MinMaxCurve mainStartLifetime = 5f;
        private MinMaxCurve mainGravityModifier = 0f;
        private int mainMaxParticles = 1000;
        private bool emissionEnabled = true;
        private MinMaxCurve emissionRateOverTime = 10f;
        private MinMaxCurve emissionRateOverDistance = 0f;
        private Burst[] emissionBursts = new Burst[0];
        private float shapeAngle = 25f;
        private float shapeLength = 5f;

        /// <summary>
        /// Starts false and changes only through Play, Pause and Stop, since this stub has no
        /// play-on-awake, while in the engine a new system plays at start by default.
        /// </summary>
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public int particleCount { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        // The engine's older properties, the same values as the main module's.
        public float startSize { get => mainStartSize.constant; set => mainStartSize = value; }
        public float startSpeed { get => mainStartSpeed.constant; set => mainStartSpeed = value; }
        public float startLifetime { get => mainStartLifetime.constant; set => mainStartLifetime = value; }
        public float gravityModifier { get => mainGravityModifier.constant; set => mainGravityModifier = value; }
        public Color startColor { get => mainStartColor.color; set => mainStartColor = value; }
        public int maxParticles
        {
            get => mainMaxParticles;
            set
            {
                mainMaxParticles = value;
                particleCount = Mathf.Min(particleCount, value);
            }
        }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.isPlaying = true;
                ps.isPaused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.isPaused = ps.isPlaying;
                ps.isPlaying = false;
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.isPlaying = false;
                ps.isPaused = false;
                // With StopEmitting the count stays where it was for good, since particles never
                // age here, while in the engine the remaining particles die out over their
                // lifetime.
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    ps.particleCount = 0;
                }
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Systems(withChildren))
            {
                ps.particleCount = 0;
            }
        }

        // Adds up to count particles, never more than maxParticles in all.
        public void Emit(int count)
        {
            particleCount = Mathf.Clamp(particleCount + count, 0, mainMaxParticles);
        }

        // No particle is simulated, so none has collided.
        public int GetSafeCollisionEventSize() => 0;

        public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents) => 0;

        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}
