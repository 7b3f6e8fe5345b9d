// Stand-in for the engine's UnityEngine.Material and UnityEngine.Shader (property holders; no drawing).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

		// Stable across runs: FNV-1a of the name (string.GetHashCode is randomised per process).
		public static int PropertyToID(string name)
		{
			uint h = 2166136261;
			foreach (char c in name) { h ^= c; h *= 16777619; }
			return (int)h;
		}

		/// <summary>
		/// Globals are only stored here, and no material reads them back; in the engine, global
		/// values feed the shaders.
		/// </summary>
		public static void SetGlobalColor(string name, Color value) { s_globals[name] = value; }
		public static void SetGlobalFloat(string name, float value) { s_globals[name] = value; }
		public static void SetGlobalTexture(string name, Texture value) { s_globals[name] = value; }
	}

	public class Material : Object
	{
		Dictionary<string, object> m_props = new Dictionary<string, object>();
		internal Renderer m_owner; // the renderer whose instance this is (see Renderer.material)

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			color = Color.white;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public void SetColor(string name, Color value) { m_props[name] = value; }
		public void SetFloat(string name, float value) { m_props[name] = value; }
		public Color GetColor(string name) { return m_props.TryGetValue(name, out var v) && v is Color c ? c : default(Color); }
		public float GetFloat(string name) { return m_props.TryGetValue(name, out var v) && v is float f ? f : 0f; }
	}
}
