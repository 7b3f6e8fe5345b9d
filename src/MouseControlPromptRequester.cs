/*
 * Sets the MouseModeSet flag on the PlayerOptions singleton to true when RequestMouseControlPrompt
 * is called.
 */
using UnityEngine;

public class MouseControlPromptRequester : MonoBehaviour
{
    public void RequestMouseControlPrompt()
    {
        Singleton<PlayerOptions>.Instance.MouseModeSet = true;
    }
}
