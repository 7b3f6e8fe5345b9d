/*
 * Moves this object to its parent's last child slot, then m_offset places earlier.
 */
using UnityEngine;

public class UIBringToFront : MonoBehaviour 
{
	[SerializeField]
	private int m_offset;

	public void BringToFront()
	{
		transform.SetAsLastSibling();
		transform.SetSiblingIndex(transform.GetSiblingIndex() - m_offset);
	}
}
