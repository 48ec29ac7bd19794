/*
 * Animates an energy beam from a start point to an end point. A `LineRenderer` grows along an
 * arced, wobbling path, a point light rides the head, and travel motes are emitted by hand each
 * frame. On arrival the effect plays a four-wave particle burst, fades the beam over the linger
 * time, raises `Finished`, and can then destroy itself once the particles have died out. Every
 * `Play` overload ends in `PlayInternal`, which stops any running play and starts one
 * `PlayRoutine` coroutine; that coroutine reads the endpoints each frame through two position
 * closures. The child beam, particle and light objects are created lazily in `EnsureInitialized`.
 * Runtime materials and textures are made only when none are assigned, and are released in
 * `OnDestroy`.
 */
using System.Collections;
using UnityEngine;

namespace RalriLio.PokerDice.VFX
{
    public sealed class PointToPointEnergyEffect : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for `_beamSegments`, enforced by `OnValidate`, and the size of the reusable
        /// `_beamPositions` buffer; it also sets the width of the generated line texture.
        /// </summary>
        private const int MaxBeamSegments = 128;

        [Header("Points")]
        [SerializeField]
        private Transform _startPoint;

        [SerializeField]
        private Transform _endPoint;

        /// <summary>
        /// When set, `OnEnable` calls the parameterless `Play`, which uses the serialized points
        /// below.
        /// </summary>
        [SerializeField]
        private bool _playOnEnable;

        /// <summary>
        /// Read only by the parameterless `Play`; the other overloads take this choice as an
        /// argument.
        /// </summary>
        [SerializeField]
        private bool _followPoints;

        /// <summary>
        /// Switches every timing loop to unscaled delta time, so the effect still advances while
        /// `Time.timeScale` is zero.
        /// </summary>
        [SerializeField]
        private bool _useUnscaledTime;

        /// <summary>
        /// Optional; when null, a runtime material with a generated soft-edged texture is built and
        /// owned by this component.
        /// </summary>
        [SerializeField]
        private Material _lineMaterial;

        [SerializeField]
        private Material _particleMaterial;

        /// <summary>
        /// Set by `PlayOnce`; makes `PlayRoutine` wait out the particle tail and then destroy this
        /// GameObject.
        /// </summary>
        [SerializeField]
        private bool _destroyWhenFinished;

        /// <summary>
        /// Created once by `EnsureInitialized` as child objects and reconfigured on every later
        /// call.
        /// </summary>
        private LineRenderer _beam;
        private ParticleSystem _travelParticles;
        private ParticleSystem _burstParticleSystem;
        private Light _headLight;
        /// <summary>
        /// Runtime assets exist only when no material is assigned; `OnDestroy` destroys them, never
        /// the assigned materials.
        /// </summary>
        private Material _runtimeLineMaterial;
        private Material _runtimeParticleMaterial;
        private Texture2D _runtimeLineTexture;
        private Texture2D _runtimeParticleTexture;
        /// <summary>
        /// Reused every frame so `UpdateBeam` builds positions without allocating; its size caps
        /// how many segments can be drawn.
        /// </summary>
        private readonly Vector3[] _beamPositions = new Vector3[MaxBeamSegments];
        /// <summary>
        /// Handle of the running `PlayRoutine`; `StopEffect` uses it to halt the coroutine.
        /// </summary>
        private Coroutine _routine;
        /// <summary>
        /// Fractional particle count carried between frames so low per-frame rates still add up to
        /// the configured rate.
        /// </summary>
        private float _emitRemainder;
        /// <summary>
        /// Random phase in 0..100 picked per play, so repeated plays between the same points wobble
        /// differently.
        /// </summary>
        private float _wobbleSeed;

        [Header("Motion")]
        [SerializeField]
        [Min(0.01f)]
        private float _duration = 0.85f;

        [SerializeField]
        [Min(0f)]
        private float _lingerDuration = 0.35f;

        [SerializeField]
        private AnimationCurve _progressCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [SerializeField]
        private Vector3 _arcDirection = Vector3.up;

        [SerializeField]
        [Min(0f)]
        private float _arcHeight = 0.35f;

        [SerializeField]
        [Min(0f)]
        private float _wobbleAmplitude = 0.16f;

        [SerializeField]
        [Min(0f)]
        private float _wobbleFrequency = 4f;

        [Header("Beam")]
        [SerializeField]
        [Min(2)]
        private int _beamSegments = 32;

        [SerializeField]
        [Min(0.001f)]
        private float _beamWidth = 0.13f;

        [SerializeField]
        private Gradient _beamGradient = CreateDefaultBeamGradient();

        [Header("Particles")]
        [SerializeField]
        [Min(0)]
        private int _motesPerSecond = 260;

        [SerializeField]
        [Min(0f)]
        private float _moteSpread = 0.18f;

        [SerializeField]
        private Vector2 _moteSizeRange = new Vector2(0.035f, 0.12f);

        [SerializeField]
        private Vector2 _moteLifetimeRange = new Vector2(0.35f, 0.95f);

        [SerializeField]
        [Min(0)]
        private int _burstParticles = 110;

        [SerializeField]
        [Min(0f)]
        private float _burstRadius = 0.26f;

        [SerializeField]
        private Vector2 _burstLifetimeRange = new Vector2(0.35f, 0.85f);

        [SerializeField]
        private Color _coreColor = new Color(0.42f, 0.95f, 0.62f, 1f);

        [SerializeField]
        private Color _edgeColor = new Color(0.12f, 0.02f, 0.24f, 1f);

        [Header("Rendering")]
        [SerializeField]
        private int _sortingOrder = 5000;

        [SerializeField]
        private bool _usePointLight = true;

        [SerializeField]
        [Min(0f)]
        private float _lightRange = 1.8f;

        [SerializeField]
        [Min(0f)]
        private float _lightIntensity = 0.85f;

        /// <summary>
        /// True from the first step of `PlayRoutine` until after the fade, just before `Finished`
        /// is raised; `StopEffect` clears it.
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Raised once per play that runs to completion; a play ended by `StopEffect`, by
        /// disabling, or by a newer `Play` does not raise it.
        /// </summary>
        public event System.Action Finished;

        /// <summary>
        /// Runtime helper for one-off effects that do not have a scene object yet.
        /// </summary>
        public static PointToPointEnergyEffect PlayOnce(
            Vector3 startWorldPosition,
            Vector3 endWorldPosition,
            Transform parent = null)
        {
            // `AddComponent` runs `Awake` on the new component, so the child objects exist before
            // `Play`; `_playOnEnable` is false on a new component, so `OnEnable` does not start a
            // play.
            PointToPointEnergyEffect effect = CreateInstance(parent);

            effect._destroyWhenFinished = true;
            // Positions are fixed at call time; the beam does not track anything.
            effect.Play(startWorldPosition, endWorldPosition);

            return effect;
        }

        public static PointToPointEnergyEffect PlayOnce(
            Transform startPoint,
            Transform endPoint,
            Transform parent = null,
            bool followPoints = false)
        {
            // Returns null instead of creating an object, so callers must check the result.
            if (startPoint == null || endPoint == null)
            {
                Debug.LogWarning("PointToPointEnergyEffect requires both start and end points.");
                return null;
            }

            PointToPointEnergyEffect effect = CreateInstance(parent);

            effect._destroyWhenFinished = true;
            // With `followPoints`, the beam tracks the transforms every frame until the travel
            // phase ends.
            effect.Play(startPoint, endPoint, followPoints);

            return effect;
        }

        public void Play()
        {
            Play(_startPoint, _endPoint, _followPoints);
        }

        public void Play(Transform startPoint, Transform endPoint, bool followPoints = false)
        {
            // The component is passed as log context so the warning selects this object in the
            // editor.
            if (startPoint == null || endPoint == null)
            {
                Debug.LogWarning("PointToPointEnergyEffect requires both start and end points.", this);
                return;
            }

            if (followPoints)
            {
                // Positions captured now serve as fallbacks: if a followed transform is destroyed
                // mid-play, the beam snaps to where it stood when `Play` was called.
                Vector3 startFallback = startPoint.position;
                Vector3 endFallback = endPoint.position;

                PlayInternal(
                    () => startPoint != null ? startPoint.position : startFallback,
                    () => endPoint != null ? endPoint.position : endFallback);

                return;
            }

            // Without following, the current positions are snapshotted and the beam ignores later
            // movement.
            Play(startPoint.position, endPoint.position);
        }

        public void Play(Vector3 startWorldPosition, Vector3 endWorldPosition)
        {
            // The closures return constants, so the routine's per-frame provider calls give the
            // same endpoints each time.
            PlayInternal(
                () => startWorldPosition,
                () => endWorldPosition);
        }

        public void StopEffect(bool clearParticles = true)
        {
            if (_routine != null)
            {
                // Stopping the coroutine skips the rest of `PlayRoutine`, so neither `Finished`
                // nor the self-destroy step runs.
                StopCoroutine(_routine);
                _routine = null;
            }

            IsPlaying = false;
            _emitRemainder = 0f;

            if (_beam != null)
            {
                _beam.enabled = false;
                // A zero point count clears the drawn line, so re-enabling it shows nothing stale.
                _beam.positionCount = 0;
            }

            if (_headLight != null)
            {
                _headLight.enabled = false;
            }

            // Emission is driven only by manual `Emit` calls, so `StopEmitting` leaves existing
            // particles to live out their lifetimes, while the clear variant removes them at once.
            if (clearParticles)
            {
                _travelParticles?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                _burstParticleSystem?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
            else
            {
                _travelParticles?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                _burstParticleSystem?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        private static PointToPointEnergyEffect CreateInstance(Transform parent)
        {
            // Calls `PlayOnce` makes each create a fresh object named for this component.
            GameObject instanceObject = new GameObject("PointToPointEnergyEffect");

            if (parent != null)
            {
                // `worldPositionStays` is false, so the object sits at the parent's origin; the
                // beam and particles use world space, so the parent's placement does not shift the
                // path.
                instanceObject.transform.SetParent(parent, false);
            }

            return instanceObject.AddComponent<PointToPointEnergyEffect>();
        }

        private void Awake()
        {
            EnsureInitialized();
        }

        private void OnEnable()
        {
            // Uses the serialized points; if either is unassigned, `Play` only logs a warning.
            if (_playOnEnable)
            {
                Play();
            }
        }

        private void OnDisable()
        {
            // Disabling ends any play and clears the particles without raising `Finished`.
            StopEffect();
        }

        private void OnDestroy()
        {
            // Only assets this component created are destroyed; null entries are skipped by
            // `DestroyRuntimeAsset`.
            DestroyRuntimeAsset(_runtimeLineMaterial);
            DestroyRuntimeAsset(_runtimeParticleMaterial);
            DestroyRuntimeAsset(_runtimeLineTexture);
            DestroyRuntimeAsset(_runtimeParticleTexture);
        }

        private void OnValidate()
        {
            // Runs on inspector edits and repeats the `Min` limits, and also clamps
            // `_beamSegments` to the buffer size, which the attributes cannot do.
            _duration = Mathf.Max(0.01f, _duration);
            _lingerDuration = Mathf.Max(0f, _lingerDuration);
            _beamSegments = Mathf.Clamp(_beamSegments, 2, MaxBeamSegments);
            _beamWidth = Mathf.Max(0.001f, _beamWidth);

            _moteSizeRange = NormalizeRange(_moteSizeRange, 0.001f);
            _moteLifetimeRange = NormalizeRange(_moteLifetimeRange, 0.01f);
            _burstLifetimeRange = NormalizeRange(_burstLifetimeRange, 0.01f);
        }

        private void PlayInternal(
            System.Func<Vector3> startProvider,
            System.Func<Vector3> endProvider)
        {
            // Stopping first means a second `Play` replaces the running coroutine instead of
            // running beside it; `EnsureInitialized` then reapplies the current settings to the
            // beam, particles and light.
            StopEffect();
            EnsureInitialized();
            _routine = StartCoroutine(PlayRoutine(startProvider, endProvider));
        }

        private IEnumerator PlayRoutine(System.Func<Vector3> startProvider, System.Func<Vector3> endProvider)
        {
            // `StartCoroutine` runs this body up to the first yield at once, so `IsPlaying` is
            // already true when `Play` returns.
            IsPlaying = true;
            _emitRemainder = 0f;
            _wobbleSeed = Random.Range(0f, 100f);

            // Both systems are set playing even though their emission module is off; all particles
            // come from the `Emit` calls below.
            _travelParticles.Play(true);
            _burstParticleSystem.Play(true);

            float elapsed = 0f;

            // Elapsed time is advanced before evaluation, so the last loop frame clamps to
            // normalized time 1. With `_duration` 0.85 at 60 fps, the head travels for about 51
            // frames.
            while (elapsed < _duration)
            {
                float deltaTime = GetDeltaTime();
                elapsed += deltaTime;

                float normalizedTime = Mathf.Clamp01(elapsed / _duration);
                float progress = EvaluateProgress(normalizedTime);

                // Providers are read every frame, so followed transforms can move both ends while
                // the head is travelling.
                Vector3 start = startProvider();
                Vector3 end = endProvider();
                Vector3 headPosition = GetPathPoint(start, end, progress, elapsed);
                Vector3 tangent = GetTangent(start, end, progress, elapsed);

                // The beam is drawn only up to the head's progress; alpha stays 1 during travel.
                UpdateBeam(start, end, progress, elapsed, 1f);
                UpdateLight(headPosition, 1f);
                EmitTravelParticles(headPosition, tangent, deltaTime);

                yield return null;
            }

            // One more draw at progress 1 with fresh endpoints, in case the loop ended on a frame
            // that did not quite reach the end.
            Vector3 finalStart = startProvider();
            Vector3 finalEnd = endProvider();
            UpdateBeam(finalStart, finalEnd, 1f, elapsed, 1f);
            UpdateLight(finalEnd, 1f);

            // Yielding an `IEnumerator` runs it as a nested coroutine, so the burst waves and then
            // the fade finish before the code below runs.
            yield return EmitArrivalBurst(finalEnd, GetTangent(finalStart, finalEnd, 1f, elapsed));
            yield return FadeBeam(finalStart, finalEnd, elapsed);

            // Hidden explicitly, since the fade is skipped when `_lingerDuration` is zero.
            _beam.enabled = false;
            _headLight.enabled = false;
            // When self-destroying, `_routine` stays set through the tail wait, so a `StopEffect`
            // call during that wait still stops this coroutine.
            if (!_destroyWhenFinished)
            {
                _routine = null;
            }

            IsPlaying = false;

            // Raised after `IsPlaying` is cleared, so handlers see the effect as idle.
            Finished?.Invoke();

            if (_destroyWhenFinished)
            {
                // Waits for the longest possible particle lifetime, so destroying the object, and
                // its child particle systems, does not cut live particles short.
                yield return WaitForParticleTail();
                Destroy(gameObject);
            }
        }

        private IEnumerator FadeBeam(Vector3 start, Vector3 end, float timeOffset)
        {
            // With no linger the beam is hidden on the same frame the burst ends.
            if (_lingerDuration <= 0f)
            {
                yield break;
            }

            float elapsed = 0f;

            while (elapsed < _lingerDuration)
            {
                elapsed += GetDeltaTime();

                // Alpha falls linearly to 0; with linger 0.35, alpha is 0.5 at 0.175 s and 0 on
                // the last frame, which also zeroes the width and turns off the light.
                float alpha = 1f - Mathf.Clamp01(elapsed / _lingerDuration);
                // The time offset continues from the travel phase, so pulse and wobble do not jump
                // when the fade starts.
                UpdateBeam(start, end, 1f, timeOffset + elapsed, alpha);
                UpdateLight(end, alpha);

                yield return null;
            }
        }

        private IEnumerator WaitForParticleTail()
        {
            // With the default ranges the wait is max(0.95, 0.85) = 0.95 seconds.
            float tailDuration = Mathf.Max(_moteLifetimeRange.y, _burstLifetimeRange.y);
            float elapsed = 0f;

            while (elapsed < tailDuration)
            {
                elapsed += GetDeltaTime();
                yield return null;
            }
        }

        private void EnsureInitialized()
        {
            // Children are created only once; later calls find them and only reconfigure.
            if (_beam == null)
            {
                GameObject beamObject = new GameObject("Beam");
                beamObject.transform.SetParent(transform, false);
                _beam = beamObject.AddComponent<LineRenderer>();
            }

            // Reconfiguring also disables the beam and empties its points until `UpdateBeam` draws
            // again.
            ConfigureBeam();

            if (_travelParticles == null)
            {
                _travelParticles = CreateParticleSystem("Travel Particles");
            }

            if (_burstParticleSystem == null)
            {
                _burstParticleSystem = CreateParticleSystem("Arrival Burst");
            }

            // Both systems share one configuration; they differ only in what `EmitTravelParticles`
            // and `EmitArrivalBurst` emit into them.
            ConfigureParticleSystem(_travelParticles);
            ConfigureParticleSystem(_burstParticleSystem);

            if (_headLight == null)
            {
                GameObject lightObject = new GameObject("Head Light");
                lightObject.transform.SetParent(transform, false);
                _headLight = lightObject.AddComponent<Light>();
                _headLight.type = LightType.Point;
            }

            // The light stays off until `UpdateLight` positions it.
            _headLight.enabled = false;
            _headLight.color = _coreColor;
            _headLight.range = _lightRange;
            _headLight.intensity = _lightIntensity;
        }

        private void ConfigureBeam()
        {
            _beam.enabled = false;
            // Path points are computed in world coordinates, so the line must not apply this
            // object's transform.
            _beam.useWorldSpace = true;
            // View alignment keeps the flat strip facing the camera from any angle.
            _beam.alignment = LineAlignment.View;
            _beam.textureMode = LineTextureMode.Stretch;
            _beam.numCapVertices = 5;
            _beam.numCornerVertices = 5;
            _beam.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _beam.receiveShadows = false;
            _beam.sortingLayerID = SortingLayer.NameToID("Default");
            _beam.sortingOrder = _sortingOrder;
            // Thin at the start (0.15), widest at 70% of the length, and tapered to 0.05 at the
            // head; `widthMultiplier` scales this curve.
            _beam.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.15f),
                new Keyframe(0.7f, 1f),
                new Keyframe(1f, 0.05f));
            _beam.material = ResolveLineMaterial();
            _beam.positionCount = 0;
        }

        private ParticleSystem CreateParticleSystem(string objectName)
        {
            GameObject particleObject = new GameObject(objectName);
            particleObject.transform.SetParent(transform, false);

            ParticleSystem particleSystem = particleObject.AddComponent<ParticleSystem>();
            // A freshly added particle system can begin playing on its own, so it is stopped and
            // cleared before being configured.
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            return particleSystem;
        }

        private void ConfigureParticleSystem(ParticleSystem particles)
        {
            // These main-module values are only defaults, because each emitted particle sets its
            // own size, lifetime and color through `EmitParams`.
            ParticleSystem.MainModule main = particles.main;
            main.playOnAwake = false;
            // Looping keeps the system playing however long the effect runs.
            main.loop = true;
            main.duration = 4f;
            // World simulation leaves motes where they were emitted instead of dragging them with
            // this object.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = _moteLifetimeRange.y;
            main.startSpeed = 0f;
            main.startSize = _moteSizeRange.y;
            // With the defaults the cap is max(256, 260·2 + 110·2) = 740 particles.
            main.maxParticles = Mathf.Max(256, _motesPerSecond * 2 + _burstParticles * 2);

            ParticleSystem.EmissionModule emission = particles.emission;
            // Emission and shape are off, so particles appear only through `Emit` at positions
            // chosen in code.
            emission.enabled = false;

            ParticleSystem.ShapeModule shape = particles.shape;
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            // Multiplies each particle's start color: fades in over the first 10% of life, shifts
            // from core to edge, and fades out to zero.
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(CreateParticleFadeGradient());

            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Particles start at 65% size, reach full size at a quarter of their life, and shrink
            // to nothing at death.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1f,
                new AnimationCurve(
                    new Keyframe(0f, 0.65f),
                    new Keyframe(0.25f, 1f),
                    new Keyframe(1f, 0f)));

            ParticleSystemRenderer renderer = particles.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.alignment = ParticleSystemRenderSpace.View;
            renderer.sortingLayerID = SortingLayer.NameToID("Default");
            // One above the beam's order in the same layer, so particles draw on top of it.
            renderer.sortingOrder = _sortingOrder + 1;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.material = ResolveParticleMaterial();
        }

        private void UpdateBeam(Vector3 start, Vector3 end, float progress, float time, float alpha)
        {
            // Point count grows with progress but never drops below 2. With 32 segments, progress
            // 0.5 gives ceil(16) = 16 points, and progress 0 gives ceil(2.56) = 3 points, all
            // placed at the start.
            int segmentCount = Mathf.Clamp(
                Mathf.CeilToInt(_beamSegments * Mathf.Max(progress, 0.08f)),
                2,
                _beamSegments);

            for (int index = 0; index < segmentCount; index++)
            {
                // Spreads points evenly from 0 up to the current progress: with 16 points at
                // progress 0.5, index 15 lands at 0.5.
                float pathProgress = progress * index / (segmentCount - 1f);
                _beamPositions[index] = GetPathPoint(start, end, pathProgress, time);
            }

            // The pulse swings width between 0.84 and 1.0 at about 3.8 cycles per second.
            float pulse = 0.92f + Mathf.Sin(time * 24f) * 0.08f;

            _beam.enabled = true;
            _beam.positionCount = segmentCount;
            // Alpha also scales the width, so the beam thins as it fades.
            _beam.widthMultiplier = _beamWidth * pulse * alpha;

            for (int index = 0; index < segmentCount; index++)
            {
                _beam.SetPosition(index, _beamPositions[index]);
            }

            // The gradient is rebuilt on every draw because the alpha changes frame to frame.
            ApplyBeamGradient(alpha);
        }

        private void ApplyBeamGradient(float alpha)
        {
            Gradient sourceGradient = _beamGradient ?? CreateDefaultBeamGradient();
            GradientColorKey[] colorKeys = sourceGradient.colorKeys;
            GradientAlphaKey[] alphaKeys = sourceGradient.alphaKeys;

            // A gradient with no keys at all falls back to the default keys, instead of being
            // drawn empty.
            if (colorKeys.Length == 0 || alphaKeys.Length == 0)
            {
                Gradient defaultGradient = CreateDefaultBeamGradient();
                colorKeys = defaultGradient.colorKeys;
                alphaKeys = defaultGradient.alphaKeys;
            }

            GradientAlphaKey[] fadedAlphaKeys = new GradientAlphaKey[alphaKeys.Length];

            for (int index = 0; index < alphaKeys.Length; index++)
            {
                // Only alpha is scaled; key times and colors keep the gradient's shape.
                fadedAlphaKeys[index] = new GradientAlphaKey(
                    alphaKeys[index].alpha * alpha,
                    alphaKeys[index].time);
            }

            Gradient gradient = new Gradient();
            // A new `Gradient` is assigned each frame instead of editing the serialized one, so
            // the inspector value is never changed.
            gradient.SetKeys(colorKeys, fadedAlphaKeys);
            _beam.colorGradient = gradient;
        }

        private void UpdateLight(Vector3 position, float alpha)
        {
            // The light is still switched off, in case it was left on before the setting changed.
            if (!_usePointLight)
            {
                _headLight.enabled = false;
                return;
            }

            _headLight.transform.position = position;
            // The light turns off at alpha 0, which happens on the final fade frame.
            _headLight.enabled = alpha > 0f;
            // Uses a fixed mix 65% of the way toward the core color, replacing the color set in
            // `EnsureInitialized`.
            _headLight.color = Color.Lerp(_edgeColor, _coreColor, 0.65f);
            _headLight.range = _lightRange;
            _headLight.intensity = _lightIntensity * alpha;
        }

        private void EmitTravelParticles(Vector3 position, Vector3 tangent, float deltaTime)
        {
            if (_motesPerSecond <= 0)
            {
                return;
            }

            // At 260 per second and 1/60 s frames, 4.333 accumulates: 4 motes are emitted and
            // 0.333 is carried, so every third frame emits one extra.
            _emitRemainder += _motesPerSecond * deltaTime;
            int emitCount = Mathf.FloorToInt(_emitRemainder);
            _emitRemainder -= emitCount;

            for (int index = 0; index < emitCount; index++)
            {
                // Each mote starts within `_moteSpread` of the head and drifts in a random
                // direction (up to 0.48) plus a forward push of 0.15 to 0.85 along the path
                // tangent.
                Vector3 offset = Random.insideUnitSphere * _moteSpread;
                Vector3 swirl = Random.insideUnitSphere * 0.48f;
                Vector3 forward = tangent * Random.Range(0.15f, 0.85f);

                // Colors stay between the edge and core blends, and never reach either pure color.
                Color particleColor = Color.Lerp(_edgeColor, _coreColor, Random.Range(0.15f, 0.75f));
                particleColor.a = Random.Range(0.72f, 1f);

                ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
                {
                    position = position + offset,
                    velocity = forward + swirl,
                    startSize = Random.Range(_moteSizeRange.x, _moteSizeRange.y),
                    startLifetime = Random.Range(_moteLifetimeRange.x, _moteLifetimeRange.y),
                    startColor = particleColor
                };

                _travelParticles.Emit(emitParams, 1);
            }
        }

        private IEnumerator EmitArrivalBurst(Vector3 position, Vector3 tangent)
        {
            // With 110 burst particles, each wave emits ceil(27.5) = 28, for 112 in total.
            int particlesPerWave = Mathf.Max(1, Mathf.CeilToInt(_burstParticles / 4f));

            for (int wave = 0; wave < 4; wave++)
            {
                // Wave strengths are 1, 0.75, 0.5 and 0.25, scaling alpha and speed.
                float intensity = 1f - wave / 4f;

                for (int index = 0; index < particlesPerWave; index++)
                {
                    // The slight tangent bias pushes the burst a little onward along the travel
                    // direction.
                    Vector3 directionSeed = Random.insideUnitSphere + tangent * 0.18f;
                    Vector3 direction = directionSeed.normalized;

                    // `normalized` returns zero for a near-zero seed, so the direction falls back
                    // to the tangent or world up.
                    if (direction.sqrMagnitude < 0.001f)
                    {
                        direction = tangent.sqrMagnitude > 0.001f
                            ? tangent.normalized
                            : Vector3.up;
                    }

                    Color particleColor = Color.Lerp(_edgeColor, _coreColor, Random.Range(0.08f, 0.68f));
                    particleColor.a = Random.Range(0.42f, 0.78f) * intensity;

                    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
                    {
                        position = position + Random.insideUnitSphere * _burstRadius * (1f - intensity * 0.35f),
                        velocity = direction * Random.Range(0.12f, 0.85f) * intensity,
                        startSize = Random.Range(_moteSizeRange.x * 0.7f, _moteSizeRange.y * 0.9f),
                        startLifetime = Random.Range(_burstLifetimeRange.x, _burstLifetimeRange.y),
                        startColor = particleColor
                    };

                    _burstParticleSystem.Emit(emitParams, 1);
                }

                // One frame passes between waves, but none after the last, so the fade starts
                // right after the fourth wave.
                if (wave < 3)
                {
                    yield return null;
                }
            }
        }

        private Vector3 GetPathPoint(Vector3 start, Vector3 end, float progress, float time)
        {
            // Clamping means progress outside 0..1 returns an endpoint.
            progress = Mathf.Clamp01(progress);

            Vector3 delta = end - start;
            // Coincident endpoints fall back to world right, so the cross products below still
            // give a usable direction.
            Vector3 baseDirection = delta.sqrMagnitude > 0.0001f
                ? delta.normalized
                : Vector3.right;

            Vector3 baseArcDirection = _arcDirection.sqrMagnitude > 0.0001f
                ? _arcDirection.normalized
                : Vector3.up;

            // The cross product gives a wobble axis perpendicular to both the travel direction and
            // the arc direction.
            Vector3 wobbleDirection = Vector3.Cross(baseDirection, baseArcDirection);

            // Travel parallel to the arc direction makes the cross product vanish, so world
            // forward is tried next, then world right.
            if (wobbleDirection.sqrMagnitude < 0.0001f)
            {
                wobbleDirection = Vector3.Cross(baseDirection, Vector3.forward);
            }

            if (wobbleDirection.sqrMagnitude < 0.0001f)
            {
                wobbleDirection = Vector3.right;
            }

            wobbleDirection.Normalize();

            // The mask is 0 at both ends and 1 midway, so the endpoints stay pinned; at progress
            // 0.5 the arc offset is the full `_arcHeight`.
            float arcMask = Mathf.Sin(progress * Mathf.PI);
            // Frequency sets cycles along the path, the seed varies the phase per play, and `time`
            // · 0.35 slowly slides the wave while the beam is shown.
            float wobble = Mathf.Sin((progress * _wobbleFrequency + _wobbleSeed + time * 0.35f) * Mathf.PI * 2f)
                * _wobbleAmplitude
                * arcMask;

            return Vector3.Lerp(start, end, progress)
                + baseArcDirection * (_arcHeight * arcMask)
                + wobbleDirection * wobble;
        }

        private Vector3 GetTangent(Vector3 start, Vector3 end, float progress, float time)
        {
            // A central difference of ±0.015 in progress, one-sided near the ends because of the
            // clamp.
            Vector3 previous = GetPathPoint(start, end, Mathf.Clamp01(progress - 0.015f), time);
            Vector3 next = GetPathPoint(start, end, Mathf.Clamp01(progress + 0.015f), time);
            Vector3 tangent = next - previous;

            // If the path does not move over that span, the straight start-to-end chord is used,
            // and world right if that is also zero.
            if (tangent.sqrMagnitude < 0.0001f)
            {
                tangent = end - start;
            }

            return tangent.sqrMagnitude > 0.0001f
                ? tangent.normalized
                : Vector3.right;
        }

        private float EvaluateProgress(float normalizedTime)
        {
            // A null curve gives linear progress.
            if (_progressCurve == null)
            {
                return normalizedTime;
            }

            // Clamping keeps overshooting curves from pushing the head past either end.
            return Mathf.Clamp01(_progressCurve.Evaluate(normalizedTime));
        }

        private float GetDeltaTime()
        {
            return _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        private Material ResolveLineMaterial()
        {
            // Assigned materials are used as they are, and this component never destroys them.
            if (_lineMaterial != null)
            {
                return _lineMaterial;
            }

            // Built once and reused across later `EnsureInitialized` calls.
            if (_runtimeLineMaterial == null)
            {
                _runtimeLineMaterial = CreateRuntimeMaterial(_coreColor, ResolveLineTexture());
            }

            return _runtimeLineMaterial;
        }

        private Material ResolveParticleMaterial()
        {
            if (_particleMaterial != null)
            {
                return _particleMaterial;
            }

            if (_runtimeParticleMaterial == null)
            {
                _runtimeParticleMaterial = CreateRuntimeMaterial(_coreColor, ResolveParticleTexture());
            }

            return _runtimeParticleMaterial;
        }

        private Texture2D ResolveLineTexture()
        {
            if (_runtimeLineTexture == null)
            {
                // A 128 × 16 strip; its alpha varies only across the height.
                _runtimeLineTexture = CreateSoftLineTexture(MaxBeamSegments, 16);
            }

            return _runtimeLineTexture;
        }

        private Texture2D ResolveParticleTexture()
        {
            if (_runtimeParticleTexture == null)
            {
                _runtimeParticleTexture = CreateSoftParticleTexture(256);
            }

            return _runtimeParticleTexture;
        }

        private static Material CreateRuntimeMaterial(Color color, Texture2D texture)
        {
            // Uses the first shader found, trying the URP particle shader first, then URP unlit,
            // then built-in fallbacks.
            Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit")
                ?? Shader.Find("Universal Render Pipeline/Unlit")
                ?? Shader.Find("Particles/Standard Unlit")
                ?? Shader.Find("Sprites/Default")
                ?? Shader.Find("Unlit/Color");

            // `DontSave` keeps the runtime material out of scene saves; queue 3000 puts it in the
            // transparent queue.
            Material material = new Material(shader)
            {
                hideFlags = HideFlags.DontSave,
                color = color,
                renderQueue = 3000
            };

            material.SetOverrideTag("RenderType", "Transparent");
            // URP alpha blending. Built-in fallback shaders ignore unknown properties.
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            // Depth writes off, so the translucent beam and motes do not hide each other.
            material.SetInt("_ZWrite", 0);

            // In URP, `_Surface` 1 selects a transparent surface and `_Blend` 0 selects alpha
            // blending; each is set only when the shader has it.
            if (material.HasProperty("_Surface"))
            {
                material.SetFloat("_Surface", 1f);
            }

            if (material.HasProperty("_Blend"))
            {
                material.SetFloat("_Blend", 0f);
            }

            // Color is set through whichever name the chosen shader exposes, whether URP
            // `_BaseColor` or built-in `_Color`.
            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", color);
            }

            if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", color);
            }

            // Texture slots are filled only when a texture was passed, again under either
            // pipeline's name.
            if (texture != null)
            {
                if (material.HasProperty("_BaseMap"))
                {
                    material.SetTexture("_BaseMap", texture);
                }

                if (material.HasProperty("_MainTex"))
                {
                    material.SetTexture("_MainTex", texture);
                }
            }

            return material;
        }

        private static Texture2D CreateSoftParticleTexture(int size)
        {
            // Linear color space with no mipmaps; clamp wrapping avoids edge bleeding.
            Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false, true)
            {
                name = "PointToPointEnergyEffect Particle Texture",
                hideFlags = HideFlags.DontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            Color32[] pixels = new Color32[size * size];
            int pixelIndex = 0;

            for (int y = 0; y < size; y++)
            {
                // Pixel centers are mapped to −1..1, so the disc is centered in the texture.
                float v = ((y + 0.5f) / size) * 2f - 1f;

                for (int x = 0; x < size; x++)
                {
                    float u = ((x + 0.5f) / size) * 2f - 1f;
                    float radius = Mathf.Sqrt(u * u + v * v);
                    // Fully opaque inside radius 0.08 and fading to zero at radius 1, so the
                    // corners are transparent.
                    float alpha = 1f - Mathf.SmoothStep(0.08f, 1f, radius);
                    // The power sharpens the falloff: a smoothstep result of 0.5 becomes about
                    // 0.37.
                    alpha = Mathf.Pow(Mathf.Clamp01(alpha), 1.45f);
                    // RGB is white, so the material color and particle colors set the hue and only
                    // alpha carries the shape.
                    pixels[pixelIndex++] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }

            texture.SetPixels32(pixels);
            // Uploads the pixels without mipmaps and marks the texture no longer readable, which
            // drops the CPU copy.
            texture.Apply(false, true);

            return texture;
        }

        private static Texture2D CreateSoftLineTexture(int width, int height)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false, true)
            {
                name = "PointToPointEnergyEffect Line Texture",
                hideFlags = HideFlags.DontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            Color32[] pixels = new Color32[width * height];
            int pixelIndex = 0;

            for (int y = 0; y < height; y++)
            {
                // Distance from the middle row, 0 at the center and near 1 at the top and bottom
                // rows.
                float distanceFromCenter = Mathf.Abs(((y + 0.5f) / height) * 2f - 1f);
                float alpha = 1f - Mathf.SmoothStep(0.15f, 1f, distanceFromCenter);
                alpha = Mathf.Pow(Mathf.Clamp01(alpha), 1.25f);

                for (int x = 0; x < width; x++)
                {
                    // Every pixel in a row shares one alpha, so with `Stretch` the beam fades only
                    // across its width and stays even along its length.
                    pixels[pixelIndex++] = new Color32(255, 255, 255, (byte)(alpha * 255f));
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply(false, true);

            return texture;
        }

        private static void DestroyRuntimeAsset(Object asset)
        {
            if (asset == null)
            {
                return;
            }

            // `Destroy` is used in play mode and `DestroyImmediate` in edit mode, where deferred
            // destruction is not available.
            if (Application.isPlaying)
            {
                Destroy(asset);
            }
            else
            {
                DestroyImmediate(asset);
            }
        }

        private static Gradient CreateDefaultBeamGradient()
        {
            Gradient gradient = new Gradient();
            // The gradient runs from the beam's start (time 0) to its head (time 1): dark violet
            // at the tail, a green highlight near the head, and zero alpha at both ends.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.08f, 0.01f, 0.16f), 0f),
                    new GradientColorKey(new Color(0.28f, 0.03f, 0.38f), 0.45f),
                    new GradientColorKey(new Color(0.46f, 0.9f, 0.52f), 0.78f),
                    new GradientColorKey(new Color(0.12f, 0.02f, 0.24f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(0.95f, 0.12f),
                    new GradientAlphaKey(1f, 0.72f),
                    new GradientAlphaKey(0f, 1f)
                });

            return gradient;
        }

        private Gradient CreateParticleFadeGradient()
        {
            Gradient gradient = new Gradient();
            // Built from the current core and edge colors, and rebuilt on every
            // `EnsureInitialized`, so color edits apply on the next play.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(_coreColor, 0f),
                    new GradientColorKey(_edgeColor, 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0f, 0f),
                    new GradientAlphaKey(1f, 0.1f),
                    new GradientAlphaKey(0f, 1f)
                });

            return gradient;
        }

        private static Vector2 NormalizeRange(Vector2 range, float minimum)
        {
            // Raises the minimum to the floor and then lifts the maximum to at least the minimum:
            // (0.2, 0.1) with floor 0.01 becomes (0.2, 0.2).
            range.x = Mathf.Max(minimum, range.x);
            range.y = Mathf.Max(range.x, range.y);
            return range;
        }
    }
}
