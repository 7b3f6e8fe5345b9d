using UnityEngine;
using UnityEngine.Events;

public class MetaDataPasser : MonoBehaviour
{
    [SerializeField]
    private string m_id;

    // We can store one value in this that will be given by whatever is passing this data
    // e.g. for the reflector, we get how many bounces are left and we can use this to display the reflectors properly
    private float m_data = 0;

    [SerializeField]
    private ReceiveEvent m_receiveData = new ReceiveEvent();

    public string Id
    {
        get
        {
            return m_id;
        }
    }

    /// <summary>
    /// MetaData stores the value only; SetMetaData raises the event without storing it.
    /// </summary>
    public float MetaData
    {
        set
        {
            m_data = value;
        }
        get
        {
            return m_data;
        }
    }

    public void SetMetaData(float data)
    {
        m_receiveData.Invoke(data);
    }

    [System.Serializable]
    public class ReceiveEvent : UnityEvent<float> {}
}
