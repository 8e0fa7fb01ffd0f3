// Stand-in for the engine's particle modules and value types (UnityEngine.ParticleSystem nested types). Modules are handles: a
// copy writes straight through to its ParticleSystem, as in the engine, so `var m = ps.main; m.startSize = 2;` changes ps.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            /// <summary>
            /// The single value lands in both ends here, so constantMin reads it back; the engine's
            /// constructor leaves constantMin at 0.
            /// </summary>
            public MinMaxCurve(float constant)
            {
                constantMin = constant;
                constantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            // The single value of a constant curve; the engine keeps it in constantMax.
            public float constant { get => constantMax; set => constantMax = value; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;

            public MinMaxGradient(Color color)
            {
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public Color color { get => colorMax; set => colorMax = value; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public float time;
            public short minCount;
            public short maxCount;

            public Burst(float time, short count)
            {
                this.time = time;
                minCount = count;
                maxCount = count;
            }

            public Burst(float time, short minCount, short maxCount)
            {
                this.time = time;
                this.minCount = minCount;
                this.maxCount = maxCount;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem ps;

            internal MainModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public MinMaxGradient startColor { get => ps.mainStartColor; set => ps.mainStartColor = value; }
            public MinMaxCurve startSize { get => ps.mainStartSize; set => ps.mainStartSize = value; }
            // For a constant size, the constant itself.
            public float startSizeMultiplier { get => ps.mainStartSize.constant; set => ps.mainStartSize = value; }
            public MinMaxCurve startSpeed { get => ps.mainStartSpeed; set => ps.mainStartSpeed = value; }
            public MinMaxCurve startLifetime { get => ps.mainStartLifetime; set => ps.mainStartLifetime = value; }
            public MinMaxCurve gravityModifier { get => ps.mainGravityModifier; set => ps.mainGravityModifier = value; }
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem ps;

            internal EmissionModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => ps.emissionRateOverTime; set => ps.emissionRateOverTime = value; }
            public MinMaxCurve rateOverDistance { get => ps.emissionRateOverDistance; set => ps.emissionRateOverDistance = value; }
            // The engine's older name for rateOverTime.
            public MinMaxCurve rate { get => ps.emissionRateOverTime; set => ps.emissionRateOverTime = value; }

            /// <summary>
            /// A null array throws here on bursts.Length, while the engine treats null as no
            /// bursts.
            /// </summary>
            public void SetBursts(Burst[] bursts) => SetBursts(bursts, bursts.Length);

            public void SetBursts(Burst[] bursts, int size)
            {
                ps.emissionBursts = new Burst[size];
                System.Array.Copy(bursts, ps.emissionBursts, size);
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem ps;

            internal ShapeModule(ParticleSystem ps)
            {
                this.ps = ps;
            }

            public float angle { get => ps.shapeAngle; set => ps.shapeAngle = value; }
            public float length { get => ps.shapeLength; set => ps.shapeLength = value; }
        }
    }
}
