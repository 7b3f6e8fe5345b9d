using UnityEngine;

/// <summary>
/// The voice lines of one kind of enemy, one sound set per moment; shared by the enemies that
/// reference it.
/// </summary>
public class EnemyVOXSet : MonoBehaviour
{
	/// <summary>
	/// Names a line for objects that ask an enemy to speak (AIVisible). None plays nothing.
	/// </summary>
	public enum Cue
	{
		None = 0,
		Falling,
		GlimpsePlayer,
		HearSomething,
		Hurt,
		KO,
		LosePlayer,
		Patrol,
		RelaxFromCaution,
		SeePlayer,
	}

	public RandomizedSoundSet falling = new RandomizedSoundSet();
	public RandomizedSoundSet glimpsePlayer = new RandomizedSoundSet();
	public RandomizedSoundSet hearSomething = new RandomizedSoundSet();
	public RandomizedSoundSet hurt = new RandomizedSoundSet();
	public RandomizedSoundSet KO = new RandomizedSoundSet();
	public RandomizedSoundSet losePlayer = new RandomizedSoundSet();
	public RandomizedSoundSet patrol = new RandomizedSoundSet();
	public RandomizedSoundSet relaxFromCaution = new RandomizedSoundSet();
	public RandomizedSoundSet seePlayer = new RandomizedSoundSet();

	/// <summary>
	/// Null for Cue.None.
	/// </summary>
	public RandomizedSoundSet SoundSetFromCue(Cue cue)
	{
		switch (cue)
		{
			case Cue.Falling: return falling;
			case Cue.GlimpsePlayer: return glimpsePlayer;
			case Cue.HearSomething: return hearSomething;
			case Cue.Hurt: return hurt;
			case Cue.KO: return KO;
			case Cue.LosePlayer: return losePlayer;
			case Cue.Patrol: return patrol;
			case Cue.RelaxFromCaution: return relaxFromCaution;
			case Cue.SeePlayer: return seePlayer;
			default: return null;
		}
	}
}
