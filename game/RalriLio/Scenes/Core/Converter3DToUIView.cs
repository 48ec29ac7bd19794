/*
 * Renders a GameObject hierarchy offscreen with a pooled orthographic camera into a RenderTexture,
 * shown either on a RawImage or on a renderer's material. The FromTo factories build an instance,
 * move the source under the pooled camera host, put it on a dedicated layer, record each
 * renderer's settings and render once. Between renders the source's renderers stay disabled, and
 * the object stays inactive unless KeepSourceActive is set. Each render re-enables them, refits
 * the camera to their combined bounds, draws, and disables them again. Dispose restores the
 * recorded renderer settings, destroys the texture, detaches the source and returns the camera
 * host to a static pool.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using RalriLio.Util;

namespace RalriLio.Scenes.Core
{
    /// <summary>
    /// Renders a 3D prefab into a RenderTexture and exposes it as a UI/world-space texture target.
    /// </summary>
    public sealed class Converter3DToUIView : IRenderConverter, IDisposable
    {
        /// <summary>
        /// Texture size used when Settings gives none and no RectTransform match applies.
        /// </summary>
        private static readonly Vector2Int DefaultTextureSize = new Vector2Int(1300, 1800);
        /// <summary>
        /// Depth buffer bit count passed to the RenderTexture constructor.
        /// </summary>
        private const int DefaultDepth = 24;
        /// <summary>
        /// Scratch array for the eight corners of the content bounds, shared by all instances and
        /// overwritten on each camera fit.
        /// </summary>
        private static readonly Vector3[] BoundsCorners = new Vector3[8];

        /// <summary>
        /// Optional overrides; a null field means the default: 1300x1800 texture, no RectTransform
        /// matching, resolved layer, transparent white background, camera refit on every render,
        /// lighting optimizations on, padding multiplier 1 and source left inactive.
        /// </summary>
        public sealed class Settings
        {
            public Vector2Int? RenderTextureSize;
            public bool? MatchRectTransformSize;
            public int? CameraLayer;
            public Color? BackgroundColor;
            public bool? UpdateCameraOnRefresh;
            public bool? OptimizeLighting;
            public float? PaddingMultiplier;
            public bool? KeepSourceActive;
        }

        private readonly CameraPool.CameraHost _cameraHost;
        private readonly GameObject _hostRoot;
        private readonly Transform _hostTransform;
        private readonly Camera _renderCamera;
        private RawImage _rawImageTarget;
        private Renderer _spriteTarget;
        private RenderTexture _renderTexture;
        private GameObject _objectToRender;
        private Renderer[] _renderElementsArray;
        private bool _disposed;
        private int _renderLayer;
        private Vector2Int _renderTextureSize;
        private bool _matchRectTransformSize;
        private readonly bool _updateCameraOnRefresh;
        private readonly bool _optimizeLightingFeatures;
        private readonly bool _keepSourceActive;
        private MaterialPropertyBlock _spritePropertyBlock;
        private Bounds _contentBounds;
        /// <summary>
        /// Starts true so the first render request draws even when not forced.
        /// </summary>
        private bool _needsRender = true;
        /// <summary>
        /// Transform count of the rendered hierarchy at the last check; a change means children
        /// were added or removed, so the layer has to be reapplied.
        /// </summary>
        private int _lastHierarchyCount;
        /// <summary>
        /// Original settings of every renderer seen in the hierarchy, keyed by renderer, so they
        /// can be put back when a renderer leaves or the converter is done.
        /// </summary>
        private readonly Dictionary<Renderer, RendererState> _rendererStates = new Dictionary<Renderer, RendererState>(32);
        /// <summary>
        /// Collects keys to delete after iterating _rendererStates, since the dictionary cannot be
        /// changed while it is enumerated.
        /// </summary>
        private readonly List<Renderer> _rendererRemovalBuffer = new List<Renderer>(16);
        /// <summary>
        /// Renderers found in the current scan, used to spot recorded renderers that are no longer
        /// in the hierarchy.
        /// </summary>
        private readonly HashSet<Renderer> _rendererScratchSet = new HashSet<Renderer>();

        private readonly Settings _settings;

        /// <summary>
        /// Exactly one of rawTarget or spriteTarget is given by the factories. The camera is
        /// configured and put on the render layer before the texture is built, because
        /// EnsureRenderTexture sets the camera aspect.
        /// </summary>
        private Converter3DToUIView(RawImage rawTarget, Renderer spriteTarget, Settings settings)
        {
            _settings = settings;

            _rawImageTarget = rawTarget;
            _spriteTarget = spriteTarget;

            // The RectTransform match only takes effect inside EnsureRenderTexture, and only with
            // a RawImage target.
            _renderTextureSize = settings?.RenderTextureSize ?? DefaultTextureSize;
            _matchRectTransformSize = settings?.MatchRectTransformSize ?? false;

            _renderLayer = ResolveRenderLayer(settings?.CameraLayer);

            _updateCameraOnRefresh = settings?.UpdateCameraOnRefresh ?? true;
            _optimizeLightingFeatures = settings?.OptimizeLighting ?? true;
            _keepSourceActive = settings?.KeepSourceActive ?? false;

            // The host comes back active, unparented and with a reset transform; the camera is
            // re-parented under it without keeping world position.
            _cameraHost = CameraPool.Acquire();
            _hostRoot = _cameraHost.Root;
            _hostTransform = _hostRoot.transform;
            _renderCamera = _cameraHost.Camera;

            if (_renderCamera != null)
            {
                _renderCamera.transform.SetParent(_hostTransform, false);
            }

            ConfigureRenderCamera(_renderCamera, settings);
            SetRenderLayer(_renderLayer);
            EnsureRenderTexture(true);
        }

        public Camera RenderCamera => _renderCamera;
        public GameObject RenderedObject => _objectToRender;
        public RenderTexture Texture => _renderTexture;
        public bool IsDisposed => _disposed;
        public Renderer Renderer => _spriteTarget;
        /// <summary>
        /// Moves the source itself (it is not copied) under the offscreen host, renames it and
        /// renders at once into the RawImage.
        /// </summary>
        public static Converter3DToUIView FromTo(
            Transform from,
            RawImage to,
            Settings settings = null)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));

            var conv = new Converter3DToUIView(to, null, settings);
            conv.Initialize(from.gameObject);
            conv.RenderImmediate();
            return conv;
        }

        /// <summary>
        /// Same as the RawImage overload, but the texture goes onto the given renderer through a
        /// property block, and Dispose destroys that renderer's GameObject.
        /// </summary>
        public static Converter3DToUIView FromTo(
            Transform from,
            Renderer to,
            Settings settings = null)
        {
            if (from == null) throw new ArgumentNullException(nameof(from));
            if (to == null) throw new ArgumentNullException(nameof(to));

            var conv = new Converter3DToUIView(null, to, settings);
            conv.Initialize(from.gameObject);
            conv.RenderImmediate();
            return conv;
        }

        /// <summary>
        /// Searches the rendered hierarchy including inactive children; returns null before
        /// Initialize or after Dispose.
        /// </summary>
        public T GetRenderComponent<T>() where T : Component
        {
            if (_objectToRender == null)
            {
                return default;
            }

            return _objectToRender.GetComponentInChildren<T>(true);
        }

        /// <summary>
        /// The flag is set just before the call, so this still renders; the difference from
        /// RenderImmediate is only the force argument.
        /// </summary>
        public void RequestRender()
        {
            EnsureNotDisposed();
            _needsRender = true;
            RenderInternal(force: false);
            UpdateRenderTargets();
        }

        /// <summary>
        /// Renders even if nothing marked the content as changed, then pushes the texture to the
        /// target.
        /// </summary>
        public void RenderImmediate()
        {
            EnsureNotDisposed();
            _needsRender = true;
            RenderInternal(force: true);
            UpdateRenderTargets();
        }

        /// <summary>
        /// A second call returns early. Renderer settings are restored before the source is
        /// detached, while the recorded renderers are still valid.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;

            _disposed = true;

            if (_renderTexture != null)
            {
                // Releases the GPU memory and then destroys the texture object.
                SafeDestroyRenderTexture(_renderTexture);
                _renderTexture = null;
            }

            if (_spriteTarget != null)
            {
                // The sprite target belongs to this converter, so its whole GameObject is
                // destroyed, not just the renderer.
                UnityEngine.Object.Destroy(_spriteTarget.gameObject);
                _spriteTarget = null;
            }

            RestoreRendererVisibilityAfterUse();
            if (_objectToRender != null)
            {
                // The source goes to the scene root, not back to its earlier parent, and keeps its
                // "_Offscreen" name and render layer.
                _objectToRender.transform.SetParent(null, false);
                _objectToRender = null;
            }

            // The host is parked under the pool root and reused by the next converter.
            CameraPool.Release(_cameraHost);
        }

        /// <summary>
        /// Puts back the recorded enabled flags and lighting settings and drops the cached renderer
        /// list; does nothing after Dispose.
        /// </summary>
        public void RestoreSourceRendererStates()
        {
            if (_disposed)
            {
                return;
            }

            RestoreRendererVisibilityAfterUse();
        }

        /// <summary>
        /// Shared by new pooled hosts and by each converter, so every acquired camera starts from
        /// the same state whatever a previous user left.
        /// </summary>
        private static void ConfigureRenderCamera(Camera camera, Settings settings)
        {
            if (camera == null) return;

            // Kept disabled so it only draws through the explicit Render call in RenderInternal.
            camera.enabled = false;
            camera.clearFlags = CameraClearFlags.SolidColor;
            camera.backgroundColor = settings?.BackgroundColor ?? Color.white.WithA(0);
            camera.orthographic = true;
            camera.orthographicSize = 1f;
            // Placeholder clip range; FitCameraToContent replaces it from the content depth.
            camera.nearClipPlane = -10f;
            camera.farClipPlane = 10f;
            camera.renderingPath = RenderingPath.Forward;
            camera.allowHDR = false;
            camera.allowMSAA = false;
            camera.allowDynamicResolution = false;
            camera.forceIntoRenderTexture = true;
            camera.useOcclusionCulling = false;
            camera.depthTextureMode = DepthTextureMode.None;
            camera.stereoTargetEye = StereoTargetEyeMask.None;
            camera.hideFlags = HideFlags.HideAndDontSave;
            camera.targetTexture = null;
            camera.transform.localPosition = Vector3.zero;
            camera.transform.localRotation = Quaternion.identity;
            camera.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Called once per converter by the factories. Order matters: the object must be active and
        /// on the layer before renderers are scanned, and renderers are disabled only after their
        /// original state is recorded.
        /// </summary>
        private void Initialize(GameObject source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));

            // Clears any earlier renderer bookkeeping before a new source is taken over.
            RestoreRendererVisibilityAfterUse();

            EnsureRenderTexture(forceRebuild: true);

            _objectToRender = source;
            // The source is renamed and reparented in place, so these changes are visible on the
            // caller's object.
            _objectToRender.name = source.name + "_Offscreen";
            _objectToRender.transform.SetParent(_hostTransform, false);

            // Applied before and after activation so children created by activation or text mesh
            // updates also get the layer.
            ApplyLayerRecursively(_objectToRender, _renderLayer);
            PrepareObjectForRender();
            ApplyLayerRecursively(_objectToRender, _renderLayer);
            // Baseline for RenderInternal to notice added or removed children later.
            _lastHierarchyCount = GetHierarchyCount(_objectToRender.transform);

            RefreshRenderElements();
            // Keeps the content invisible to other cameras until the next explicit render.
            SetActiveToRenderList(_renderElementsArray, false);
            // Forced so the initial fit happens even when UpdateCameraOnRefresh is false.
            FitCameraToContent(force: true);

            SetSourceActiveAfterRender();

            _needsRender = true;
        }

        /// <summary>
        /// Rebuilds the texture only when forced or when the wanted size changed. Example:
        /// MatchRectTransformSize with a 256.4x511.6 rect gives a 256x512 texture; a 0x0 rect gives
        /// 1x1.
        /// </summary>
        private void EnsureRenderTexture(bool forceRebuild = false)
        {
            var targetSize = _renderTextureSize;

            if (_matchRectTransformSize && _rawImageTarget != null)
            {
                var rect = _rawImageTarget.rectTransform.rect;
                targetSize = new Vector2Int(
                    Mathf.Max(1, Mathf.RoundToInt(rect.width)),
                    Mathf.Max(1, Mathf.RoundToInt(rect.height))
                );
            }

            // Guards against zero or negative sizes from Settings as well.
            targetSize.x = Mathf.Max(1, targetSize.x);
            targetSize.y = Mathf.Max(1, targetSize.y);

            var hasTexture = _renderTexture != null;
            var sameSize = hasTexture && _renderTexture.width == targetSize.x && _renderTexture.height == targetSize.y;

            // Same size: keep the texture but recreate its GPU resource if it was lost, then
            // reattach it to the targets.
            if (!forceRebuild && sameSize)
            {
                if (!_renderTexture.IsCreated())
                {
                    _renderTexture.Create();
                    UpdateRenderTargets();
                }

                return;
            }

            if (_renderTexture != null)
            {
                SafeDestroyRenderTexture(_renderTexture);
                _renderTexture = null;
            }

            // Point filtering, no mips and no MSAA keep the texture a plain copy of the camera
            // output.
            _renderTexture = new RenderTexture(
                targetSize.x,
                targetSize.y,
                DefaultDepth,
                RenderTextureFormat.ARGB32)
            {
                autoGenerateMips = false,
                filterMode = FilterMode.Point,
                anisoLevel = 1,
                wrapMode = TextureWrapMode.Clamp,
                antiAliasing = 1,
                hideFlags = HideFlags.HideAndDontSave
            };

            if (!_renderTexture.IsCreated())
            {
                _renderTexture.Create();
            }

            if (_rawImageTarget != null)
            {
                _rawImageTarget.texture = _renderTexture;
            }

            if (_renderCamera != null)
            {
                // Aspect follows the texture, e.g. 1300/1800 is about 0.722, and the camera is
                // refit since the frustum shape changed.
                _renderCamera.aspect = (float)_renderTexture.width / _renderTexture.height;
                FitCameraToContent();
            }
        }

        /// <summary>
        /// Rescans all renderers, including inactive ones. New renderers get their settings
        /// recorded and, if enabled, lighting optimizations applied once; renderers that left the
        /// hierarchy get their settings restored and are forgotten.
        /// </summary>
        private void RefreshRenderElements()
        {
            if (_objectToRender == null)
            {
                _renderElementsArray = null;
                _rendererStates.Clear();
                return;
            }

            _renderElementsArray = _objectToRender.GetComponentsInChildren<Renderer>(true);

            if (_renderElementsArray == null || _renderElementsArray.Length == 0)
            {
                _rendererStates.Clear();
                return;
            }

            _rendererScratchSet.Clear();

            for (int i = 0; i < _renderElementsArray.Length; i++)
            {
                var rend = _renderElementsArray[i];
                if (rend == null) continue;

                _rendererScratchSet.Add(rend);

                // Settings are recorded before optimizing so the originals, not the optimized
                // values, are what get restored.
                if (!_rendererStates.TryGetValue(rend, out var state))
                {
                    state = CaptureRendererState(rend);

                    if (_optimizeLightingFeatures)
                    {
                        ApplyRendererOptimizations(rend);
                    }

                    _rendererStates[rend] = state;
                }

                // Tracks enabled state for every renderer on each scan, so SetActiveToRenderList
                // can skip unneeded writes.
                state.LastKnownEnabled = rend.enabled;
            }

            // More entries than renderers found means some recorded ones are gone, which is the
            // only case needing the removal pass.
            if (_rendererStates.Count > _rendererScratchSet.Count)
            {
                _rendererRemovalBuffer.Clear();

                foreach (var pair in _rendererStates)
                {
                    if (!_rendererScratchSet.Contains(pair.Key))
                    {
                        RestoreRendererOptimizations(pair.Key, pair.Value);
                        _rendererRemovalBuffer.Add(pair.Key);
                    }
                }

                for (int i = 0; i < _rendererRemovalBuffer.Count; i++)
                {
                    _rendererStates.Remove(_rendererRemovalBuffer[i]);
                }
            }

            _rendererScratchSet.Clear();
        }

        /// <summary>
        /// Snapshot of everything ApplyRendererOptimizations changes; updateWhenOffscreen is
        /// recorded only for skinned meshes and stays null otherwise.
        /// </summary>
        private RendererState CaptureRendererState(Renderer renderer) => new RendererState
        {
            InitialEnabled = renderer.enabled,
            LastKnownEnabled = renderer.enabled,
            ShadowCastingMode = renderer.shadowCastingMode,
            ReceiveShadows = renderer.receiveShadows,
            AllowOcclusionWhenDynamic = renderer.allowOcclusionWhenDynamic,
            MotionVectorGenerationMode = renderer.motionVectorGenerationMode,
            LightProbeUsage = renderer.lightProbeUsage,
            ReflectionProbeUsage = renderer.reflectionProbeUsage,
            SkinnedUpdateWhenOffscreen = renderer is SkinnedMeshRenderer skinned ? skinned.updateWhenOffscreen : (bool?)null
        };

        /// <summary>
        /// Turns off shadows, occlusion, motion vectors and probe lighting. Skinned meshes are
        /// forced to update offscreen so their pose stays current while disabled between renders.
        /// </summary>
        private static void ApplyRendererOptimizations(Renderer renderer)
        {
            if (renderer == null) return;

            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.allowOcclusionWhenDynamic = false;
            renderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;

            if (renderer is SkinnedMeshRenderer skinnedRend)
            {
                skinnedRend.updateWhenOffscreen = true;
            }
        }

        /// <summary>
        /// Inverse of ApplyRendererOptimizations from a recorded snapshot.
        /// </summary>
        private static void RestoreRendererOptimizations(Renderer renderer, RendererState state)
        {
            if (renderer == null) return;

            renderer.shadowCastingMode = state.ShadowCastingMode;
            renderer.receiveShadows = state.ReceiveShadows;
            renderer.allowOcclusionWhenDynamic = state.AllowOcclusionWhenDynamic;
            renderer.motionVectorGenerationMode = state.MotionVectorGenerationMode;
            renderer.lightProbeUsage = state.LightProbeUsage;
            renderer.reflectionProbeUsage = state.ReflectionProbeUsage;

            if (renderer is SkinnedMeshRenderer skinnedRend && state.SkinnedUpdateWhenOffscreen.HasValue)
            {
                skinnedRend.updateWhenOffscreen = state.SkinnedUpdateWhenOffscreen.Value;
            }
        }

        /// <summary>
        /// Resets each recorded renderer to its enabled state at capture time, optionally with its
        /// lighting settings. Destroyed renderers are skipped, and the entries stay in the
        /// dictionary.
        /// </summary>
        private void RestoreRendererStates(bool restoreOptimizations)
        {
            if (_rendererStates.Count == 0) return;

            foreach (var pair in _rendererStates)
            {
                var rend = pair.Key;
                if (rend == null) continue;

                var state = pair.Value;
                if (rend.enabled != state.InitialEnabled)
                {
                    rend.enabled = state.InitialEnabled;
                }

                if (restoreOptimizations)
                {
                    RestoreRendererOptimizations(rend, state);
                }

                state.LastKnownEnabled = state.InitialEnabled;
            }
        }

        /// <summary>
        /// Draw sequence: check flags, make sure the texture exists, activate the source, refresh
        /// renderers and layer, refit the camera, enable renderers, clear and render, then hide
        /// everything again.
        /// </summary>
        private void RenderInternal(bool force)
        {
            // Without force, renders only when a render was requested.
            if (!force && !_needsRender) return;

            // Nothing to draw, so the request counts as handled.
            if (_objectToRender == null || _renderCamera == null)
            {
                _needsRender = false;
                return;
            }

            EnsureRenderTexture();

            if (_renderTexture == null)
            {
                _needsRender = false;
                return;
            }

            PrepareObjectForRender();

            // Reapplies the layer only when the transform count changed, since walking the
            // hierarchy on each render is not needed otherwise.
            var currentHierarchyCount = GetHierarchyCount(_objectToRender.transform);
            if (currentHierarchyCount != _lastHierarchyCount)
            {
                ApplyLayerRecursively(_objectToRender, _renderLayer);
                RefreshRenderElements();
                _lastHierarchyCount = currentHierarchyCount;
            }
            else
            {
                RefreshRenderElements();
            }

            FitCameraToContent();

            // Renderers are enabled only for the duration of the camera render.
            SetActiveToRenderList(_renderElementsArray, true);

            var clearColor = _renderCamera != null
                ? _renderCamera.backgroundColor
                : Color.white.WithA(0);

            // Clears colour and depth first, so areas the camera does not cover start at the
            // background colour and not at the previous frame.
            Graphics.SetRenderTarget(_renderTexture);
            GL.Clear(true, true, clearColor);
            Graphics.SetRenderTarget(null);

            // The camera is attached to the texture only for this call and detached after, so
            // nothing else draws into it.
            _renderCamera.enabled = true;
            _renderCamera.targetTexture = _renderTexture;
            _renderCamera.Render();
            _renderCamera.targetTexture = null;
            _renderCamera.enabled = false;

            // Hides the content again and applies the KeepSourceActive choice.
            SetActiveToRenderList(_renderElementsArray, false);
            SetSourceActiveAfterRender();

            _needsRender = false;
        }

        /// <summary>
        /// Text meshes are rebuilt after activation so the renderer bounds used for the camera fit
        /// match the current text.
        /// </summary>
        private void PrepareObjectForRender()
        {
            _objectToRender.SetActive(true);
            ForceTextMeshes();
        }

        private void SetSourceActiveAfterRender()
        {
            if (_objectToRender == null) return;
            _objectToRender.SetActive(_keepSourceActive);
        }

        /// <summary>
        /// Includes inactive children, since the text may sit under objects that are activated
        /// later.
        /// </summary>
        private void ForceTextMeshes()
        {
            var texts = _objectToRender.GetComponentsInChildren<TMPro.TMP_Text>(true);
            foreach (var text in texts)
            {
                if (text == null) continue;
                text.ForceMeshUpdate(true, true);
            }
        }

        /// <summary>
        /// Points the camera along the source's forward and sizes the orthographic view to the
        /// content bounds. Example: aspect 0.722, half extents x 0.5 and y 0.6, multiplier 1 give
        /// sizes 0.6 and 0.5/0.722 = 0.692, so 0.692 wins and the width fits exactly.
        /// </summary>
        private void FitCameraToContent(bool force = false)
        {
            // Without UpdateCameraOnRefresh only forced calls, as in Initialize, move the camera.
            if (!_updateCameraOnRefresh && !force) return;
            if (_renderCamera == null || _renderTexture == null || _renderElementsArray == null || _renderElementsArray.Length == 0) return;

            // The camera is normally detached from the texture here, so the aspect is set again
            // from the texture size.
            if (_renderCamera.targetTexture != _renderTexture)
            {
                _renderCamera.aspect = (float)_renderTexture.width / _renderTexture.height;
            }

            UpdateContentBounds();

            var referenceTransform = GetReferenceTransform();
            var cameraTransform = _renderCamera.transform;
            // Orientation is set before corners are transformed, so extents are measured along the
            // camera's own axes.
            cameraTransform.rotation = Quaternion.LookRotation(referenceTransform.forward, referenceTransform.up);

            // Guards the width division against a zero aspect.
            var aspect = Mathf.Max(Mathf.Epsilon, _renderCamera.aspect);

            float padding = 0.2f;
            float maxExtentY = 0f, maxExtentX = 0f;
            float minZ = float.MaxValue, maxZ = float.MinValue;

            ExtractBoundsCorners(_contentBounds, BoundsCorners);
            for (int i = 0; i < BoundsCorners.Length; i++)
            {
                var localCorner = cameraTransform.InverseTransformPoint(BoundsCorners[i]);
                maxExtentX = Mathf.Max(maxExtentX, Mathf.Abs(localCorner.x));
                maxExtentY = Mathf.Max(maxExtentY, Mathf.Abs(localCorner.y));
                minZ = Mathf.Min(minZ, localCorner.z);
                maxZ = Mathf.Max(maxZ, localCorner.z);
            }

            // PaddingMultiplier scales the half extents; values above 1 leave a border around the
            // content.
            float orthoSizeByHeight = maxExtentY * (_settings?.PaddingMultiplier ?? 1f);
            float orthoSizeByWidth = (maxExtentX * (_settings?.PaddingMultiplier ?? 1f)) / aspect;

            _renderCamera.orthographic = true;
            _renderCamera.orthographicSize = Mathf.Max(orthoSizeByHeight, orthoSizeByWidth);

            // Depth margin of 0.2 on each side. Example: corner z from 1 to 3 gives near 0.8 and a
            // position 3.2 behind the bounds centre; z from -0.5 moves 0.9 into the padding so
            // near becomes 0.
            var nearZ = minZ - padding;
            if (nearZ < 0f)
            {
                padding += -nearZ;
                nearZ = 0f;
            }

            var farZ = maxZ + padding;
            cameraTransform.position = _contentBounds.center - cameraTransform.forward * farZ;

            // Near plane is at least 0.01, and far is at least 0.1 beyond near.
            _renderCamera.nearClipPlane = Mathf.Max(0.01f, nearZ);
            _renderCamera.farClipPlane = Mathf.Max(_renderCamera.nearClipPlane + 0.1f, maxZ + padding + padding);
        }

        /// <summary>
        /// Union of all renderer bounds in world space; with no renderers the bounds are reset to
        /// default.
        /// </summary>
        private void UpdateContentBounds()
        {
            if (_renderElementsArray == null || _renderElementsArray.Length == 0)
            {
                _contentBounds = default;
                return;
            }

            Bounds combined = _renderElementsArray[0]?.bounds ?? default;

            for (int i = 1; i < _renderElementsArray.Length; i++)
            {
                var rend = _renderElementsArray[i];
                if (rend == null) continue;

                combined.Encapsulate(rend.bounds);
            }

            _contentBounds = combined;
        }

        /// <summary>
        /// Falls back to the first renderer, then to the host, when there is no source object.
        /// </summary>
        private Transform GetReferenceTransform()
        {
            if (_objectToRender != null)
            {
                return _objectToRender.transform;
            }

            if (_renderElementsArray != null && _renderElementsArray.Length > 0 && _renderElementsArray[0] != null)
            {
                return _renderElementsArray[0].transform;
            }

            return _hostTransform;
        }

        /// <summary>
        /// Reattaches the current texture after it may have been recreated; with no texture only
        /// the RawImage is cleared.
        /// </summary>
        private void UpdateRenderTargets()
        {
            if (_renderTexture == null)
            {
                ClearTargets();
                return;
            }

            if (_rawImageTarget != null)
            {
                _rawImageTarget.texture = _renderTexture;
            }

            if (_spriteTarget != null)
            {
                if (_spritePropertyBlock == null)
                {
                    _spritePropertyBlock = new MaterialPropertyBlock();
                }

                // Reads the existing block first so other per-renderer overrides are kept, and
                // sets _MainTex without creating a material instance.
                _spriteTarget.GetPropertyBlock(_spritePropertyBlock);
                _spritePropertyBlock.SetTexture("_MainTex", _renderTexture);
                _spriteTarget.SetPropertyBlock(_spritePropertyBlock);
            }
        }

        private void ClearTargets()
        {
            if (_rawImageTarget != null)
            {
                _rawImageTarget.texture = null;
            }
        }

        /// <summary>
        /// Also drops the cached renderer list, so the camera fit and visibility toggles skip until
        /// the next rescan.
        /// </summary>
        private void RestoreRendererVisibilityAfterUse()
        {
            RestoreRendererStates(restoreOptimizations: true);
            _renderElementsArray = null;
        }

        /// <summary>
        /// For recorded renderers the cached LastKnownEnabled is kept in sync; unrecorded ones are
        /// simply set.
        /// </summary>
        private void SetActiveToRenderList(IEnumerable<Renderer> renderers, bool isActive)
        {
            if (renderers == null) return;

            foreach (var rendererElement in renderers)
            {
                if (rendererElement == null) continue;

                if (_rendererStates.TryGetValue(rendererElement, out var state))
                {
                    if (state.LastKnownEnabled != isActive || rendererElement.enabled != isActive)
                    {
                        if (rendererElement.enabled != isActive)
                        {
                            rendererElement.enabled = isActive;
                        }

                        state.LastKnownEnabled = isActive;
                    }

                    continue;
                }

                if (rendererElement.enabled != isActive)
                {
                    rendererElement.enabled = isActive;
                }
            }
        }

        /// <summary>
        /// Corner i takes max on x when bit 0 is set, on y for bit 1 and on z for bit 2, so index 0
        /// is min and index 7 is max.
        /// </summary>
        private static void ExtractBoundsCorners(in Bounds bounds, Vector3[] corners)
        {
            var min = bounds.min;
            var max = bounds.max;

            corners[0] = new Vector3(min.x, min.y, min.z);
            corners[1] = new Vector3(max.x, min.y, min.z);
            corners[2] = new Vector3(min.x, max.y, min.z);
            corners[3] = new Vector3(max.x, max.y, min.z);
            corners[4] = new Vector3(min.x, min.y, max.z);
            corners[5] = new Vector3(max.x, min.y, max.z);
            corners[6] = new Vector3(min.x, max.y, max.z);
            corners[7] = new Vector3(max.x, max.y, max.z);
        }

        /// <summary>
        /// Moves the host, camera and source onto one layer and limits the camera's culling mask to
        /// only that layer.
        /// </summary>
        private void SetRenderLayer(int layer)
        {
            _renderLayer = layer;
            ApplyLayerRecursively(_hostRoot, layer);

            if (_renderCamera != null)
            {
                _renderCamera.gameObject.layer = layer;
                _renderCamera.cullingMask = 1 << layer;
            }

            if (_objectToRender != null)
            {
                ApplyLayerRecursively(_objectToRender, layer);
            }
        }

        /// <summary>
        /// A requested layer is clamped to 0..31. Otherwise the layer named "Converter3DToUIView"
        /// is used, with 31 when that name is not defined.
        /// </summary>
        private static int ResolveRenderLayer(int? requestedLayer)
        {
            if (requestedLayer.HasValue)
            {
                return Mathf.Clamp(requestedLayer.Value, 0, 31);
            }

            int layer = LayerMask.NameToLayer("Converter3DToUIView");
            if (layer == -1)
            {
                layer = 31;
            }

            return layer;
        }

        /// <summary>
        /// Covers inactive children as well.
        /// </summary>
        private static void ApplyLayerRecursively(GameObject root, int layer)
        {
            if (root == null) return;
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                t.gameObject.layer = layer;
        }

        private static void SafeDestroyRenderTexture(RenderTexture texture)
        {
            if (texture == null) return;

            if (texture.IsCreated())
            {
                texture.Release();
            }

            UnityEngine.Object.Destroy(texture);
        }

        private void EnsureNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(Converter3DToUIView));
            }
        }

        /// <summary>
        /// Counts all transforms under the root, root included; a null root counts as 0.
        /// </summary>
        private static int GetHierarchyCount(Transform root)
        {
            return root == null ? 0 : root.hierarchyCount;
        }

        /// <summary>
        /// Values captured per renderer before this class changes them; LastKnownEnabled is the
        /// only field updated after capture.
        /// </summary>
        private sealed class RendererState
        {
            public bool InitialEnabled;
            public bool LastKnownEnabled;
            public ShadowCastingMode ShadowCastingMode;
            public bool ReceiveShadows;
            public bool AllowOcclusionWhenDynamic;
            public MotionVectorGenerationMode MotionVectorGenerationMode;
            public LightProbeUsage LightProbeUsage;
            public ReflectionProbeUsage ReflectionProbeUsage;
            public bool? SkinnedUpdateWhenOffscreen;
        }

        /// <summary>
        /// Static stack of reusable camera hosts shared by all converters; released hosts wait
        /// inactive under a hidden pool root.
        /// </summary>
        private static class CameraPool
        {
            private static readonly Stack<CameraHost> Pool = new Stack<CameraHost>(4);
            private static GameObject _poolRoot;

            /// <summary>
            /// Reuses a pooled host when one is still alive, otherwise builds one, and then resets
            /// it for use.
            /// </summary>
            public static CameraHost Acquire()
            {
                var host = GetOrCreateAliveHost();
                PrepareHost(host);
                return host;
            }

            public static void Release(CameraHost host)
            {
                // Hosts whose camera or root was destroyed are dropped rather than pooled.
                if (host == null) return;
                if (host.Camera == null || host.Root == null) return;

                host.Camera.targetTexture = null;
                host.Root.transform.SetParent(GetPoolRoot().transform, false);
                host.Root.SetActive(false);
                Pool.Push(host);
            }

            private static CameraHost GetOrCreateAliveHost()
            {
                // Pops and discards destroyed hosts until a usable one turns up or the stack is
                // empty.
                while (Pool.Count > 0)
                {
                    var candidate = Pool.Pop();
                    if (candidate != null && candidate.Root != null && candidate.Camera != null)
                    {
                        return candidate;
                    }
                }

                return CreateHost();
            }

            /// <summary>
            /// Root object with a child camera, configured with default settings.
            /// </summary>
            private static CameraHost CreateHost()
            {
                var hostRoot = new GameObject("Converter3DToUIView_Host");
                var cameraGo = new GameObject("RenderCamera");
                cameraGo.transform.SetParent(hostRoot.transform, false);

                var camera = cameraGo.AddComponent<Camera>();
                ConfigureRenderCamera(camera, null);
                return new CameraHost(hostRoot, camera);
            }

            /// <summary>
            /// Unparents from the pool root and resets the transform, so fitting starts from world
            /// identity.
            /// </summary>
            private static void PrepareHost(CameraHost host)
            {
                if (host == null || host.Root == null) return;

                var hostTransform = host.Root.transform;
                hostTransform.SetParent(null, false);
                hostTransform.localPosition = Vector3.zero;
                hostTransform.localRotation = Quaternion.identity;
                hostTransform.localScale = Vector3.one;
                host.Root.SetActive(true);
            }

            /// <summary>
            /// Created lazily and recreated if it was destroyed; hidden and not saved with scenes.
            /// </summary>
            private static GameObject GetPoolRoot()
            {
                if (_poolRoot == null)
                {
                    _poolRoot = new GameObject("Converter3DToUIView_Pool")
                    {
                        hideFlags = HideFlags.HideAndDontSave
                    };
                }

                return _poolRoot;
            }

            /// <summary>
            /// Pairs the host root object with its child camera.
            /// </summary>
            public sealed class CameraHost
            {
                public CameraHost(GameObject root, Camera camera)
                {
                    Root = root;
                    Camera = camera;
                }

                public GameObject Root { get; }
                public Camera Camera { get; }
            }
        }
    }
}
