using UnityEngine;

/// <summary>
/// Stands in a level for a prefab: on Awake it puts a copy of the prefab in its place, lets the
/// subclass set the copy up, and removes itself.
/// </summary>
public abstract class BasePlaceHolder : MonoBehaviour
{
	[SerializeField]
	private GameObject m_prefab;

	public abstract void CustomStartup(GameObject instance);

	private void Awake()
	{
		if (m_prefab != null)
		{
			GameObject instance = Instantiate(m_prefab, transform.position, transform.rotation, transform.parent);
			instance.name = m_prefab.name;
			instance.transform.localScale = transform.localScale;
			CustomStartup(instance);
		}
		Destroy(gameObject);
	}
}
