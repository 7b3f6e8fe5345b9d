/*
 * Runs an idle attract cycle. When the player stays still longer than m_waitTimeNeeded seconds, or
 * the UI is at the main menu while m_gameActive is true, it returns to the main menu, unloads the
 * stage and fires m_onInactive. A toggled action or player movement calls DeactivateAttract and
 * resets the timer; from the main menu, that starts a new game and fires m_onActive if attract was
 * on. m_oldPos keeps the player's position from the previous frame for the stillness check.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShowroomBuild : MonoBehaviour
{
    [SerializeField]
    private UnityEvent m_onActive;

    [SerializeField]
    private UnityEvent m_onInactive;

    private Vector3 m_oldPos;
    private bool m_gameActive = true;
    private float m_timer = 0f;

    [SerializeField]
    private float m_waitTimeNeeded = 10f;

	void Update ()
    {
        Game gameInstance = Singleton<Game>.Instance;

        if(gameInstance == null)
        {
            return;
        }

        // Returns straight away so that the same frame cannot also process a toggled action.
        if (gameInstance.UIController.CurrentState == UIController.State.MainMenu && m_gameActive)
        {
            ActivateAttract(gameInstance);
            return;
        }

        // this needs to go after the above so that the a player action doesn"t 
        // trigger a level reload and then another event is fired
        if (Singleton<PlayerOptions>.Instance.AnyActionToggled())
        {
            DeactivateAttract(gameInstance);
            m_gameActive = true;
            m_timer = 0f;
        }

        // just in case the this is still running and anything goes wrong here...
        if (gameInstance.Player == null)
        {
            return;
        }

        //prevent error
        if (gameInstance.LevelManager.CurrentLevel == null)
        {
            return;
        }

        // Movement below 0.01 units since the last frame counts as idle. With the default 10
        // seconds, ActivateAttract runs once m_timer passes 10.
        if(Vector3.Distance(gameInstance.Player.transform.position, m_oldPos) < 0.01f)
        {
            m_timer += Time.deltaTime;

            if (m_timer > m_waitTimeNeeded)
            {
                ActivateAttract(gameInstance);
            }
        }
        // player has moved, reset timer
        else
        {
            DeactivateAttract(gameInstance);
            m_gameActive = true;
            m_timer = 0f;
        }

        m_oldPos = Singleton<Game>.Instance.Player.transform.position;
    }

    void ActivateAttract(Game gameInst)
    {
        // Nothing happens during a fade. m_gameActive stays unchanged, so Update tries again on a
        // later frame.
        if (gameInst.UIController.IsFading)
        {
            return;
        }

            // From the pause menu, the stage is left loaded, but the state is still marked
            // inactive below.
            if(gameInst.UIController.CurrentState != UIController.State.MainMenu && 
               gameInst.UIController.CurrentState != UIController.State.Pause)
            {
                gameInst.UIController.SetState(UIController.State.MainMenu);
                gameInst.LevelManager.UnloadStage();
                
                gameInst.ReleasePlayer();

                // Makes sure the Chronos Timekeeper's Root clock is running after the return to
                // the menu.
                Chronos.Singleton<Chronos.Timekeeper>.instance.Clock("Root").paused = false;
            }

            m_gameActive = false;

            m_onInactive.Invoke();
    }

    void DeactivateAttract(Game gameInst)
    {
        if(gameInst.UIController.CurrentState == UIController.State.MainMenu)
        {
            gameInst.UIController.MainMenu.ShowroomNewGame();

            // m_onActive fires only when leaving the attract state, not on every toggled action at
            // the menu.
            if (!m_gameActive)
            {
                m_onActive.Invoke();
            }
        }
    }
}
