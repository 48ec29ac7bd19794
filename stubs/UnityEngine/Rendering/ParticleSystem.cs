// Stand-in for UnityEngine.ParticleSystem and ParticleSystemRenderer (Unity engine): plain, keeps module settings, play state and how many particles were emitted; no simulation.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        World = 1
    }

    public enum ParticleSystemNoiseQuality
    {
        Medium = 1,
        High = 2
    }

    public enum ParticleSystemRenderMode
    {
        Billboard = 0
    }

    public enum ParticleSystemRenderSpace
    {
        View = 0
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode = ParticleSystemRenderMode.Billboard;
        public ParticleSystemRenderSpace alignment = ParticleSystemRenderSpace.View;
        public float maxParticleSize = 0.5f;
    }

    // Unity adds the renderer with the system.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        // Module values live on the system as plain fields: the module structs are views that write through.
        internal bool _playOnAwake = true;
        internal bool _loop = true;
        internal float _duration = 5f;
        internal ParticleSystemSimulationSpace _simulationSpace;
        internal MinMaxCurve _startLifetime = 5f;
        internal MinMaxCurve _startSpeed = 5f;
        internal MinMaxCurve _startSize = 1f;
        internal MinMaxGradient _startColor = Color.white;
        internal int _maxParticles = 1000;
        internal bool _emissionEnabled = true;
        internal bool _shapeEnabled = true;
        internal bool _colorOverLifetimeEnabled;
        internal MinMaxGradient _colorOverLifetime = Color.white;
        internal bool _sizeOverLifetimeEnabled;
        internal MinMaxCurve _sizeOverLifetime = 1f;
        internal bool _noiseEnabled;
        internal ParticleSystemNoiseQuality _noiseQuality = ParticleSystemNoiseQuality.High;
        internal MinMaxCurve _noiseStrength = 1f;
        internal float _noiseFrequency = 0.5f;
        internal bool _noiseDamping = true;
        /// <summary>
        /// Starts false and only Play sets it, so _playOnAwake is kept but never starts the system;
        /// Unity plays such a system on its own when it wakes.
        /// </summary>
        private bool _playing;
        private int _particleCount;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public NoiseModule noise => new NoiseModule(this);

        /// <summary>
        /// Stays true until Stop, even with loop off, because no time passes in this stub; Unity
        /// turns it false once a non-looping system has finished.
        /// </summary>
        public bool isPlaying => _playing;

        // Particles emitted since the last clear, at most maxParticles (they never age out here).
        public int particleCount => _particleCount;

        public void Play(bool withChildren = true) => ForEach(withChildren, s => s._playing = true);

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            ForEach(withChildren, s =>
            {
                s._playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    s._particleCount = 0;
                }
            });
        }

        public void Clear(bool withChildren = true) => ForEach(withChildren, s => s._particleCount = 0);

        /// <summary>
        /// Only the count is used, and the position, velocity, size, lifetime and colour in
        /// emitParams are dropped; Unity spawns particles with those values.
        /// </summary>
        public void Emit(EmitParams emitParams, int count)
        {
            _particleCount = Mathf.Min(_maxParticles, _particleCount + Mathf.Max(0, count));
        }

        private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }

            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(system);
            }
        }

        // Nothing reads a curve or gradient back: they keep nothing.
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
            }

            public MinMaxGradient(Gradient gradient)
            {
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float startLifetime { get; set; }
            public Color32 startColor { get; set; }
            public float rotation { get; set; }
        }

        /// <summary>
        /// The module properties here can only be written, while Unity's module properties can also
        /// be read back.
        /// </summary>
        public struct MainModule
        {
            private readonly ParticleSystem _s;

            internal MainModule(ParticleSystem system) => _s = system;

            public bool playOnAwake { set => _s._playOnAwake = value; }
            public bool loop { set => _s._loop = value; }
            public float duration { set => _s._duration = value; }
            public ParticleSystemSimulationSpace simulationSpace { set => _s._simulationSpace = value; }
            public MinMaxCurve startLifetime { set => _s._startLifetime = value; }
            public MinMaxCurve startSpeed { set => _s._startSpeed = value; }
            public MinMaxCurve startSize { set => _s._startSize = value; }
            public MinMaxGradient startColor { set => _s._startColor = value; }
            public int maxParticles { set => _s._maxParticles = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _s;

            internal EmissionModule(ParticleSystem system) => _s = system;

            public bool enabled { set => _s._emissionEnabled = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _s;

            internal ShapeModule(ParticleSystem system) => _s = system;

            public bool enabled { set => _s._shapeEnabled = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _s;

            internal ColorOverLifetimeModule(ParticleSystem system) => _s = system;

            public bool enabled { set => _s._colorOverLifetimeEnabled = value; }
            public MinMaxGradient color { set => _s._colorOverLifetime = value; }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem _s;

            internal SizeOverLifetimeModule(ParticleSystem system) => _s = system;

            public bool enabled { set => _s._sizeOverLifetimeEnabled = value; }
            public MinMaxCurve size { set => _s._sizeOverLifetime = value; }
        }

        public struct NoiseModule
        {
            private readonly ParticleSystem _s;

            internal NoiseModule(ParticleSystem system) => _s = system;

            public bool enabled { set => _s._noiseEnabled = value; }
            public ParticleSystemNoiseQuality quality { set => _s._noiseQuality = value; }
            public MinMaxCurve strength { set => _s._noiseStrength = value; }
            public float frequency { set => _s._noiseFrequency = value; }
            public bool damping { set => _s._noiseDamping = value; }
        }
    }
}
