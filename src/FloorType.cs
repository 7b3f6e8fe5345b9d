using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Put on a floor to give the footsteps heard on it.
/// </summary>
public class FloorType : MonoBehaviour
{
	[SoundGroup]
	[SerializeField]
	private string m_footstepSound;

	public string FootstepSound { get { return m_footstepSound; } }
}
