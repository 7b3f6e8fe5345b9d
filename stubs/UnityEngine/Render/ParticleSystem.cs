// Stand-in for the engine's UnityEngine.ParticleSystem (+ShapeModule) and ParticleSystemShapeType: settings and the
// playing state are held; no particles are ever made.
using System;

namespace UnityEngine
{
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

	public class ParticleSystem : Component
	{
		bool m_playing;
		ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
		Mesh m_shapeMesh;
		MeshRenderer m_shapeMeshRenderer;
		SkinnedMeshRenderer m_shapeSkinnedMeshRenderer;

		public bool isPlaying { get { return m_playing && gameObject.activeInHierarchy; } }
		public bool loop { get; set; } = true;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public void Play(bool withChildren = true) { Each(withChildren, p => p.m_playing = true); }
		public void Stop(bool withChildren = true) { Each(withChildren, p => p.m_playing = false); }
		public void Clear(bool withChildren = true) { } // there are never live particles to clear
		// Simulating leaves the systems paused at the simulated time, as the engine does.
		public void Simulate(float t, bool withChildren, bool restart) { Each(withChildren, p => p.m_playing = false); }

		void Each(bool withChildren, Action<ParticleSystem> act)
		{
			act(this);
			if (withChildren)
				foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) act(p);
		}

		// A view onto its system: writing through a copy changes the system.
		public struct ShapeModule
		{
			readonly ParticleSystem m_system;
			internal ShapeModule(ParticleSystem system) { m_system = system; }

			public ParticleSystemShapeType shapeType { get { return m_system.m_shapeType; } }
			public Mesh mesh { get { return m_system.m_shapeMesh; } set { m_system.m_shapeMesh = value; } }
			public MeshRenderer meshRenderer { get { return m_system.m_shapeMeshRenderer; } set { m_system.m_shapeMeshRenderer = value; } }
			public SkinnedMeshRenderer skinnedMeshRenderer { get { return m_system.m_shapeSkinnedMeshRenderer; } set { m_system.m_shapeSkinnedMeshRenderer = value; } }
		}
	}
}
