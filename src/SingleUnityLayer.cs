using UnityEngine;

/*!
 *\brief
 *
 *Hold an Unity Layer index
 */
[System.Serializable]
public class SingleUnityLayer
{
    [SerializeField]
    int m_LayerIndex;

    /*!
     * Checks if the given value is between a Unity layer's indexes
     * if so set the m_LayeIndex on the given value otherwise don't do anything.
     */
    public void Set(int _layerIndex) {
        // Both bounds are exclusive, so layer 0 cannot be set here. Rejected values leave the
        // previous index in place.
        if (_layerIndex > 0 && _layerIndex < 32) {
            m_LayerIndex = _layerIndex;
        }
    }

    public int LayerIndex
    {
        get { return m_LayerIndex; }
    }

    public int Mask
    {
        // Layer 8 gives 256.
        get { return 1 << m_LayerIndex; }
    }

}
