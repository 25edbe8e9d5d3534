// Stand-in for Unity's rendering types (Camera, Canvas, renderers, sprites, materials, shaders, textures, meshes, Resources): property bags; only the camera's screen/world maths is computed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>An orthographic camera: screen, viewport and world points are computed from its transform, size and aspect.</summary>
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float orthographicSize { get; set; } = 5f;

        public float farClipPlane { get; set; } = 1000f;

        public RenderTexture targetTexture { get; set; }

        /// <summary>The texture it renders into: the target texture, none for the screen.</summary>
        public RenderTexture activeTexture => targetTexture;

        /// <summary>The target's size in pixels: the target texture's, else the screen's.</summary>
        private int PixelWidth => targetTexture != null ? targetTexture.width : Screen.width;

        private int PixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>Width over height: the target's, unless a value was set (ResetAspect goes back to the target's).</summary>
        public float aspect
        {
            get => m_Aspect > 0 ? m_Aspect : PixelHeight == 0 ? 1f : PixelWidth / (float)PixelHeight;
            set => m_Aspect = value;
        }

        public void ResetAspect() => m_Aspect = -1f;

        /// <summary>Pixels to 0..1 across the target; z is kept.</summary>
        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(position.x / PixelWidth, position.y / PixelHeight, position.z);

        /// <summary>z of the screen point is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var viewport = ScreenToViewportPoint(position);
            var halfHeight = orthographicSize;
            var halfWidth = halfHeight * aspect;
            var local = new Vector3((viewport.x - 0.5f) * 2f * halfWidth, (viewport.y - 0.5f) * 2f * halfHeight, viewport.z);
            return transform.position + Transform.Rotate(transform.rotation, local);
        }

        /// <summary>z of the result is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Transform.Rotate(Transform.Inverse(transform.rotation), position - transform.position);
            var halfHeight = orthographicSize;
            var halfWidth = halfHeight * aspect;
            return new Vector3((local.x / (2f * halfWidth) + 0.5f) * PixelWidth, (local.y / (2f * halfHeight) + 0.5f) * PixelHeight, local.z);
        }
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;

        public int sortingOrder { get; set; }

        public bool overrideSorting { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor { get; set; } = 1f;

        /// <summary>The screen in pixels, or the camera's target for a camera canvas.</summary>
        public Rect pixelRect
        {
            get
            {
                var camera = renderMode == RenderMode.ScreenSpaceOverlay ? null : worldCamera;
                if (camera != null && camera.targetTexture != null) return new Rect(0, 0, camera.targetTexture.width, camera.targetTexture.height);
                return new Rect(0, 0, Screen.width, Screen.height);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    /// <summary>Draws a UI mesh: here it keeps the mesh, material and texture it is given.</summary>
    public sealed class CanvasRenderer : Component
    {
        [NonSerialized] private Mesh m_Mesh;
        [NonSerialized] private Material m_Material;
        [NonSerialized] private Texture m_Texture;

        public bool cull { get; set; }

        public bool cullTransparentMesh { get; set; }

        public void Clear()
        {
            m_Mesh = null;
            m_Material = null;
            m_Texture = null;
        }

        public void SetMesh(Mesh mesh) => m_Mesh = mesh;

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }
    }

    public class Renderer : Component
    {
        [NonSerialized] private Material m_Material;

        public bool enabled { get; set; } = true;

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public int sortingOrder { get; set; }

        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own copy of its shared material, made on first read, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (m_Material == null && sharedMaterial != null)
                {
                    m_Material = new Material(sharedMaterial);
                    sharedMaterial = m_Material;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                sharedMaterial = value;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        /// <summary>Copies the current pose into the mesh: nothing is animated here, so the mesh is left as it is.</summary>
        public void BakeMesh(Mesh mesh)
        {
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot;
        [SerializeField] private float m_PixelsPerUnit = 100f;

        /// <summary>The sprite's area in its texture, in pixels.</summary>
        public Rect rect => m_Rect;

        /// <summary>The pivot in pixels from the rect's corner.</summary>
        public Vector2 pivot => m_Pivot;

        public float pixelsPerUnit => m_PixelsPerUnit;

        /// <summary>The sprite's extent in local units: its rect over pixelsPerUnit, around the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0);
                var center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0);
                return new Bounds(center, size);
            }
        }
    }

    public class Material : Object
    {
        [NonSerialized] private readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        internal Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var pair in source.m_Properties) m_Properties[pair.Key] = pair.Value;
        }

        private Material()
        {
        }

        public Shader shader { get; set; }

        public Color color
        {
            get => m_Properties.TryGetValue(Shader.PropertyToID("_Color"), out var v) && v is Color c ? c : Color.white;
            set => SetColor("_Color", value);
        }

        public Texture mainTexture
        {
            get => m_Properties.TryGetValue(Shader.PropertyToID("_MainTex"), out var v) ? v as Texture : null;
            set => SetTexture("_MainTex", value);
        }

        public void SetColor(string name, Color value) => m_Properties[Shader.PropertyToID(name)] = value;

        public void SetFloat(string name, float value) => m_Properties[Shader.PropertyToID(name)] = value;

        public void SetTexture(string name, Texture value) => m_Properties[Shader.PropertyToID(name)] = value;

        public void SetVector(int nameID, Vector4 value) => m_Properties[nameID] = value;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, float> s_GlobalFloats = new Dictionary<int, float>();

        /// <summary>The same id for the same name, for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value) => s_GlobalFloats[nameID] = value;
    }

    public class Texture : Object
    {
        [SerializeField] private int m_Width;
        [SerializeField] private int m_Height;

        public int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public int height
        {
            get => m_Height;
            set => m_Height = value;
        }
    }

    public sealed class Texture2D : Texture
    {
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        private RenderTexture()
        {
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public Vector2[] uv { get; set; } = new Vector2[0];

        public int[] triangles { get; set; } = new int[0];
    }

    public static class RectTransformUtility
    {
        /// <summary>A world point on screen: through the camera, or as is for an overlay canvas (no camera).</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
            => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }

    /// <summary>Assets under Assets/Resources/, loaded as the Addressables catalogue loads a file; a missing path answers null, as in Unity.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => AddressableAssets.AssetCatalog.LoadResource(path, typeof(T)) as T;
    }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction
    {
        Disabled = 0,
        Never = 1,
        Less = 2,
        Equal = 3,
        LessEqual = 4,
        Greater = 5,
        NotEqual = 6,
        GreaterEqual = 7,
        Always = 8,
    }
}
