/*
 * Exposes a credits entry's displayed name as one UI Text's string.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class UICreditEntry : MonoBehaviour 
{
	public string Name { get { return m_name.text; } set { m_name.text = value; } }

    [SerializeField]
    private Text m_name = null;
}
