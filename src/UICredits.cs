/*
 * Builds a scrolling credits roll from localized strings and moves it upward until the last entry
 * has passed, then leaves the screen. OnEnable clears old entries, reads the entry count and each
 * line, sizes the holder and hides the roll. OnLoadComplete positions the roll and makes it
 * visible, and Update drives the scroll and checks for the end. The exit depends on PreviousState:
 * from InGame the screen fades to the Results state and cancel is ignored, otherwise it returns to
 * the main menu.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;
using DarkTonic.MasterAudio;

public class UICredits : UIBaseMenu {

    [SerializeField]
    UnityEngine.UI.Text m_title;
    [SerializeField]
    UICreditEntry m_creditEntryPrefab;
    [SerializeField]
    UICreditEntry m_creditHeaderPrefab;
    [SerializeField]
    UIScrollRectExt m_scrollRect;
    [SerializeField]
    RectTransform m_creditsHolder;
    [SerializeField]
    GameObject m_buttonBar;
    [SerializeField]
    float m_scrollSpeed = 100.0f;
    [SerializeField]
    CanvasGroup m_scrollGroup;
    bool m_dragging;
    [SerializeField]
    float m_entryHeight = 100.0f;



    protected override void OnEnable()
    {
        base.OnEnable();
        if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
        {
            return;
        }
        
        foreach (Transform t in m_creditsHolder)
        {
            GameObject.Destroy(t.gameObject);
        }
        m_scrollRect.normalizedPosition = new Vector2(1, 1);
        m_dragging = false;

        // CreditCount must localize to a plain integer, since int.Parse throws otherwise; the
        // lines are then read from keys Credit0 up to Credit(count - 1).
        string val = ScriptLocalization.Get("CreditCount");
        int count = int.Parse(val);

        if (Game.Instance.UIController.PreviousState == UIController.State.InGame)
        {
            m_title.gameObject.SetActive(false);
            m_buttonBar.SetActive(false);
            m_scrollRect.CanDrag = false;
        }
        else
        {
            m_title.gameObject.SetActive(true);
            m_buttonBar.SetActive(true);
            m_scrollRect.CanDrag = false;
        }

        // Kept invisible until OnLoadComplete, so the rebuilt list is not seen before it is
        // positioned.
        m_scrollGroup.alpha = 0.0f;
        // The height is one slot per entry plus one viewport of padding, e.g. 40 entries at 100
        // with a 600-unit viewport gives 40 * 100 + 600 = 4600.
        m_creditsHolder.sizeDelta = new Vector2(m_creditsHolder.sizeDelta.x, count * m_entryHeight + m_scrollRect.viewport.rect.height);

        for (int i = 0; i < count; ++i)
        {   
            string key = "Credit" + i;
            string v= ScriptLocalization.Get(key);

            // A line containing [h] or [H] anywhere is built from the header prefab instead of the
            // entry prefab, and the marker is stripped from the displayed text.
            bool header = v.Contains("[h]") || v.Contains("[H]");
            v = v.Replace("[h]", string.Empty);
            v = v.Replace("[H]", string.Empty);


            if (header)
            {
                UICreditEntry entry = Utils.CreateFromPrefab(m_creditHeaderPrefab, "Credit" + i);
                entry.transform.SetParent(m_creditsHolder, false);
                entry.Name = v;
            }
            else
            {
                UICreditEntry entry = Utils.CreateFromPrefab(m_creditEntryPrefab, "Credit" + i);
                entry.transform.SetParent(m_creditsHolder, false);
                entry.Name = v;
            }
        }

        // A y above 1 pushes the content below its top-aligned position, so the roll starts low;
        // with the numbers above it is 1 + (600 + 300) / 4600, about 1.196.
        m_scrollRect.normalizedPosition = new Vector2(1, 1 + (m_scrollRect.viewport.rect.height + m_entryHeight * 3) / m_creditsHolder.sizeDelta.y);
    }

    protected override void OnLoadComplete()
    {
        base.OnLoadComplete();

        m_scrollRect.normalizedPosition = new Vector2(1, 1 + (m_scrollRect.viewport.rect.height + m_entryHeight * 3) / m_creditsHolder.sizeDelta.y);
        m_scrollGroup.alpha = 1.0f;
    }

    protected override void Update()
    {
        base.Update();

        if (Game.Instance.UIController.IsFading)
        {
            return;
        }
        // Setting a positive vertical velocity every frame moves the content upward at
        // m_scrollSpeed and replaces any drag or inertia.
        m_scrollRect.velocity = new Vector2(0.0f, m_scrollSpeed);

        // The roll ends once the position passes one viewport plus one entry beyond the bottom,
        // e.g. -(600 + 100) / 4600, about -0.152.
        if (m_scrollRect.normalizedPosition.y <= -((m_scrollRect.viewport.rect.height + m_entryHeight) / m_creditsHolder.sizeDelta.y))
        {
            if (Game.Instance.UIController.PreviousState == UIController.State.InGame)
            {
                // Fades out, and FadeComplete then switches to Results and fades back in; while
                // IsFading is set, the check at the top of Update skips this block.
                Game.Instance.UIController.FadeTo(0.0f, 1.0f, 0.25f, FadeComplete);
            }
            else
            {
                Back();
            }
        }
    }



    public void OnBeginDrag()
    {
        if (Game.Instance.UIController.PreviousState != UIController.State.InGame)
        {
            m_dragging = true;
        }
    }

    public void OnEndDrag()
    {
        m_dragging = false;
    }




    public void Back()
    {
        MasterAudio.PlaySound(Game.Instance.UIController.SFXCancel);

        if (Game.Instance.UIController.PreviousState != UIController.State.InGame)
        {
            Game.Instance.UIController.SetState(UIController.State.MainMenu);
        }
    }
    /// <summary>
    /// Cancel only acts when the credits were opened outside gameplay; after a game the roll has to
    /// reach its end on its own.
    /// </summary>
    public override void OnCancel()
    {
        if (Game.Instance.UIController.PreviousState != UIController.State.InGame)
        {
            base.OnCancel();
            Back();
        }
    }
    void FadeComplete()
	{
		Game.Instance.UIController.SetState(UIController.State.Results);
		Game.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f);
	}

    public override void OnSubmit(UnityEngine.EventSystems.BaseEventData data)
    {
        
    }
}
