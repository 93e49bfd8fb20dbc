// Stand-in for UnityEngine's renderers and render assets (Unity engine): Renderer, SpriteRenderer, TrailRenderer, LineRenderer,
// Sprite, Material, Shader and SortingLayer hold what is set on them; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2
    }

    public class Renderer : Component
    {
        private bool m_Enabled = true;
        private Material m_Material;
        [System.NonSerialized] private bool m_OwnMaterial;

        public bool enabled
        {
            get => m_Enabled;
            set => m_Enabled = value;
        }

        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        public Material sharedMaterial
        {
            get => m_Material;
            set
            {
                m_Material = value;
                m_OwnMaterial = false;
            }
        }

        // As in Unity, reading material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!m_OwnMaterial && m_Material != null)
                {
                    // The copy keeps the shared material's name; Unity appends " (Instance)" to
                    // the name of the copy it makes.
                    m_Material = new Material(m_Material);
                }
                m_OwnMaterial = true;
                return m_Material;
            }
            set => sharedMaterial = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public SpriteDrawMode drawMode { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[2];

        public int positionCount
        {
            get => m_Positions.Length;
            set => System.Array.Resize(ref m_Positions, value);
        }

        public void SetPositions(Vector3[] positions)
        {
            System.Array.Copy(positions, m_Positions, Mathf.Min(positions.Length, m_Positions.Length));
        }
    }

    public class Sprite : Object
    {
        // A blank 100x100 sprite pivoted at its center, at 100 pixels per unit.
        public Rect rect { get; internal set; } = new Rect(0f, 0f, 100f, 100f);
        public Vector2 pivot { get; internal set; } = new Vector2(50f, 50f);
        public float pixelsPerUnit { get; internal set; } = 100f;

        // The sprite's quad in local units, around its pivot.
        public Vector2[] vertices
        {
            get
            {
                float x0 = -pivot.x / pixelsPerUnit;
                float y0 = -pivot.y / pixelsPerUnit;
                float x1 = (rect.width - pivot.x) / pixelsPerUnit;
                float y1 = (rect.height - pivot.y) / pixelsPerUnit;
                return new Vector2[] { new Vector2(x0, y0), new Vector2(x1, y0), new Vector2(x1, y1), new Vector2(x0, y1) };
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // An unknown name gets a new shader, which is kept for later calls, so Find never
            // returns null here; Unity returns null for a shader it does not know.
            if (!s_Shaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector3> m_Vectors = new Dictionary<string, Vector3>();

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Vector2 mainTextureOffset { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTextureOffset = source.mainTextureOffset;
            foreach (KeyValuePair<string, Vector3> pair in source.m_Vectors)
            {
                m_Vectors[pair.Key] = pair.Value;
            }
        }

        // Unity takes a Vector4; the game only passes Vector3s and the Math stand-in has no Vector4.
        public void SetVector(string name, Vector3 value)
        {
            m_Vectors[name] = value;
        }
    }

    // Layers get ids and values in the order their names are first asked for; "Default" is 0.
    public struct SortingLayer
    {
        private static readonly List<string> s_Names = new List<string> { "Default" };

        public static int NameToID(string name) => GetLayerValueFromName(name);

        public static int GetLayerValueFromName(string name)
        {
            int i = s_Names.IndexOf(name);
            // An unknown name is added as a new layer at the end of the list; Unity only knows the
            // sorting layers defined in the project settings and does not add new ones.
            if (i < 0)
            {
                s_Names.Add(name);
                i = s_Names.Count - 1;
            }
            return i;
        }
    }
}
