// Stand-in for the Unity engine's Material, Shader and ShaderVariantCollection: keep the values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private Material() { }
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (var pair in source.m_Values) m_Values[pair.Key] = pair.Value is float[] a ? a.Clone() : pair.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; set; }
        /// <summary>
        /// Unity reports the shader's own queue until a material sets one; this stub starts every
        /// material at 2000 whatever its shader.
        /// </summary>
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Vector2 mainTextureOffset { get => GetVector("_MainTex_ST_Offset"); set => SetVector("_MainTex_ST_Offset", value); }

        private T Get<T>(int id) => m_Values.TryGetValue(id, out var v) && v is T t ? t : default;

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Values[nameID] = value;
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetVector(string name, Vector4 value) => m_Values[Shader.PropertyToID(name)] = value;
        public Vector4 GetVector(string name) => Get<Vector4>(Shader.PropertyToID(name));
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Values[nameID] = value;
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public void SetMatrix(string name, Matrix4x4 value) => m_Values[Shader.PropertyToID(name)] = value;
        public void SetFloatArray(string name, float[] values) => m_Values[Shader.PropertyToID(name)] = values.Clone();
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }

        /// <summary>The shader of that name; one per name, as the player's shaders are.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a name with no shader in the player; this stub makes and
            // keeps a new Shader for any name, so Find never gives null.
            if (!Shaders.TryGetValue(name, out var shader)) Shaders[name] = shader = new Shader { name = name };
            return shader;
        }

        public static void SetGlobalFloat(string name, float value) => SetGlobalFloat(PropertyToID(name), value);
        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
        public static float GetGlobalFloat(string name) => GetGlobalFloat(PropertyToID(name));
        public static float GetGlobalFloat(int nameID) => Globals.TryGetValue(nameID, out var v) ? (float)v : 0f;
        public static void SetGlobalVector(string name, Vector4 value) => Globals[PropertyToID(name)] = value;
    }

    public sealed class ShaderVariantCollection : Object
    {
        /// <summary>
        /// Nothing assigns this, so shaderCount is always 0 here, where Unity counts the shaders in
        /// the collection.
        /// </summary>
        private int m_ShaderCount;

        public int shaderCount => m_ShaderCount;
        public bool isWarmedUp { get; private set; }
        public void WarmUp() => isWarmedUp = true;
    }
}
