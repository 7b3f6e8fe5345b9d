/*
 * Plays the configured MasterAudio sound group fire-and-forget, either at this transform or at a
 * given world position.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SoundTriggerable : MonoBehaviour
{
    [SoundGroup]
    [SerializeField] string m_cue;

    public void Play()
    {
        MasterAudio.PlaySound3DAtTransformAndForget(m_cue, this.transform);
    }

    public void Play(Vector3 position)
    {
        MasterAudio.PlaySound3DAtVector3AndForget(m_cue, position);
    }
}
