/*
 * Keeps a hidden orthographic camera fitted to the renderers under a GroundCaptureSource, renders
 * them into a square render texture, and shows that texture on a sprite renderer through a
 * composite material. On OnEnable and each LateUpdate, EnsureResources finds missing references,
 * creates or reuses the camera and texture, writes the texture and battlefield colours into the
 * renderer's property block, and strips the capture layer from every other camera. CaptureGround
 * then fits the camera to the combined bounds and, in play mode, renders it by hand; in edit mode
 * the camera stays enabled and renders through the normal loop. OnDisable destroys the camera and
 * texture.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace RalriLio.Battlefield
{
    /// <summary>
    ///     Captures the ground source into a render texture that the target sprite renderer displays.
    /// </summary>
    [ExecuteAlways]
    [DisallowMultipleComponent]
    public sealed class IsometricGroundCapture : MonoBehaviour
    {
        private const string CaptureCameraName = "Ground Capture Camera";
        /// <summary>
        /// Shader property IDs written through the property block in ConfigureTargetRenderer.
        /// </summary>
        private static readonly int GroundTextureId = Shader.PropertyToID("_GroundTexture");
        private static readonly int SurfaceColorId = Shader.PropertyToID("_SurfaceColor");
        private static readonly int GridColorId = Shader.PropertyToID("_GridColor");
        /// <summary>
        /// Static scratch array for the eight box corners, shared by every instance and refilled on
        /// each FitCameraToBounds call.
        /// </summary>
        private static readonly Vector3[] BoundsCorners = new Vector3[8];
        [Header("Source")]
        [SerializeField] private GroundCaptureSource _source;
        [SerializeField] private SpriteRenderer _targetRenderer;
        [SerializeField] private Material _compositeMaterial;

        [Header("Capture")]
        [SerializeField]
        [Min(128)] private int _textureResolution = 1024;
        [SerializeField]
        [Range(-180f, 180f)] private float _groundRotation = 45f;
        [SerializeField]
        [Min(1f)] private float _framingPadding = 1.03f;
        [SerializeField] private FilterMode _filterMode = FilterMode.Bilinear;

        private Camera _captureCamera;
        private RenderTexture _renderTexture;
        private MaterialPropertyBlock _propertyBlock;
        /// <summary>
        /// Size of the texture that currently exists, or 0 when none does; a mismatch with the
        /// requested resolution makes EnsureRenderTexture reallocate.
        /// </summary>
        private int _allocatedResolution;

        private void OnEnable()
        {
            EnsureResources();
            CaptureGround();
        }

        private void LateUpdate()
        {
            EnsureResources();
            CaptureGround();
        }

        private void OnValidate()
        {
            // Clamps inspector edits; EnsureRenderTexture applies the same 128 floor in case the
            // field is set another way.
            _textureResolution = Mathf.Max(128, _textureResolution);
            _framingPadding = Mathf.Max(1f, _framingPadding);
        }

        private void OnDisable()
        {
            // Disable destroys the generated camera and texture, and the next OnEnable creates
            // them again.
            ReleaseResources();
        }

        /// <summary>
        /// The order matters: references come first, the camera must exist so the new texture can
        /// be assigned to it, and renderer setup needs the texture.
        /// </summary>
        private void EnsureResources()
        {
            ResolveReferences();
            EnsureCamera();
            EnsureRenderTexture();
            ConfigureTargetRenderer();
            ExcludeCaptureLayerFromOtherCameras();
        }

        private void ResolveReferences()
        {
            if (_source == null)
            {
                // Searches loaded scenes again on every call for as long as no source has been
                // assigned or found.
                _source = FindFirstObjectByType<GroundCaptureSource>();
            }

            if (_targetRenderer == null)
            {
                _targetRenderer = GetComponent<SpriteRenderer>();
            }
        }

        private void EnsureCamera()
        {
            // Re-checking an existing camera moves one created while the battlefield scene was not
            // yet valid or loaded.
            if (_captureCamera != null)
            {
                MoveCameraToBattlefieldScene(_captureCamera.gameObject);
                return;
            }

            // The camera is created disabled; EnsureRenderTexture enables it only in edit mode.
            var cameraObject = new GameObject(CaptureCameraName);
            MoveCameraToBattlefieldScene(cameraObject);
            cameraObject.hideFlags = HideFlags.HideAndDontSave;
            _captureCamera = cameraObject.AddComponent<Camera>();
            _captureCamera.enabled = false;
            _captureCamera.clearFlags = CameraClearFlags.SolidColor;
            _captureCamera.backgroundColor = Color.clear;
            _captureCamera.orthographic = true;
            // The camera sits 10 units behind the bounds centre, so with a far plane of 50,
            // geometry more than 40 units beyond the centre along the view is clipped.
            _captureCamera.nearClipPlane = 0.01f;
            _captureCamera.farClipPlane = 50f;
            _captureCamera.allowHDR = false;
            _captureCamera.allowMSAA = false;
            _captureCamera.allowDynamicResolution = false;
            _captureCamera.forceIntoRenderTexture = true;
            _captureCamera.useOcclusionCulling = false;
        }

        private void MoveCameraToBattlefieldScene(GameObject cameraObject)
        {
            Scene battlefieldScene = gameObject.scene;
            // Does nothing when the scene is invalid or not loaded, or when the camera is already
            // in it.
            if (cameraObject == null ||
                !battlefieldScene.IsValid() ||
                !battlefieldScene.isLoaded ||
                cameraObject.scene == battlefieldScene)
            {
                return;
            }

            SceneManager.MoveGameObjectToScene(cameraObject, battlefieldScene);
        }

        private void EnsureRenderTexture()
        {
            int resolution = Mathf.Max(128, _textureResolution);
            // Reusing a texture of the right size still reassigns the camera target and enabled
            // state, because a camera created after the texture has neither.
            if (_renderTexture != null && _allocatedResolution == resolution)
            {
                if (_captureCamera != null)
                {
                    _captureCamera.targetTexture = _renderTexture;
                    // Enabled in edit mode so the editor renders it; disabled in play mode, where
                    // CaptureGround calls Render itself.
                    _captureCamera.enabled = !Application.isPlaying;
                }

                return;
            }

            // The old texture is released before its replacement, which has a 24-bit depth buffer
            // and is allocated at once by Create.
            ReleaseRenderTexture();
            _renderTexture = new RenderTexture(
                resolution,
                resolution,
                24,
                RenderTextureFormat.ARGB32,
                RenderTextureReadWrite.Default)
            {
                name = "Isometric Ground Capture",
                hideFlags = HideFlags.HideAndDontSave,
                filterMode = _filterMode,
                wrapMode = TextureWrapMode.Clamp,
                useMipMap = false,
                autoGenerateMips = false
            };
            _renderTexture.Create();
            _allocatedResolution = resolution;

            if (_captureCamera != null)
            {
                _captureCamera.targetTexture = _renderTexture;
                _captureCamera.enabled = !Application.isPlaying;
            }
        }

        private void ConfigureTargetRenderer()
        {
            // Returns without changes when any piece is missing, so the renderer keeps its
            // previous material and block.
            if (_targetRenderer == null || _compositeMaterial == null || _renderTexture == null)
            {
                return;
            }

            // Only assigns when different, avoiding a material write every frame.
            if (_targetRenderer.sharedMaterial != _compositeMaterial)
            {
                _targetRenderer.sharedMaterial = _compositeMaterial;
            }

            _propertyBlock ??= new MaterialPropertyBlock();
            // Reading the current block first keeps properties that other code has set on the
            // renderer.
            _targetRenderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetTexture(GroundTextureId, _renderTexture);

            // The lookup includes this object itself; without a battlefield only the texture is
            // set.
            var battlefield = GetComponentInParent<IsometricBattlefield>();
            if (battlefield != null)
            {
                // Colours are converted to linear values before being passed to the shader.
                _propertyBlock.SetColor(SurfaceColorId, battlefield.SurfaceColor.linear);
                _propertyBlock.SetColor(GridColorId, battlefield.GridColor.linear);
            }

            _targetRenderer.SetPropertyBlock(_propertyBlock);
        }

        private void CaptureGround()
        {
            if (_source == null || _captureCamera == null || _renderTexture == null)
            {
                return;
            }

            // Inactive children are skipped here and disabled renderers in TryGetBounds; with
            // nothing to frame, the texture keeps its last contents.
            Renderer[] groundRenderers = _source.GetComponentsInChildren<Renderer>(false);
            if (!TryGetBounds(groundRenderers, out Bounds bounds))
            {
                return;
            }

            // Layer index turned into a one-bit mask; layer 8 gives 256.
            int captureLayerMask = 1 << _source.CaptureLayer;
            _captureCamera.cullingMask = captureLayerMask;
            _captureCamera.aspect = 1f;

            Quaternion rotation = Quaternion.Euler(0f, 0f, _groundRotation);
            Transform cameraTransform = _captureCamera.transform;
            // A rotation only about z leaves the forward axis at +z, so the camera sits 10 units
            // toward -z from the bounds centre, looking along +z.
            cameraTransform.SetPositionAndRotation(
                bounds.center - (rotation * Vector3.forward * 10f),
                rotation);
            FitCameraToBounds(bounds, cameraTransform);

            if (_captureCamera.targetTexture != _renderTexture)
            {
                _captureCamera.targetTexture = _renderTexture;
            }

            // The hidden render happens before this LateUpdate finishes. SpriteRenderer then draws the
            // completed texture in the normal player/editor render.
            if (Application.isPlaying)
            {
                // Disabling before the manual Render keeps the normal play-mode loop from drawing
                // the camera a second time.
                _captureCamera.enabled = false;
                _captureCamera.Render();
            }
        }

        /// <summary>
        /// Projects the eight bounds corners into camera space. The orthographic size is half the
        /// view height, so the larger of the vertical half-extent and the width-based size wins;
        /// half-extents of 6 across and 4 up with padding 1.03 give 6.18.
        /// </summary>
        private void FitCameraToBounds(Bounds bounds, Transform cameraTransform)
        {
            ExtractBoundsCorners(bounds, BoundsCorners);
            float maximumLateralExtent = 0f;
            float maximumVerticalExtent = 0f;
            for (int i = 0; i < BoundsCorners.Length; i++)
            {
                Vector3 point = cameraTransform.InverseTransformPoint(BoundsCorners[i]);
                maximumLateralExtent = Mathf.Max(maximumLateralExtent, Mathf.Abs(point.x));
                maximumVerticalExtent = Mathf.Max(maximumVerticalExtent, Mathf.Abs(point.y));
            }

            float sizeForWidth = maximumLateralExtent / Mathf.Max(0.001f, _captureCamera.aspect);
            _captureCamera.orthographicSize = Mathf.Max(
                maximumVerticalExtent,
                sizeForWidth) * _framingPadding;
        }

        private void ExcludeCaptureLayerFromOtherCameras()
        {
            if (_source == null)
            {
                return;
            }

            int captureLayerMask = 1 << _source.CaptureLayer;
            // Inactive cameras are included, and the scan repeats each LateUpdate, so cameras
            // added later lose the capture layer on the next pass.
            Camera[] cameras = FindObjectsByType<Camera>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            for (int i = 0; i < cameras.Length; i++)
            {
                Camera camera = cameras[i];
                if (camera != null && camera != _captureCamera)
                {
                    camera.cullingMask &= ~captureLayerMask;
                }
            }
        }

        /// <summary>
        /// The first usable renderer seeds the bounds, because encapsulating into the default
        /// bounds would also take in the world origin.
        /// </summary>
        private static bool TryGetBounds(Renderer[] renderers, out Bounds bounds)
        {
            bounds = default;
            bool includesRenderer = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled || !renderer.gameObject.activeInHierarchy)
                {
                    continue;
                }

                if (!includesRenderer)
                {
                    bounds = renderer.bounds;
                    includesRenderer = true;
                }
                else
                {
                    bounds.Encapsulate(renderer.bounds);
                }
            }

            return includesRenderer;
        }

        /// <summary>
        /// Writes all eight sign combinations of the extents, so the array must hold at least eight
        /// entries.
        /// </summary>
        private static void ExtractBoundsCorners(Bounds bounds, Vector3[] corners)
        {
            Vector3 center = bounds.center;
            Vector3 extents = bounds.extents;
            int index = 0;
            for (int x = -1; x <= 1; x += 2)
            {
                for (int y = -1; y <= 1; y += 2)
                {
                    for (int z = -1; z <= 1; z += 2)
                    {
                        corners[index++] = center + Vector3.Scale(
                            extents,
                            new Vector3(x, y, z));
                    }
                }
            }
        }

        private void ReleaseResources()
        {
            if (_targetRenderer != null)
            {
                // Passing null clears the block, removing the texture and colours set in
                // ConfigureTargetRenderer.
                _targetRenderer.SetPropertyBlock(null);
            }

            if (_captureCamera != null)
            {
                // The target is detached before the camera object is destroyed.
                _captureCamera.targetTexture = null;
                DestroyGeneratedObject(_captureCamera.gameObject);
                _captureCamera = null;
            }

            ReleaseRenderTexture();
            _propertyBlock = null;
        }

        private void ReleaseRenderTexture()
        {
            if (_renderTexture == null)
            {
                return;
            }

            _renderTexture.Release();
            DestroyGeneratedObject(_renderTexture);
            _renderTexture = null;
            _allocatedResolution = 0;
        }

        private static void DestroyGeneratedObject(Object generatedObject)
        {
            if (generatedObject == null)
            {
                return;
            }

            // Destroy is deferred and is for play mode; edit mode needs DestroyImmediate.
            if (Application.isPlaying)
            {
                Destroy(generatedObject);
            }
            else
            {
                DestroyImmediate(generatedObject);
            }
        }
    }
}
