/*
 * Relays calls from a scene object to the game singleton's player, its current level's enemies and
 * the HUD, so scene events can slow time, ragdoll, force a shift, auto-move the player or kill
 * enemies.
 */
using UnityEngine;

public class PlayerHelper : MonoBehaviour
{
	public void SlowdownPlayer(float tweenTime)
	{
		// The player clock goes to 0.33 over tweenTime, and the music clock goes to 0.6 over 1.5
		// times as long: a tweenTime of 2 gives a 3 s music ramp.
		Utils.LerpPlayerClockScale(0.33f, tweenTime);

		Chronos.Timekeeper.instance.Clock("Music").LerpTimeScale(0.6f, tweenTime * 1.5f);
	}

    public void RagdollPlayer()
    {
        (Singleton<Game>.Instance.Player).RagdollPlayer();
    }

    public void ForceShift()
    {
        (Singleton<Game>.Instance.Player).ForceShift();

    
    }

    public void AutoMoveForward()
    {
        Singleton<Game>.Instance.Player.AutoMove(transform.forward);
    }

    public void AutoMoveRight()
    {
        Singleton<Game>.Instance.Player.AutoMove(transform.right);
    }

    public void AutoMoveStop()
    {
        Singleton<Game>.Instance.Player.AutoMoveStop();
    }

    public void KillAllEnemies()
    {
        foreach(Enemy e in Singleton<Game>.Instance.LevelManager.CurrentLevel.LiveEnemies)
        {
            if(e != null && !e.IsDead)
            {
                e.Kill();
            }
        }




    }

    public void EmptySlowmo()
    {
        Singleton<Game>.Instance.Player.EmptySlowmo();
        Singleton<Game>.Instance.UIController.HUD.HideShiftAndSlowmo();
    }
}
