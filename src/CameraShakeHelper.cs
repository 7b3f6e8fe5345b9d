/*
 * Passes a shake request to the game camera with the configured amplitude range and duration, plus
 * a rumble value rolled inside m_rumble.
 */
using UnityEngine;

public class CameraShakeHelper : MonoBehaviour
{
    [SerializeField]
    private RandomRange m_shake = new RandomRange(0,0.075f);
    [SerializeField]
    private RandomRange m_rumble = new RandomRange(0.1f,0.2f);
    [SerializeField]
    private float m_time = 0.1f;

    public void Shake()
    {
        // A Min of zero, which is the default, makes Shake do nothing.
        if (m_shake.Min > 0.0f)
        {
            Singleton<Game>.Instance.Camera.Shake(m_shake.Min, m_shake.Max, m_time, Random.Range(m_rumble.Min, m_rumble.Max));
        }
    }
}
