using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Draws its renderers into the camera's detail reveal mask, so the detail shading shows around
/// them. It is listed by its level while enabled (enemies enable it while alive).
/// </summary>
public class DetailReveal : MonoBehaviour
{
	[SerializeField, Tooltip("Drawn into the mask; this object's renderers when empty.")]
	private Renderer[] m_renderers = new Renderer[0];

	[SerializeField]
	private Material m_maskMaterial;

	private Level m_level;

	private void OnEnable()
	{
		if (m_renderers.Length == 0)
		{
			m_renderers = GetComponentsInChildren<Renderer>();
		}
		m_level = GetComponentInParent<Level>();
		var game = Singleton<Game>.InstanceNoCreate;
		if (m_level == null && game != null && game.LevelManager != null)
		{
			m_level = game.LevelManager.CurrentLevel;
		}
		if (m_level != null)
		{
			m_level.AddReveal(this);
		}
	}

	private void OnDisable()
	{
		if (m_level != null)
		{
			m_level.RemoveReveal(this);
			m_level = null;
		}
	}

	public void DrawRevealMask(ref CommandBuffer commands)
	{
		if (m_maskMaterial == null)
		{
			return;
		}
		for (int i = 0; i < m_renderers.Length; i++)
		{
			if (m_renderers[i] != null && m_renderers[i].enabled && m_renderers[i].gameObject.activeInHierarchy)
			{
				commands.DrawRenderer(m_renderers[i], m_maskMaterial);
			}
		}
	}
}
