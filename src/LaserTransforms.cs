/*
 * Groups a laser's transforms, particle systems and sound flag; the two sound variations are
 * runtime-only and never serialized.
 */
using UnityEngine;
using Chronos;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

[System.Serializable]
public class LaserTransforms
{
    public Transform root;
    public Transform body;
    public ParticleSystem endParticle;
    public ParticleSystem onParticle;

    public bool doSFX;
    [System.NonSerialized]
    public SoundGroupVariation humVariation;
    [System.NonSerialized]
    public SoundGroupVariation burnVariation;
}
