/*
 * Places a HUD marker each frame at the screen position of a target transform, optionally clamped
 * so the whole rect stays on screen. It hides its two images when the target is within one world
 * unit of the player. With no target set, Update falls back to the player's own transform, which
 * makes the distance zero and keeps the images hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDPickup : MonoBehaviour
{
    private Transform m_target;

    private RectTransform m_rectTrans;

    private bool m_active;

    [SerializeField]
    private Image m_image;
    [SerializeField]
    private Image m_imageOverlay;

    [SerializeField]
    private bool m_clampToScreen = true;

    public Image ImageOverlay { get { return m_imageOverlay; } }

    public Transform Target { get { return m_target; } set { m_target = value; } }

    public bool ClampToScreen { get { return m_clampToScreen; } set { m_clampToScreen = value; } }

    void Awake()
    {
        m_rectTrans = GetComponent<RectTransform>();
    }

    internal void Activate()
    {
        m_image.enabled = true;
        m_imageOverlay.enabled = true;
    }

    internal void Deactivate()
    {
        m_image.enabled = false;
        m_imageOverlay.enabled = false;
    }

    void Update()
    {
        // Nothing is positioned until a player exists, since both the fallback target and the
        // distance check depend on it.
        if (Singleton<Game>.Instance.Player == null)
        {
            return;
        }

        if (m_target == null)
            m_target = Singleton<Game>.Instance.Player.transform;

        if (m_target != null)
        {

            Vector3 pickupDirection = m_target.position - Singleton<Game>.Instance.Player.transform.position;

            Vector3 screenPos = Singleton<Game>.Instance.Camera.Camera.WorldToScreenPoint(m_target.position);
            Vector3 finalPos = screenPos;

            if (m_clampToScreen == true)
            {
                // Clamps the centre by half the rect size. For example, a 64-wide marker on a
                // 1920-wide screen keeps x between 32 and 1888.
                finalPos.x = Mathf.Clamp(finalPos.x, 0 + m_rectTrans.sizeDelta.x * 0.5f, Screen.width - m_rectTrans.sizeDelta.x * 0.5f);
                finalPos.y = Mathf.Clamp(finalPos.y, 0 + m_rectTrans.sizeDelta.y * 0.5f, Screen.height - m_rectTrans.sizeDelta.y * 0.5f);
            }

            transform.position = finalPos;

            // Arrow is hidden when very close to pickup
            if (pickupDirection.magnitude <= 1)
            {
                m_image.enabled = false;
                m_imageOverlay.enabled = false;
            }
            else
            {
                // Activate and Deactivate toggle these same images, but this per-frame check
                // overrides them on the next Update.
                m_image.enabled = true;
                m_imageOverlay.enabled = true;

                Vector3 playerToTargetdirection = m_target.position - Singleton<Game>.Instance.Player.transform.position;

                float angleFromPlayer = Mathf.Atan2(playerToTargetdirection.z, playerToTargetdirection.x) * Mathf.Rad2Deg;
            }
        }
    }
}
