// Stand-in for UnityEngine.Renderer, SpriteRenderer, SkinnedMeshRenderer and SortingLayer (Unity engine): plain, they keep what they are given; bounds through the transform.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum MotionVectorGenerationMode
    {
        Object = 1,
        ForceNoMotion = 2
    }

    public static class SortingLayer
    {
        // The project defines only the Default layer (id 0); Unity answers 0 for unknown names too.
        public static int NameToID(string name) => 0;
    }

    public class Renderer : Component
    {
        private Dictionary<int, object> _propertyBlock;

        public bool enabled = true;
        public int sortingOrder;
        public int sortingLayerID;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public bool allowOcclusionWhenDynamic = true;
        public MotionVectorGenerationMode motionVectorGenerationMode = MotionVectorGenerationMode.Object;
        public LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage = ReflectionProbeUsage.BlendProbes;

        public Bounds bounds => ComputeBounds();

        public Material sharedMaterial { get; set; }

        public Material material
        {
            set => sharedMaterial = value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _propertyBlock = properties == null || properties.isEmpty ? null : new Dictionary<int, object>(properties._values);
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties._values = _propertyBlock == null ? new Dictionary<int, object>() : new Dictionary<int, object>(_propertyBlock);
        }

        /// <summary>
        /// A renderer with nothing to measure becomes a zero-size box at the transform's position
        /// in this stub; Unity's bounds come from the geometry it draws.
        /// </summary>
        internal virtual Bounds ComputeBounds() => new Bounds(transform.position, Vector3.zero);

        // World axis-aligned box around a local box carried through the transform.
        internal Bounds ToWorld(Bounds local)
        {
            Vector3 min = local.min;
            Vector3 max = local.max;
            var world = new Bounds(transform.TransformPoint(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                world.Encapsulate(transform.TransformPoint(new Vector3(
                    (i & 1) == 0 ? min.x : max.x,
                    (i & 2) == 0 ? min.y : max.y,
                    (i & 4) == 0 ? min.z : max.z)));
            }

            return world;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        // Flipping mirrors the sprite about the transform's origin.
        internal override Bounds ComputeBounds()
        {
            if (sprite == null)
            {
                return base.ComputeBounds();
            }

            Bounds local = sprite.bounds;
            if (flipX)
            {
                local.center = new Vector3(-local.center.x, local.center.y, local.center.z);
            }

            return ToWorld(local);
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public bool updateWhenOffscreen;
    }
}
