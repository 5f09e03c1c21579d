// Stand-in for the Unity engine (UnityEngine), which can't be had here: renderers, meshes,
// materials, shaders, textures, sprites, cameras, lights and audio sources. Nothing is ever drawn
// or played; they only keep their state.
using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Il2CppReferenceArray<Material> _materials = new Il2CppReferenceArray<Material>(0);

        public bool enabled { get; set; } = true;

        public Il2CppReferenceArray<Material> sharedMaterials
        {
            get => _materials;
            set => _materials = value ?? new Il2CppReferenceArray<Material>(0);
        }

        /// <summary>Slot 0 of sharedMaterials; setting it makes a new array, growing it to one slot if empty.</summary>
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                var copy = Copy(_materials, Math.Max(1, _materials.Length));
                copy[0] = value;
                _materials = copy;
            }
        }

        // A copied renderer gets its own array (holding the same materials).
        internal override void OnCloned() => _materials = Copy(_materials, _materials.Length);

        private static Il2CppReferenceArray<Material> Copy(Il2CppReferenceArray<Material> from, int length)
        {
            var copy = new Il2CppReferenceArray<Material>(length);
            for (int i = 0; i < from.Length && i < length; i++) copy[i] = from[i];
            return copy;
        }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>Holds only its bounds: there are no vertices here.</summary>
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Found = new Dictionary<string, Shader>();

        /// <summary>Any name is found; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            if (!Found.TryGetValue(name, out var shader)) Found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly HashSet<string> _keywords = new HashSet<string>();

        /// <summary>What CreatePrimitive puts on its renderer, shared like Unity's default material.</summary>
        internal static readonly Material Default = new Material(Shader.Find("Standard")) { name = "Default-Material" };

        public Material(Shader shader)
        {
            this.shader = shader;
            _colors["_Color"] = Color.white;
        }

        public Shader shader { get; }

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public void SetFloat(string name, float value) => _floats[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        private Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        private static Texture2D _white;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        /// <summary>A 4x4 white texture, made once.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (_white != null) return _white;
                _white = new Texture2D(4, 4) { name = "UnityWhite" };
                for (int i = 0; i < _white._pixels.Length; i++) _white._pixels[i] = Color.white;
                return _white;
            }
        }

        /// <summary>Pixels outside the texture are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) _pixels[y * width + x] = color;
        }

        /// <summary>Unity uploads the pixels to the GPU here; there is none, so it does nothing.</summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Camera : Behaviour
    {
        private static readonly List<Camera> All = new List<Camera>();

        /// <summary>The first enabled camera on an active object tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in All)
                    if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        internal override void OnAttach() => All.Add(this);
        internal override void OnDetach() => All.Remove(this);
    }

    public class Light : Behaviour { }

    public class AudioSource : Behaviour { }
}
