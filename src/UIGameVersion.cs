/*
 * Writes the SaveManager.SaveVersion() string into the assigned UI Text label each time this
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIGameVersion : MonoBehaviour
{
    [SerializeField] private Text m_label;

    private void OnEnable()
    {
        m_label.text = SaveManager.SaveVersion();
    }
}
