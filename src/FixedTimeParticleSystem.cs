/*
 * Runs a particle system by hand in fixed steps. Play restarts it from time zero and starts a
 * coroutine that advances it by one fixedDeltaTime per physics step until Stop clears the flag.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class FixedTimeParticleSystem : MonoBehaviour
{
    private ParticleSystem ps;
    private bool playing = false;
    private IEnumerator m_enum;

    private void Awake ()
    {
        ps = GetComponent<ParticleSystem> ();
    }

    public void Play()
    {
        ps.Simulate (0, true, true);

        playing = true;

        // Stops any earlier loop so that two coroutines never advance the same system.
        if(m_enum != null)
        {
            StopCoroutine(m_enum);
        }

        m_enum = EnumUpdate();

        StartCoroutine(m_enum);
    }

    public void Stop()
    {
        playing = false;
    }

    private void FixedUpdate ()
    {
    }

    private IEnumerator EnumUpdate()
    {
        while(playing)
        {
            ps.Simulate(Time.fixedDeltaTime, true, false);
            yield return new WaitForFixedUpdate();
        }
    }
}
