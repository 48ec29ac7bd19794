/*
 * Drives the on-screen feedback for one placed optical element. It pins the object to a target
 * position, tints its body sprites for the preview, invalid, hover, rotation and flash states, and
 * emits short particle bursts when a preview starts, moves, rotates or is confirmed. The public
 * calls from the placement flow change this state, mostly apply the tint at once, and emit one-off
 * particles. Update then re-applies the target position every frame, decays the flash, and eases
 * sprite colours toward the tint that GetTargetBodyColor computes. Original sprite colours are
 * cached on first use and written back on disable, and all instances share one runtime particle
 * material and texture held in static fields.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RalriLio.Battlefield.Placement
{
    [DisallowMultipleComponent]
    public sealed class PlacedOpticalVisual : MonoBehaviour
    {
        /// <summary>
        /// Squared-distance threshold used by MovePreview. A move shorter than 0.001 units (the
        /// square root of this value) counts as no move and emits no trail.
        /// </summary>
        private const float PositionEpsilon = 0.000001f;
        /// <summary>
        /// Degrees of accumulated rotation needed to earn one rotation particle in
        /// PlayRotationFeedback.
        /// </summary>
        private const float RotationParticleStep = 7.0f;

        /// <summary>
        /// Static, so ResolveSharedParticleMaterial builds it once and every instance's particle
        /// renderer shares it. It is flagged to be hidden and not saved.
        /// </summary>
        private static Material sharedParticleMaterial;
        private static Texture2D sharedParticleTexture;

        [SerializeField]
        private OpticalElementKind _kind;
        /// <summary>
        /// Child whose local scale and rotation ResetLegacyMotion forces back to identity on most
        /// calls and every frame. It may be left unassigned.
        /// </summary>
        [SerializeField]
        private Transform _motionRoot;
        /// <summary>
        /// Every call in this class keeps this object inactive, and its child renderers are
        /// excluded from the tinted body set.
        /// </summary>
        [SerializeField]
        private GameObject _previewHalo;

        [Header("Clean Interaction Feedback")]
        [SerializeField]
        private bool _enableParticles = true;
        /// <summary>
        /// Particles emitted per MovePreview step, spread along the segment between the old and new
        /// positions. A value of 0 disables the trail.
        /// </summary>
        [SerializeField]
        [Min(0)]
        private int _cellMoveParticleCount = 3;
        [SerializeField]
        [Min(0)]
        private int _placementBurstParticleCount = 14;
        /// <summary>
        /// Blended 72% into the body colour while a preview sits on an invalid cell.
        /// </summary>
        [SerializeField]
        private Color _invalidPreviewColor = new Color(1f, 0.2f, 0.18f, 0.96f);

        /// <summary>
        /// Position the object is snapped to every frame in Update. Preview calls set it, and
        /// ConfirmPlacement and SettleMotion read it.
        /// </summary>
        private Vector3 _targetPosition;
        private bool _isPreview;
        private bool _isPlacementValid = true;
        private bool _isHovered;
        private bool _isRotating;
        private bool _reducedMotion;
        /// <summary>
        /// Set once, when _targetPosition is seeded from the current transform, so later
        /// EnsureInitialized calls never overwrite an assigned target.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Flash strength from 0 to 1, added to the tint. Events raise it with Mathf.Max, so a
        /// weaker event never cuts a stronger flash short. Update decays it at 3.4 per unscaled
        /// second, so a full 1.0 flash fades in about 0.29 s.
        /// </summary>
        private float _feedbackFlash;
        /// <summary>
        /// Degrees of rotation not yet turned into particles. Fractions carry over between
        /// PlayRotationFeedback calls.
        /// </summary>
        private float _rotationParticleRemainder;
        private PreparationPlacementController _placementController;
        /// <summary>
        /// Gathered including inactive children, so colliders on disabled objects are toggled too.
        /// </summary>
        private Collider2D[] _interactionColliders;
        private SpriteRenderer[] _bodyRenderers;
        /// <summary>
        /// Original colours, parallel to _bodyRenderers index for index. Tint targets are computed
        /// from these and never from the current colour, so repeated tints do not compound.
        /// </summary>
        private Color[] _bodyColors;
        private ParticleSystem _particles;

        public OpticalElementKind Kind => _kind;
        public bool IsPreview => _isPreview;
        public bool ReducedMotion => _reducedMotion;

        /// <summary>
        /// Stored so OnDestroy can tell the controller to forget this visual.
        /// </summary>
        public void BindPlacementController(PreparationPlacementController placementController)
        {
            _placementController = placementController;
        }

        /// <summary>
        /// Snaps to the given position, marks the placement valid and enables colliders. The tint
        /// is applied with a blend of 1, so the preview colour shows on the very first frame.
        /// </summary>
        public void BeginPreview(Vector3 position, bool reducedMotion)
        {
            EnsureInitialized();

            _isPreview = true;
            _isPlacementValid = true;
            _reducedMotion = reducedMotion;
            _targetPosition = position;
            transform.position = position;
            ResetLegacyMotion();
            SetPreviewHaloActive(false);
            SetInteractionCollidersEnabled(true);

            // The 4-particle burst and the flash play only with full motion. With reduced motion
            // the preview appears without them.
            if (!_reducedMotion)
            {
                _feedbackFlash = 0.35f;
                EmitRadialBurst(4, 0.08f, 0.28f, AccentColor);
            }

            ApplyBodyTint(true);
        }

        /// <summary>
        /// The position update happens in every case. Only the trail and the flash depend on being
        /// a preview with full motion.
        /// </summary>
        public void MovePreview(Vector3 position)
        {
            EnsureInitialized();

            // Read before it is overwritten so the trail can run from the old position to the new
            // one.
            Vector3 previousPosition = _targetPosition;
            bool moved = (previousPosition - position).sqrMagnitude > PositionEpsilon;
            _targetPosition = position;
            transform.position = position;
            ResetLegacyMotion();

            if (moved && _isPreview && !_reducedMotion)
            {
                _feedbackFlash = Mathf.Max(_feedbackFlash, 0.18f);
                EmitMoveTrail(previousPosition, position);
            }
        }

        /// <summary>
        /// Commits at _targetPosition rather than at a passed position, so the element lands where
        /// the last BeginPreview or MovePreview put it. Leaving preview mode also lifts the invalid
        /// tint, because GetTargetBodyColor applies that tint only to previews.
        /// </summary>
        public void ConfirmPlacement()
        {
            EnsureInitialized();

            _isPreview = false;
            _isPlacementValid = true;
            transform.position = _targetPosition;
            ResetLegacyMotion();
            SetPreviewHaloActive(false);
            SetInteractionCollidersEnabled(true);

            if (!_reducedMotion)
            {
                // Full-strength flash, paired with the largest burst, whose size comes from the
                // inspector count.
                _feedbackFlash = 1.0f;
                EmitRadialBurst(_placementBurstParticleCount, 0.18f, 0.72f, AccentColor);
            }

            ApplyBodyTint(true);
        }

        /// <summary>
        /// Colliders follow validity only while previewing, so an invalid preview has its colliders
        /// disabled. Placed objects keep theirs enabled.
        /// </summary>
        public void SetPlacementValidation(bool isValid)
        {
            EnsureInitialized();

            _isPlacementValid = isValid;
            if (_isPreview)
            {
                SetInteractionCollidersEnabled(isValid);
            }

            ApplyBodyTint(true);
        }

        /// <summary>
        /// Only records the flag; Update shows it through the tint. Rotation takes priority over
        /// hover in GetTargetBodyColor.
        /// </summary>
        public void SetHoveredFeedback(bool hovered)
        {
            EnsureInitialized();
            _isHovered = hovered;
        }

        /// <summary>
        /// Repeat calls while already rotating are ignored, so the start burst plays once per
        /// rotation. The accumulator is reset so leftover degrees from an earlier rotation do not
        /// spill over.
        /// </summary>
        public void BeginRotationFeedback()
        {
            EnsureInitialized();
            if (_isRotating)
            {
                return;
            }

            _isRotating = true;
            _rotationParticleRemainder = 0.0f;
            _feedbackFlash = Mathf.Max(_feedbackFlash, 0.45f);

            if (!_reducedMotion)
            {
                EmitRadialBurst(4, 0.08f, 0.34f, AccentColor);
            }
        }

        /// <summary>
        /// Skips EnsureInitialized and does nothing unless BeginRotationFeedback has run.
        /// </summary>
        public void PlayRotationFeedback(float angleDegrees)
        {
            if (!_isRotating || _reducedMotion || Mathf.Abs(angleDegrees) < 0.001f)
            {
                return;
            }

            // Absolute degrees accumulate, and each whole 7° step becomes one particle, at most 4
            // per call. Example: 10° gives floor(10/7) = 1 particle and keeps 3°; a further 20°
            // makes 23°, giving 3 particles and leaving 2°. A single 40° call is capped at 4
            // particles and carries 12° forward.
            _rotationParticleRemainder += Mathf.Abs(angleDegrees);
            int particleCount = Mathf.Min(Mathf.FloorToInt(_rotationParticleRemainder / RotationParticleStep), 4);
            if (particleCount <= 0)
            {
                return;
            }

            _rotationParticleRemainder -= particleCount * RotationParticleStep;
            // The sign of the angle sets which way the particles swirl around the bounds.
            EmitRotationParticles(particleCount, Mathf.Sign(angleDegrees));
            _feedbackFlash = Mathf.Max(_feedbackFlash, 0.22f);
        }

        /// <summary>
        /// Also skips EnsureInitialized and acts only after a matching Begin call. The stronger
        /// flash and the 7-particle burst mark the end of the rotation.
        /// </summary>
        public void EndRotationFeedback()
        {
            if (!_isRotating)
            {
                return;
            }

            _isRotating = false;
            _rotationParticleRemainder = 0.0f;
            _feedbackFlash = Mathf.Max(_feedbackFlash, 0.7f);

            if (!_reducedMotion)
            {
                EmitRadialBurst(7, 0.1f, 0.46f, AccentColor);
            }
        }

        /// <summary>
        /// Returns the element to rest. It snaps to the target, drops hover, rotation and flash,
        /// clears live particles, and applies the resulting tint at once. Preview and validity
        /// flags are left unchanged.
        /// </summary>
        public void SettleMotion()
        {
            EnsureInitialized();

            transform.position = _targetPosition;
            ResetLegacyMotion();
            SetPreviewHaloActive(false);
            _isHovered = false;
            _isRotating = false;
            _feedbackFlash = 0.0f;
            _rotationParticleRemainder = 0.0f;
            if (_particles != null)
            {
                _particles.Clear(true);
            }

            ApplyBodyTint(true);
        }

        private void Awake()
        {
            EnsureInitialized();
        }

        /// <summary>
        /// Restarts the looping particle system after OnDisable stopped it. On the first enable
        /// after Awake it is already playing.
        /// </summary>
        private void OnEnable()
        {
            if (_particles != null && Application.isPlaying && !_particles.isPlaying)
            {
                _particles.Play(true);
            }
        }

        /// <summary>
        /// Writes the cached original colours back so a disabled object keeps no tint, then stops
        /// and clears the particles.
        /// </summary>
        private void OnDisable()
        {
            _isHovered = false;
            _isRotating = false;
            _feedbackFlash = 0.0f;
            RestoreBodyColors();
            if (_particles != null)
            {
                _particles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        /// <summary>
        /// Unregisters this visual from the bound controller, if one was bound.
        /// </summary>
        private void OnDestroy()
        {
            if (_placementController != null)
            {
                _placementController.ForgetPlacement(this);
            }
        }

        /// <summary>
        /// Skipped outside play mode, so edit-time instances are not moved or recoloured.
        /// </summary>
        private void Update()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // Re-applies the target position every frame, overriding any other change made to the
            // transform between calls.
            transform.position = _targetPosition;
            ResetLegacyMotion();

            // Unscaled time keeps the fade and the tint easing running when the time scale is
            // zero.
            _feedbackFlash = Mathf.MoveTowards(_feedbackFlash, 0.0f, Time.unscaledDeltaTime * 3.4f);
            ApplyBodyTint(false);
        }

        /// <summary>
        /// Called from Awake and from most public entry points, so those work even before Awake has
        /// run. Every step does its work only once and is a no-op afterwards. Particles are created
        /// once, in play mode, and only when enabled.
        /// </summary>
        private void EnsureInitialized()
        {
            if (!_initialized)
            {
                // The first target is wherever the object already sits.
                _targetPosition = transform.position;
                _initialized = true;
            }

            if (_interactionColliders == null)
            {
                _interactionColliders = GetComponentsInChildren<Collider2D>(true);
            }

            CacheBodyRenderers();
            SetPreviewHaloActive(false);
            ResetLegacyMotion();

            if (_particles == null && Application.isPlaying && _enableParticles)
            {
                _particles = CreateParticleSystem();
            }
        }

        /// <summary>
        /// Runs once per instance. Later calls return early, so renderers added afterwards are
        /// never tinted or measured.
        /// </summary>
        private void CacheBodyRenderers()
        {
            if (_bodyRenderers != null)
            {
                return;
            }

            // Only active renderers are collected, unlike the collider search, which includes
            // inactive children.
            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>(false);
            List<SpriteRenderer> bodyRenderers = new List<SpriteRenderer>(renderers.Length);
            for (int i = 0; i < renderers.Length; i++)
            {
                SpriteRenderer renderer = renderers[i];
                if (renderer == null)
                {
                    continue;
                }

                // Halo sprites are skipped so they keep their own colours and stay out of the
                // bounds.
                if (_previewHalo != null && renderer.transform.IsChildOf(_previewHalo.transform))
                {
                    continue;
                }

                // Renderers whose object names contain these substrings are left out of both
                // tinting and bounds.
                if (renderer.gameObject.name.Contains("Diamond") ||
                    renderer.gameObject.name.Contains("Rotation Feedback") ||
                    renderer.gameObject.name.Contains("Rotation Grip"))
                {
                    continue;
                }

                bodyRenderers.Add(renderer);
            }

            _bodyRenderers = bodyRenderers.ToArray();
            _bodyColors = new Color[_bodyRenderers.Length];
            for (int i = 0; i < _bodyRenderers.Length; i++)
            {
                // Colours captured before any tint is applied; GetTargetBodyColor and
                // RestoreBodyColors use them as the base.
                _bodyColors[i] = _bodyRenderers[i].color;
            }
        }

        private void ApplyBodyTint(bool immediate)
        {
            CacheBodyRenderers();
            // Frame-rate-independent easing: each frame closes 1 - e^(-18·dt) of the remaining
            // gap. At 60 fps (dt ≈ 0.0167) that is about 26% per frame. Immediate calls use 1 and
            // jump straight to the target.
            float blend = immediate ? 1.0f : 1.0f - Mathf.Exp(-18.0f * Time.unscaledDeltaTime);
            for (int i = 0; i < _bodyRenderers.Length; i++)
            {
                SpriteRenderer renderer = _bodyRenderers[i];
                if (renderer == null)
                {
                    continue;
                }

                Color targetColor = GetTargetBodyColor(_bodyColors[i]);
                renderer.color = Color.Lerp(renderer.color, targetColor, blend);
            }
        }

        /// <summary>
        /// An invalid preview overrides every other effect. Otherwise the intensity adds the flash
        /// (up to 0.2) plus either rotation (0.2, with a ±0.035 pulse at 18 rad/s) or hover (0.09).
        /// The colour then moves that fraction toward a whitened accent. Example: a hovered element
        /// with no flash moves 9% of the way to the tint.
        /// </summary>
        private Color GetTargetBodyColor(Color originalColor)
        {
            if (_isPreview && !_isPlacementValid)
            {
                Color invalidColor = Color.Lerp(originalColor, _invalidPreviewColor, 0.72f);
                // Alpha drops to 58% of the original, so the invalid preview looks faded.
                invalidColor.a = originalColor.a * 0.58f;
                return invalidColor;
            }

            float intensity = _feedbackFlash * 0.2f;
            if (_isRotating)
            {
                intensity += 0.2f + (Mathf.Sin(Time.unscaledTime * 18.0f) * 0.035f);
            }
            else if (_isHovered)
            {
                intensity += 0.09f;
            }

            Color accentTint = Color.Lerp(Color.white, AccentColor, 0.38f);
            Color adjusted = Color.Lerp(originalColor, accentTint, Mathf.Clamp01(intensity));
            // Alpha is kept from the original, so tinting never changes transparency.
            adjusted.a = originalColor.a;
            return adjusted;
        }

        private void RestoreBodyColors()
        {
            if (_bodyRenderers == null || _bodyColors == null)
            {
                return;
            }

            for (int i = 0; i < _bodyRenderers.Length; i++)
            {
                if (_bodyRenderers[i] != null)
                {
                    _bodyRenderers[i].color = _bodyColors[i];
                }
            }
        }

        /// <summary>
        /// Forces the motion root back to unit scale and no local rotation, undoing any scale or
        /// rotation set on it.
        /// </summary>
        private void ResetLegacyMotion()
        {
            if (_motionRoot == null)
            {
                return;
            }

            _motionRoot.localScale = Vector3.one;
            _motionRoot.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Checks activeSelf first, so SetActive runs only when the state actually changes.
        /// </summary>
        private void SetPreviewHaloActive(bool active)
        {
            if (_previewHalo != null && _previewHalo.activeSelf != active)
            {
                _previewHalo.SetActive(active);
            }
        }

        /// <summary>
        /// Fetches the colliders lazily in case this runs before EnsureInitialized has filled them.
        /// </summary>
        private void SetInteractionCollidersEnabled(bool enabled)
        {
            if (_interactionColliders == null)
            {
                _interactionColliders = GetComponentsInChildren<Collider2D>(true);
            }

            for (int i = 0; i < _interactionColliders.Length; i++)
            {
                Collider2D collider = _interactionColliders[i];
                if (collider != null)
                {
                    collider.enabled = enabled;
                }
            }
        }

        /// <summary>
        /// Builds a child particle system that never emits on its own: emission and shape are off,
        /// so particles appear only through Emit calls. It is stopped and cleared right after
        /// creation, configured, and then set playing at the end.
        /// </summary>
        private ParticleSystem CreateParticleSystem()
        {
            GameObject particleObject = new GameObject("Optical Interaction Particles");
            particleObject.transform.SetParent(transform, false);
            ParticleSystem particleSystem = particleObject.AddComponent<ParticleSystem>();
            particleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            ParticleSystem.MainModule main = particleSystem.main;
            main.playOnAwake = false;
            main.loop = true;
            main.duration = 1.0f;
            // World space, so emitted particles stay where they spawned when the element moves.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.startLifetime = 0.45f;
            main.startSpeed = 0.0f;
            main.startSize = 0.055f;
            main.startColor = Color.white;
            main.maxParticles = 96;

            ParticleSystem.EmissionModule emission = particleSystem.emission;
            emission.enabled = false;

            ParticleSystem.ShapeModule shape = particleSystem.shape;
            shape.enabled = false;

            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particleSystem.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient colorGradient = new Gradient();
            // Alpha fades in over the first 10% of a particle's life and fades out to zero by the
            // end.
            colorGradient.SetKeys(
                new[]
                {
                    new GradientColorKey(Color.white, 0.0f),
                    new GradientColorKey(Color.white, 1.0f)
                },
                new[]
                {
                    new GradientAlphaKey(0.0f, 0.0f),
                    new GradientAlphaKey(1.0f, 0.1f),
                    new GradientAlphaKey(0.0f, 1.0f)
                });
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(colorGradient);

            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particleSystem.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // Size grows from 45% to full size by 18% of life, then shrinks to nothing.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(
                1.0f,
                new AnimationCurve(
                    new Keyframe(0.0f, 0.45f),
                    new Keyframe(0.18f, 1.0f),
                    new Keyframe(1.0f, 0.0f)));

            ParticleSystem.NoiseModule noise = particleSystem.noise;
            noise.enabled = true;
            noise.quality = ParticleSystemNoiseQuality.Medium;
            noise.strength = 0.08f;
            noise.frequency = 0.65f;
            noise.damping = true;

            ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();
            renderer.renderMode = ParticleSystemRenderMode.Billboard;
            renderer.alignment = ParticleSystemRenderSpace.View;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.maxParticleSize = 0.14f;

            // Particles use the first body renderer's sorting layer, 4 orders above the highest
            // body renderer, so they draw over the sprite. Example: body orders 2 and 5 give
            // particle order 9. If the first cached renderer is null, sorting is left at its
            // defaults.
            if (_bodyRenderers.Length > 0 && _bodyRenderers[0] != null)
            {
                int maxBodyOrder = _bodyRenderers[0].sortingOrder;
                for (int i = 0; i < _bodyRenderers.Length; i++)
                {
                    if (_bodyRenderers[i] != null)
                    {
                        maxBodyOrder = Mathf.Max(maxBodyOrder, _bodyRenderers[i].sortingOrder);
                    }
                }

                renderer.sortingLayerID = _bodyRenderers[0].sortingLayerID;
                renderer.sortingOrder = maxBodyOrder + 4;
            }

            // If no shader could be found, the renderer keeps its default material.
            Material particleMaterial = ResolveSharedParticleMaterial();
            if (particleMaterial != null)
            {
                renderer.sharedMaterial = particleMaterial;
            }

            particleSystem.Play(true);
            return particleSystem;
        }

        /// <summary>
        /// The value t = (i + random) / count puts one particle in each equal slice of the segment.
        /// With a count of 3, particle 0 lands in [0, 1/3), particle 1 in [1/3, 2/3) and particle 2
        /// in [2/3, 1).
        /// </summary>
        private void EmitMoveTrail(Vector3 previousPosition, Vector3 currentPosition)
        {
            if (!CanEmitParticles() || _cellMoveParticleCount <= 0)
            {
                return;
            }

            for (int i = 0; i < _cellMoveParticleCount; i++)
            {
                float t = (i + Random.value) / _cellMoveParticleCount;
                Vector3 position = Vector3.Lerp(previousPosition, currentPosition, t);
                Vector2 jitter = Random.insideUnitCircle * Random.Range(0.08f, 0.24f);
                EmitParticle(
                    position,
                    jitter,
                    Random.Range(0.024f, 0.052f),
                    Random.Range(0.22f, 0.42f),
                    WithAlpha(AccentColor, Random.Range(0.42f, 0.72f)));
            }
        }

        /// <summary>
        /// Spawns particles inside the visual bounds and sends them outward. The radius is 78% of
        /// the larger half-extent, and each particle starts 45–100% of that radius from the centre
        /// along its own random direction.
        /// </summary>
        private void EmitRadialBurst(int count, float minimumSpeed, float maximumSpeed, Color color)
        {
            if (!CanEmitParticles() || count <= 0)
            {
                return;
            }

            Bounds bounds = GetVisualBounds();
            float radius = Mathf.Max(bounds.extents.x, bounds.extents.y) * 0.78f;
            for (int i = 0; i < count; i++)
            {
                Vector2 direction = Random.insideUnitCircle;
                // A near-zero random vector cannot be normalised reliably, so a fixed direction
                // replaces it.
                if (direction.sqrMagnitude < 0.001f)
                {
                    direction = Vector2.right;
                }
                direction.Normalize();

                Vector3 position = bounds.center +
                    (Vector3)(direction * radius * Random.Range(0.45f, 1.0f));
                Vector2 velocity = direction * Random.Range(minimumSpeed, maximumSpeed);
                Color particleColor = Color.Lerp(color, Color.white, Random.Range(0.08f, 0.48f));
                particleColor.a = Random.Range(0.52f, 0.92f);

                EmitParticle(
                    position,
                    velocity,
                    Random.Range(0.028f, 0.074f),
                    Random.Range(0.28f, 0.62f),
                    particleColor);
            }
        }

        /// <summary>
        /// Places particles at 82–108% of 92% of the larger half-extent. They move mainly along the
        /// tangent, with a small outward drift, and directionSign flips the swirl for negative
        /// angles.
        /// </summary>
        private void EmitRotationParticles(int count, float directionSign)
        {
            if (!CanEmitParticles() || count <= 0)
            {
                return;
            }

            Bounds bounds = GetVisualBounds();
            float radius = Mathf.Max(bounds.extents.x, bounds.extents.y) * 0.92f;

            for (int i = 0; i < count; i++)
            {
                Vector2 outward = Random.insideUnitCircle;
                if (outward.sqrMagnitude < 0.001f)
                {
                    outward = Vector2.right;
                }
                outward.Normalize();

                // The outward vector turned 90° counter-clockwise gives the tangent.
                Vector2 tangent = new Vector2(-outward.y, outward.x);
                Vector3 position = bounds.center + (Vector3)(outward * radius * Random.Range(0.82f, 1.08f));
                Vector2 velocity = tangent * directionSign * Random.Range(0.22f, 0.48f) +
                    outward * Random.Range(0.03f, 0.14f);
                Color color = Color.Lerp(AccentColor, Color.white, Random.Range(0.25f, 0.7f));
                color.a = Random.Range(0.58f, 0.95f);

                EmitParticle(
                    position,
                    velocity,
                    Random.Range(0.022f, 0.052f),
                    Random.Range(0.2f, 0.46f),
                    color);
            }
        }

        /// <summary>
        /// Assumes _particles exists; each emitter checks CanEmitParticles before calling this. The
        /// rotation field takes radians, hence Deg2Rad.
        /// </summary>
        private void EmitParticle(
            Vector3 position,
            Vector2 velocity,
            float size,
            float lifetime,
            Color color)
        {
            ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams
            {
                position = position,
                velocity = velocity,
                startSize = size,
                startLifetime = lifetime,
                startColor = color,
                rotation = Random.Range(0.0f, 360.0f) * Mathf.Deg2Rad
            };

            _particles.Emit(emitParams, 1);
        }

        /// <summary>
        /// Single gate for every emitter. It blocks emission when particles are disabled in the
        /// inspector, under reduced motion, before the system exists, or outside play mode.
        /// </summary>
        private bool CanEmitParticles()
        {
            return _enableParticles &&
                !_reducedMotion &&
                _particles != null &&
                Application.isPlaying;
        }

        /// <summary>
        /// Returns the union of the non-null body renderers' world bounds. When there are none, it
        /// returns a 0.4 by 0.4 box centred on the object.
        /// </summary>
        private Bounds GetVisualBounds()
        {
            if (_bodyRenderers == null || _bodyRenderers.Length == 0)
            {
                return new Bounds(transform.position, new Vector3(0.4f, 0.4f, 0.01f));
            }

            bool hasBounds = false;
            // Seeded from the first non-null renderer rather than left at default, because
            // encapsulating into a default Bounds would pull in the world origin.
            Bounds bounds = default;
            for (int i = 0; i < _bodyRenderers.Length; i++)
            {
                SpriteRenderer renderer = _bodyRenderers[i];
                if (renderer == null)
                {
                    continue;
                }

                if (!hasBounds)
                {
                    bounds = renderer.bounds;
                    hasBounds = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            if (!hasBounds)
            {
                return new Bounds(transform.position, new Vector3(0.4f, 0.4f, 0.01f));
            }

            return bounds;
        }

        /// <summary>
        /// Prism elements get one accent and every other kind another. The accent feeds the tint
        /// and every particle colour.
        /// </summary>
        private Color AccentColor
        {
            get
            {
                return _kind == OpticalElementKind.Prism
                    ? new Color(0.7f, 0.52f, 1.0f, 1.0f)
                    : new Color(0.4f, 0.92f, 0.9f, 1.0f);
            }
        }

        private static Color WithAlpha(Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        /// <summary>
        /// Tries three shaders in order and caches the material built from the first one found.
        /// When none is found it returns null without caching, so each new particle system searches
        /// again.
        /// </summary>
        private static Material ResolveSharedParticleMaterial()
        {
            if (sharedParticleMaterial != null)
            {
                return sharedParticleMaterial;
            }

            Shader shader = Shader.Find("Universal Render Pipeline/Particles/Unlit");
            if (shader == null)
            {
                shader = Shader.Find("Particles/Standard Unlit");
            }
            if (shader == null)
            {
                shader = Shader.Find("Sprites/Default");
            }
            if (shader == null)
            {
                return null;
            }

            sharedParticleMaterial = new Material(shader)
            {
                name = "Optical Interaction Particle Material (Runtime)",
                hideFlags = HideFlags.HideAndDontSave,
                color = Color.white,
                renderQueue = 3000
            };
            // Alpha blending with no depth writes, so overlapping soft particles blend instead of
            // hiding each other. Surface and colour properties are set only when the shader has
            // them.
            sharedParticleMaterial.SetOverrideTag("RenderType", "Transparent");
            sharedParticleMaterial.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
            sharedParticleMaterial.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
            sharedParticleMaterial.SetInt("_ZWrite", 0);
            if (sharedParticleMaterial.HasProperty("_Surface"))
            {
                sharedParticleMaterial.SetFloat("_Surface", 1.0f);
            }
            if (sharedParticleMaterial.HasProperty("_BaseColor"))
            {
                sharedParticleMaterial.SetColor("_BaseColor", Color.white);
            }
            if (sharedParticleMaterial.HasProperty("_Color"))
            {
                sharedParticleMaterial.SetColor("_Color", Color.white);
            }

            Texture2D texture = ResolveSharedParticleTexture();
            if (sharedParticleMaterial.HasProperty("_BaseMap"))
            {
                sharedParticleMaterial.SetTexture("_BaseMap", texture);
            }
            if (sharedParticleMaterial.HasProperty("_MainTex"))
            {
                sharedParticleMaterial.SetTexture("_MainTex", texture);
            }

            return sharedParticleMaterial;
        }

        /// <summary>
        /// Builds a 32×32 white texture with a soft round alpha falloff once, then shares it.
        /// </summary>
        private static Texture2D ResolveSharedParticleTexture()
        {
            if (sharedParticleTexture != null)
            {
                return sharedParticleTexture;
            }

            const int textureSize = 32;
            sharedParticleTexture = new Texture2D(textureSize, textureSize, TextureFormat.RGBA32, false, true)
            {
                name = "Optical Interaction Particle Texture (Runtime)",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };

            Color32[] pixels = new Color32[textureSize * textureSize];
            int index = 0;
            for (int y = 0; y < textureSize; y++)
            {
                // Maps pixel centres to the range −1..1, so the radius is the distance from the
                // texture centre. Unity's Mathf.SmoothStep interpolates from 0.08 to 1 as the
                // radius goes from 0 to 1 (clamped). Alpha therefore runs from 0.92 at the centre
                // to 0 at radius 1 and beyond, which makes the corners fully transparent.
                float v = ((y + 0.5f) / textureSize) * 2.0f - 1.0f;
                for (int x = 0; x < textureSize; x++)
                {
                    float u = ((x + 0.5f) / textureSize) * 2.0f - 1.0f;
                    float radius = Mathf.Sqrt(u * u + v * v);
                    float alpha = 1.0f - Mathf.SmoothStep(0.08f, 1.0f, radius);
                    pixels[index++] = new Color(1.0f, 1.0f, 1.0f, alpha);
                }
            }

            sharedParticleTexture.SetPixels32(pixels);
            // Uploads the pixels without mipmaps and makes the texture no longer readable,
            // dropping the CPU-side copy.
            sharedParticleTexture.Apply(false, true);
            return sharedParticleTexture;
        }
    }
}
