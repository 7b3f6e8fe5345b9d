/*
 * Lets a scene object borrow a pointer arrow from the HUD's arrow pool, aim it at a chosen
 * transform and hand it back. The borrowed arrow is kept in m_helper. ActivateArrow checks it, so
 * repeated calls keep a single arrow. DeactivateArrow returns the arrow and clears the reference,
 * and OnDestroy can do this automatically.
 */
using UnityEngine;

public class HUDArrowSelector : MonoBehaviour {
	[SerializeField]
	private Transform m_arrowTarget;

    [SerializeField]
    private bool m_missionArrow = true;

    [SerializeField]
    private bool m_deactivateOnDestroy = false;

    private HUDArrowHelper m_helper;


    void Start() {
        // With no configured target, the arrow points at this object itself.
        if (m_arrowTarget == null) {
            m_arrowTarget = transform;
        }
    }

    void OnDestroy() {
        if (m_deactivateOnDestroy) {
            DeactivateArrow();
        }
    }

	public void ActivateArrow()
	{
        if (m_helper != null) {
            return;
        }

        // The mission flag is passed for both arguments, so a plain arrow is requested with false
        // and false.
        m_helper = Singleton<Game>.Instance.UIController.HUD.ArrowHelper.GetFreeArrow(m_missionArrow, m_missionArrow);
        
        if (m_helper != null) {
            m_helper.Target = m_arrowTarget;
        }
	}

    //doesn"t "count" as a mission arrow
    public void ActivateArrowNoMissionReminder() {
        // Requests with the first flag false and the second true, and it does not check for an
        // arrow already held.
        m_helper = Singleton<Game>.Instance.UIController.HUD.ArrowHelper.GetFreeArrow(false, true);

        if (m_helper != null) {
            m_helper.Target = m_arrowTarget;
        }
    }

    public void DeactivateArrow() {
        if (m_helper != null) {
            // The same m_missionArrow flag is handed back, and the reference is cleared so a later
            // ActivateArrow can obtain a new arrow.
            Singleton<Game>.Instance.UIController.HUD.ArrowHelper.ReturnArrow(m_helper, m_missionArrow);
            m_helper = null;
        }
    }
}
