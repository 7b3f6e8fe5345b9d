/*
 * Builds a debug menu with one row per act and one button per stage, links the buttons for
 * controller navigation, and starts the chosen stage. OnLoadComplete calls FillMenuButtons, which
 * recreates the rows from m_actPrefab and labels them from the LevelManager. It also wires cancel
 * and click handlers and explicit up, down, left and right links, then selects the last played
 * stage. Update keeps the scroll view on the row holding the current selection, and OnPlay turns
 * that selection back into act and stage indexes before loading. Both content sizing and centering
 * use a fixed row height of 80 units.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class UIDebugLevelSelect : UIBaseMenu {

    [SerializeField]
    GameObject      m_actPrefab;
    [SerializeField]
    ScrollRect      m_scrollRect;
    [SerializeField]
    Selectable      m_back;

    /// <summary>
    /// Rows are stored in creation order, so a row's index equals its act index; navigation, Update
    /// and OnPlay all rely on this.
    /// </summary>
    List<GameObject> m_acts = new List<GameObject>();



    protected override void OnEnable()
    {
        base.OnEnable();
        if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
        {
            return;
        }

		// Coming from gameplay or pause, the fade overlay goes from 1 to 0 to reveal the menu.
		if (Game.Instance.UIController.PreviousState == UIController.State.InGame || Game.Instance.UIController.PreviousState == UIController.State.Pause)
			Game.Instance.UIController.FadeTo(1.0f, 0.0f, 0.25f, OnFadeInComplete);

    }
    void OnFadeInComplete()
    {
    }

     
	protected override void OnLoadComplete()
	{
		base.OnLoadComplete();
        // Same guard as OnEnable: without a loaded Game there is no LevelManager to read acts
        // from.
        if (Game.InstanceNoCreate == null || !Game.Instance.IsLoaded)
        {
            return;
        }

        FillMenuButtons();
	}

    void FillMenuButtons()
    {
        // Allows one 80-unit row more than the act count, e.g. 5 acts give 6 * 80 = 480 units;
        // CenterToItem divides by this height.
        m_scrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((Game.Instance.LevelManager.ActCount + 1) * 80.0f));
        // Destroy is deferred to the end of the frame, so childCount stays fixed while this loop
        // walks the old rows by index.
        for (int i = 0; i < m_scrollRect.content.childCount; ++i)
        {
            Transform child = m_scrollRect.content.GetChild(i);
            GameObject.Destroy(child.gameObject);
        }
        m_acts.Clear();
        m_buttonOrder.Clear();

        for (int i = 0; i < Game.Instance.LevelManager.ActCount; ++i)
        {
            GameObject act = Utils.CreateFromPrefab(m_actPrefab, "Act" + i);
            act.transform.SetParent(m_scrollRect.content);
            // SetParent keeps world position by default and can change the local scale, so the
            // scale is reset to 1 here.
            act.transform.localScale = new Vector3(1, 1, 1);
            m_acts.Add(act);
        }
        // Forces the layout to place the new rows now, so their positions are known before
        // navigation and centering run in the same frame.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_scrollRect.content);

        Selectable prev = null;
        Selectable prevDown = null;
        Selectable bckSel = null;
        GameObject bckObj = null;

        // Cleared so that the first interactable button of this build becomes the default
        // selection.
        m_firstInteractable = null;


        for (int z = 0; z < m_acts.Count; z++)
        {
            if (m_acts[z].activeSelf == false)
            {
                continue;
            }

            // Title
            GameObject titleObj = m_acts[z].transform.Find("Title").gameObject;
            if (titleObj != null)
            {
                UnityEngine.UI.Text txt = titleObj.GetComponent<Text>();
                if (txt != null)
                {
                    // Split camel-case names into words.
                    char prevChar = '\n';
                    // A space is inserted before any char that ToUpper leaves unchanged (capitals,
                    // digits) when the previous char is one that ToLower leaves unchanged and is
                    // not a space. Starting from the newline, 'BossRush2' becomes ' Boss Rush 2'.
                    char[] charArr = Game.Instance.LevelManager.GetAct(z).Name.ToCharArray();
                    string newName = string.Empty;
                    foreach (char c in charArr)
                    {
                        if (char.ToUpper(c) == c && char.ToLower(prevChar) == prevChar && prevChar != ' ')
                        {
                            newName += ' ';
                        }
                        newName += c;
                        prevChar = c;
                    }
                    txt.text = newName;
                }
            }



            GameObject actObj = m_acts[z];
            bckSel = actObj.GetComponentInChildren<Selectable>();
            bckObj = actObj;
            
            if (z > 0)
            {
                // For rows after the first, prev holds a selectable from the row above and mostly
                // marks that an upward link should be made.
                prev = m_acts[z - 1].GetComponentInChildren<Selectable>();
            }
            if (z < m_acts.Count - 1)
            {
                // An inactive next row leaves prevDown null, so no downward link points into it.
                if (m_acts[z + 1].activeSelf == false)
                {
                    prevDown = null;
                }
                else
                {
                    prevDown = m_acts[z + 1].GetComponentInChildren<Selectable>();
                }
            }
            else
            {
                prevDown = null;
            }


            // Buttons map to stages by position: button i is stage i of act z, and buttons beyond
            // the act's StageCount are labeled as ' ------ ' placeholders.
            Selectable[] sels = actObj.GetComponentsInChildren<Selectable>();
            for (int i = 0; i < sels.Length; ++i)
            {
                Selectable sel = sels[i];
                Selectable prevLeft = null;
                Selectable prevRight = null;

                if (i > 0)
                {
                    prevLeft = sels[i - 1];
                }
                if (i < sels.Length - 1)
                {
                    prevRight = sels[i + 1];
                }
                else
                {
                    prevRight = null;
                }

                // If any of the items in the menu is interactable we'll select the first item in the scroll menu.
                if (m_firstInteractable == null && sel.interactable)
                {
                    m_firstInteractable = sel;
                }

                // m_buttonOrder collects each button once, in row-then-column order.
                if (!m_buttonOrder.Contains(sel))
                {
                    m_buttonOrder.Add(sel);
                }
                UnityEngine.UI.Text txt = sel.GetComponentInChildren<Text>();
                if (txt != null)
                {
                    if (z >= Game.Instance.LevelManager.ActCount)
                    {
                        txt.text = " ------ ";
                    }
                    else if (i >= Game.Instance.LevelManager.GetAct(z).StageCount)
                    {
                        txt.text = " ------ ";
                    }
                    else
                    {
                        // Split camel-case names into words.
                        char prevChar = '\n';
                        char[] charArr = Game.Instance.LevelManager.GetAct(z).GetStage(i).DebugName.ToCharArray();
                        string newName = string.Empty;
                        foreach (char c in charArr)
                        {
                            if (char.ToUpper(c) == c && char.ToLower(prevChar) == prevChar && prevChar != ' ')
                            {
                                newName += ' ';
                            }
                            newName += c;
                            prevChar = c;
                        }
                        txt.text = newName;
                    }
                }



                // Each button's EventTrigger gets a Cancel entry, so pressing back while a stage
                // button has focus returns to the main menu.
                EventTrigger e = sel.GetComponent<EventTrigger>();
                if (e != null)
                {
                    EventTrigger.Entry entry2 = new EventTrigger.Entry();
                    entry2.eventID = UnityEngine.EventSystems.EventTriggerType.Cancel;
                    entry2.callback.AddListener(BackInternal);
                    e.triggers.Add(entry2);
                }

                Button btn = sel.GetComponent<Button>();
                if (btn != null)
                {
                    // Every button gets the same OnPlay handler, which works out the stage from
                    // the current selection rather than from the button itself.
                    btn.onClick.AddListener(OnPlay);
                }

                


                Navigation nav = sel.navigation;

                // Right and left should only perform menu-arrow actions.
                nav.selectOnLeft = prevLeft;
                nav.selectOnRight = prevRight;
                nav.selectOnUp = prev;
                if (prev != null)
                {
                    // Up and down link to the button at the same column index in the neighbouring
                    // row, so adjacent rows need at least as many selectables as this row has
                    // columns.
                    nav.selectOnUp = m_acts[z - 1].GetComponentsInChildren<Selectable>()[i];
                }
                nav.selectOnDown = prevDown;
                if (prevDown != null && prevDown != m_back)
                {
                    nav.selectOnDown = m_acts[z + 1].GetComponentsInChildren<Selectable>()[i];
                }
                sel.navigation = nav;

                
            }
        }

        Navigation nav2 = m_back.navigation;
        // The back button gets no upward link.
        nav2.selectOnUp = null;
        m_back.navigation = nav2;

        // A second pass runs after all links exist and focuses the button for PreviousActIndex and
        // PreviousStageIndex; non-interactable buttons, placeholders and rows beyond ActCount are
        // skipped.
        for (int i2 = 0; i2 < m_acts.Count; ++i2)
        {
            if (m_acts[i2].activeSelf == false)
            {
                continue;
            }
            GameObject actObj = m_acts[i2];





            Selectable[] sels = actObj.GetComponentsInChildren<Selectable>();
            for (int i = 0; i < sels.Length; ++i)
            {
                Selectable sel = sels[i];
                
                if (!sel.interactable)
                {
                    continue;
                }
                if (i2 >= Game.Instance.LevelManager.ActCount)
                {
                    continue;
                }
                if (i >= Game.Instance.LevelManager.GetAct(i2).StageCount)
                {
                    continue;
                }

                // Select if current stage and level
                if (i2 == Game.Instance.LevelManager.PreviousActIndex && i == Game.Instance.LevelManager.PreviousStageIndex)
                {
                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(sel.gameObject);
                }
            }


            
        }
        // Runs the centering once right away, so the view moves to the newly selected stage
        // without waiting a frame.
        Update();
        
    }

    protected override void Update()
    {
        base.Update();

        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            return;
        }

        Selectable curSel = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();
        if (curSel != null)
        {
            // A stage button that sits directly under a row is swapped for that row, so the scroll
            // centers on the whole act rather than the button.
            RectTransform objActual = curSel.GetComponent<RectTransform>();
            for (int i = 0; i < m_acts.Count; ++i)
            {
                if (objActual.parent == m_acts[i].transform)
                {
                    objActual = m_acts[i].GetComponent<RectTransform>();
                    break;
                }
            }

            if (objActual != null)
            {
                CenterToItem(objActual);
            }
        }
    }

    public void CenterToItem(RectTransform obj)
    {
        
        // Converts the row's sibling index to a fraction of the content height and flips it, since
        // 1 is the top; e.g. index 2 in 480 units gives 160 / 480 = 0.333, so the position is
        // 0.667.
        float pos = ((obj.transform.GetSiblingIndex() * 80.0f) / m_scrollRect.content.sizeDelta.y);
        pos = Mathf.Clamp01(1.0f - pos);

        m_scrollRect.verticalNormalizedPosition = pos;

    }


    private void OnPlayInternal(UnityEngine.EventSystems.BaseEventData evt)
    {
        OnPlay();
    }
    public void OnPlay()
    {
        // The act and stage are recovered by finding the selected object among the rows' buttons:
        // the row index i is the act and the button index z is the stage.
        Selectable curSel = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>();

        for (int i = 0; i < m_acts.Count; ++i)
        {
            if (m_acts[i].activeSelf == false)
            {
                continue;
            }
            GameObject actObj = m_acts[i];
            Selectable[] sels = actObj.GetComponentsInChildren<Selectable>();
            for (int z = 0; z < sels.Length; ++z)
            {
                Selectable sel = sels[z];

                // Select if manual button press.
                if (curSel == sel)
                {
                    if (i >= Game.Instance.LevelManager.ActCount)
                    {
                        return;
                    }
                    // Placeholder buttons past the act's stage count do nothing.
                    if (z >= Game.Instance.LevelManager.GetAct(i).StageCount)
                    {
                        return;
                    }

                    // Order here: flag the debug entry, switch the UI to gameplay, load act i,
                    // then load stage z.
                    Game.Instance.DebugLevelEntry = true;
                    Game.Instance.UIController.SetState(UIController.State.InGame);
                    Game.Instance.LevelManager.LoadAct(i);
                    Game.Instance.LevelManager.LoadStage(z, 0);
                }
            }
        }
    }

    private void BackInternal(UnityEngine.EventSystems.BaseEventData evt)
    {
        Back();
    }

    public void Back()
    {
        Game.Instance.UIController.SetState(UIController.State.MainMenu);
    }
	/// <summary>
	/// Cancel returns to the main menu whatever the previous state was.
	/// </summary>
	public override void OnCancel()
	{
        base.OnCancel();
        Back();
	}
}
