// Stand-in for the engine's UnityEngine.Camera (with real projection maths), CameraEvent, and
// UnityEngine.Rendering.CommandBuffer / RenderTargetIdentifier (command buffers record nothing; nothing is drawn).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
	public class CommandBuffer
	{
		public void Clear() { }
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) { }
		public void ReleaseTemporaryRT(int nameID) { }
		public void SetRenderTarget(RenderTargetIdentifier rt) { }
		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
	}

	public struct RenderTargetIdentifier
	{
		readonly int m_nameID;
		public RenderTargetIdentifier(int nameID) { m_nameID = nameID; }
	}
}

namespace UnityEngine
{
	public enum CameraEvent { BeforeDepthTexture = 0 }

	// Looks along its transform's forward (+z); the viewport is 0..1 from bottom-left, the screen is in pixels,
	// and the z of a point is its distance in front of the camera along forward.
	public class Camera : Behaviour
	{
		readonly List<KeyValuePair<CameraEvent, CommandBuffer>> m_buffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

		public float fieldOfView { get; } = 60f;
		public bool orthographic { get; }
		public float orthographicSize { get; } = 5f;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public float aspect { get { return pixelHeight > 0 ? pixelWidth / (float)pixelHeight : 1f; } }

		// The first enabled, active camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (var c in FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) { m_buffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer)); }
		public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) { m_buffers.Remove(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer)); }

		// Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
		float HalfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 q = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hh = HalfHeight(q.z);
			if (hh == 0f) return new Vector3(0.5f, 0.5f, q.z);
			return new Vector3(0.5f + 0.5f * q.x / (hh * aspect), 0.5f + 0.5f * q.y / hh, q.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hh = HalfHeight(position.z);
			var q = new Vector3((position.x - 0.5f) * 2f * hh * aspect, (position.y - 0.5f) * 2f * hh, position.z);
			return transform.position + transform.rotation * q;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
		}
	}
}
