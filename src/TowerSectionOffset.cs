/*
 * Keeps a tower section's layout in step with its image, in edit mode as well. Whenever the rect
 * transform's size changes, it sets the aspect fitter to the sprite's width-to-height ratio. It
 * then sets the LayoutElement's preferred height to the part of the image above the sprite pivot.
 * It does nothing unless a LayoutElement, an image and an aspect fitter are all present.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class TowerSectionOffset : UIBehaviour
{
	[SerializeField] UnityEngine.UI.Image m_image;
	[SerializeField] UnityEngine.UI.AspectRatioFitter m_aspect;

	[SerializeField] Sprite m_normalSprite;
	[SerializeField] Sprite m_selectedSprite;
	[SerializeField] Sprite m_perfectSprite;
	[SerializeField] Sprite m_perfectUnselectedSprite;

	public Sprite NormalSprite
	{
		get { return m_normalSprite; }
	}

	public Sprite SelectedSprite
	{
		get { return m_selectedSprite; }
	}

	public Sprite PerfectSprite
	{
		get { return m_perfectSprite; }
	}

	public Sprite PerfectUnselectedSprite
	{
		get { return m_perfectUnselectedSprite; }
	}

	protected override void OnRectTransformDimensionsChange()
	{
		UpdateLayout();

		base.OnRectTransformDimensionsChange();
	}

	private void UpdateLayout()
	{
        LayoutElement element = gameObject.GetComponent<LayoutElement>();
        if (element == null)
        {
            return;
        }

		if (m_image == null)
		{
			return;
		}	

		if (m_aspect == null)
		{
			return;
		}	

        m_aspect.aspectRatio = m_image.sprite.rect.width / m_image.sprite.rect.height;

        bool b = element.ignoreLayout;
        element.ignoreLayout = false;
        // Example: a sprite 200 tall with its pivot at 50 keeps 1 - 50/200 = 0.75, so an image 400
        // tall prefers a height of 300.
        element.preferredHeight = m_image.rectTransform.sizeDelta.y * (1.0f - m_image.sprite.pivot.y / m_image.sprite.rect.height);
	}
}
