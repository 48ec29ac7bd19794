// Stand-in for UnityEngine.Shader, Material, MaterialPropertyBlock, Graphics and GL (Unity engine): plain, they keep the values they are given.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum BlendMode
    {
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        // The game ships no shader files: every name resolves to a plain shader of that name.
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!s_ids.TryGetValue(name, out int id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }

            return id;
        }
    }

    // Property values keyed by Shader.PropertyToID; a Material keeps its own values in one too.
    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<int, object> _values = new Dictionary<int, object>();

        public bool isEmpty => _values.Count == 0;

        public void SetFloat(string name, float value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(string name, Color value) => _values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _values[nameID] = value;
        public void SetTexture(string name, Texture value) => _values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _values[nameID] = value;

        public Color GetColor(string name) => Get(Shader.PropertyToID(name), default(Color));
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name), null);

        private T Get<T>(int id, T fallback) => _values.TryGetValue(id, out object value) && value is T typed ? typed : fallback;
    }

    public class Material : Object
    {
        private readonly MaterialPropertyBlock _properties = new MaterialPropertyBlock();
        private readonly Dictionary<string, string> _tags = new Dictionary<string, string>();

        /// <summary>
        /// The shader argument is ignored and not kept in this stub; Unity builds the material from
        /// that shader.
        /// </summary>
        public Material(Shader shader)
        {
        }

        public int renderQueue { get; set; } = -1;

        public Color color
        {
            set => SetColor("_Color", value);
        }

        // A stand-in shader declares every property.
        public bool HasProperty(string name) => true;

        public void SetOverrideTag(string tag, string value) => _tags[tag] = value;

        public void SetFloat(string name, float value) => _properties.SetFloat(name, value);
        public void SetInt(string name, int value) => _properties.SetFloat(name, value);
        public void SetColor(string name, Color value) => _properties.SetColor(name, value);
        public void SetTexture(string name, Texture value) => _properties.SetTexture(name, value);
    }

    public static class Graphics
    {
        /// <summary>
        /// Does nothing in this stub; Unity makes the given texture the active render target.
        /// </summary>
        public static void SetRenderTarget(RenderTexture renderTexture)
        {
        }
    }

    public static class GL
    {
        /// <summary>
        /// Empty in this stub; Unity clears the depth and/or colour of the active render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
        }
    }
}
