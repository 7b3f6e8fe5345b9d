/*
 * Sets or fades the colour on all of a renderer's instance materials. It writes the main colour,
 * or the shader colour named by m_shaderValue when that is not empty. A fade first snaps to its
 * starting colour, then a coroutine blends towards the other colour over the given time using
 * Time.deltaTime.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Renderer))]
public class MaterialHelper : MonoBehaviour
{ 
	[SerializeField]
	private Color m_startColor;
	[SerializeField]
	private Color m_targetColor;
	[SerializeField]
	private string m_shaderValue = string.Empty;

	private Renderer m_renderer;

	public Color StartColor
	{
		get
		{
			return m_startColor;
		}
		set
		{
			m_startColor = value;
		}
	}

	public Color TargetColor
	{
		get
		{
			return m_targetColor;
		}
		set
		{
			m_targetColor = value;
		}
	}

	private void Awake()
	{
		m_renderer = gameObject.GetComponent<Renderer>();
	}
	
	public void FadeToTarget(float time)
	{
		SetMaterialsColor(m_startColor);
		// Returns at once, and the fade runs over the following frames.
		StartCoroutine(FadeMaterialsColorInternal(m_startColor, m_targetColor, time));
	}

	public void FadeFromTarget(float time)
	{
		SetMaterialsColor(m_targetColor);
		StartCoroutine(FadeMaterialsColorInternal(m_targetColor, m_startColor, time));
	}

	public void SetToStartColor()
	{
		SetMaterialsColor(m_startColor);
	}

	public void SetToTargetColor()
	{
		SetMaterialsColor(m_targetColor);
	}

	/// <summary>
	/// Reading Renderer.materials gives this renderer its own material instances, so other users of
	/// the shared materials are not changed.
	/// </summary>
	public void SetMaterialsColor(Color color)
	{
		Material[] sharedMats = m_renderer.sharedMaterials;
		Material[] mats = m_renderer.materials;
		
		foreach(Material mat in mats)
		{
			if(m_shaderValue == string.Empty)
			{
				mat.color = color;
			}
			else
			{
				mat.SetColor(m_shaderValue, color);
			}
		}
	}

	private IEnumerator FadeMaterialsColorInternal(Color startColor, Color targetColor, float time)
	{
		float timer = time;

		Material[] sharedMats = m_renderer.sharedMaterials;
		Material[] mats = m_renderer.materials;

		while(timer > 0)
		{
			for(int i = 0; i < mats.Length; ++i)
			{
				Material mat = mats[i];
				// Example: a time of 2 and a timer of 1.5 give a progress of 0.25. The loop stops
				// once the timer is no longer positive.
				float progress = 1 - (timer / time);

				if(m_shaderValue == string.Empty)
				{
					mat.color = Color.Lerp(startColor, targetColor, progress);
				}
				else
				{
					mat.SetColor(m_shaderValue, Color.Lerp(startColor, targetColor, progress));
				}
			}
			
			timer -= Time.deltaTime;
			
			yield return null;
		}
	}
}
