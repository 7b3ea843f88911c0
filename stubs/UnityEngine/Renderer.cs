// Stand-in for Unity's engine: Renderer, MeshRenderer (enabled flag and materials; nothing is drawn) (not the engine).
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = { new Material(Shader.Find("Diffuse")) };
        // Renderers holding their own material copies; not a field, so that a copy made by Instantiate shares the
        // materials until it reads .material itself, as in the engine.
        static readonly ConditionalWeakTable<Renderer, object> own = new ConditionalWeakTable<Renderer, object>();
        bool instanced { get => own.TryGetValue(this, out _); set { own.Remove(this); if (value) own.Add(this, null); } }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        // The first read gives this renderer its own copies, as the engine does.
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { m_Materials = new[] { value }; instanced = true; }
        }
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    for (int i = 0; i < m_Materials.Length; i++)
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                }
                return (Material[])m_Materials.Clone();
            }
            set { m_Materials = (Material[])value.Clone(); instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }
}
