// Stand-in for Unity's rendering (not Unity's code): Camera, renderers, property blocks, Shader globals, Light, textures, particles.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Host.All<Camera>(false).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float h = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * p.z, w = h * Screen.width / Screen.height;
            return new Vector3(0.5f + 0.5f * p.x / w, 0.5f + 0.5f * p.y / h, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material instance;
        MaterialPropertyBlock block;

        /// <summary>
        /// This gives a fresh white material, not a copy of the renderer's shared material as Unity
        /// instantiates.
        /// </summary>
        public Material material => instance ??= new Material();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => (block ?? new MaterialPropertyBlock()).CopyTo(properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = properties == null ? null : new MaterialPropertyBlock();
            properties?.CopyTo(block);
        }
    }

    public class MeshRenderer : Renderer { }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, Vector4> values = new Dictionary<int, Vector4>();
        public bool isEmpty => values.Count == 0;
        public void SetFloat(int nameID, float value) => values[nameID] = new Vector4(value, 0f, 0f, 0f);
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public float GetFloat(int nameID) => GetVector(nameID).x;
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out Vector4 v) ? v : default;

        internal void CopyTo(MaterialPropertyBlock other)
        {
            other.values.Clear();
            foreach (var pair in values) other.values[pair.Key] = pair.Value;
        }
    }

    public static class Shader
    {
        internal static readonly MaterialPropertyBlock globals = new MaterialPropertyBlock();
        public static int PropertyToID(string name) => Host.Id(name);
        public static void SetGlobalFloat(int nameID, float value) => globals.SetFloat(nameID, value);
        public static void SetGlobalVector(int nameID, Vector4 value) => globals.SetVector(nameID, value);
        public static float GetGlobalFloat(int nameID) => globals.GetFloat(nameID);
        public static Vector4 GetGlobalVector(int nameID) => globals.GetVector(nameID);
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture2D : Object
    {
        readonly int width;
        readonly Color[] pixels;
        public TextureWrapMode wrapMode { get; set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);
        /// <summary>
        /// This stub ignores wrapMode and does no bounds handling: an x past the width reads the
        /// next row, and other out-of-range values throw. Unity clamps or repeats the coordinates
        /// by wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        // The pixels live in one copy that GetPixel reads; there is no GPU to upload them to.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot are ignored; only the texture is kept.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        [SerializeField] bool looping = true;
        [SerializeField] ParticleSystemSimulationSpace space;
        [SerializeField] float duration = 5f, lifetime = 5f;

        public int particleCount { get; private set; }
        public bool isPlaying { get; private set; }
        public MainModule main => new MainModule(this);
        public void Play() => isPlaying = true;
        /// <summary>
        /// Particles never expire here and are not capped, so particleCount only grows. In Unity
        /// they die after their lifetime and are capped by maxParticles.
        /// </summary>
        public void Emit(int count) => particleCount += count;

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) => this.ps = ps;
            public bool loop { get => ps.looping; set => ps.looping = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.space; set => ps.space = value; }
            public float duration => ps.duration;
            public MinMaxCurve startLifetime => new MinMaxCurve { constantMax = ps.lifetime };
        }

        public struct MinMaxCurve
        {
            public float constantMax;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}
