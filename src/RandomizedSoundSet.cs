/*
 * Serializable settings pairing a cue name with a 0-to-1 activation chance and a flag about
 * overlapping speech.
 */
using UnityEngine;

[System.Serializable]
public class RandomizedSoundSet 
{
    public string cueName;
    public bool canPlayWhileOthersAreTalking;
    [Range(0,1)]
    public float chanceToActivate = 0.5f;
}
