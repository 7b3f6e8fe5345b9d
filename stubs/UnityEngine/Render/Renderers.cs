// Stand-in for the engine's renderer components: UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer, LineRenderer
// and UnityEngine.Rendering.ShadowCastingMode (they hold what is set; nothing is drawn).
using System;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] m_mats = { new Material((Shader)null) { name = "Default-Material" } };

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return false; } }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return m_mats.Length > 0 ? m_mats[0] : null; }
			set { if (m_mats.Length == 0) m_mats = new Material[1]; m_mats[0] = value; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_mats.Clone(); }
			set { m_mats = value != null ? (Material[])value.Clone() : new Material[0]; }
		}

		// Reading material(s) gives this renderer its own copies of the shared materials, once;
		// later reads return the same copies until other materials are assigned.
		public Material material { get { return m_mats.Length > 0 ? Own(0) : null; } }

		public Material[] materials
		{
			get { for (int i = 0; i < m_mats.Length; i++) Own(i); return (Material[])m_mats.Clone(); }
			set { sharedMaterials = value; }
		}

		Material Own(int i)
		{
			var m = m_mats[i];
			if (m != null && m.m_owner != this)
				m_mats[i] = m = new Material(m) { name = m.name + " (Instance)", m_owner = this };
			return m;
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = { Vector3.zero, new Vector3(0f, 0f, 1f) };
		Color m_startColor = Color.white, m_endColor = Color.white;
		float m_startWidth = 1f, m_endWidth = 1f;

		public void SetVertexCount(int count) { Array.Resize(ref m_positions, Math.Max(0, count)); }

		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < m_positions.Length) m_positions[index] = position;
		}

		// Like the engine: sets at most the current vertex count of points.
		public void SetPositions(Vector3[] positions)
		{
			Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
		}

		public void SetColors(Color start, Color end) { m_startColor = start; m_endColor = end; }
		public void SetWidth(float start, float end) { m_startWidth = start; m_endWidth = end; }
	}
}
