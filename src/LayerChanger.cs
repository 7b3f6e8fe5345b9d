/*
 * Moves this GameObject onto the configured layer when ChangeLayer is called.
 */
using UnityEngine;

public class LayerChanger : MonoBehaviour
{

    [SerializeField]
    private SingleUnityLayer m_changeToLayer;

    public void ChangeLayer()
    {
        gameObject.layer = m_changeToLayer.LayerIndex;
    }
}
