// The menus' keys as the UI scene data and the project settings hold them: Cancel and Move entries, explicit navigation, the pause menu's script order.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// The project's Script Execution Order: the pause menu runs after the default time, so in the fixed step that
	/// resumes, the player's pause check still sees the Pause state.
	/// </summary>
	static void ScriptOrder() => Engine.ExecutionOrder[typeof(UIPause)] = 100;

	/// <summary>
	/// Each menu's entries (and the prompt's Yes and No) send Cancel to their menu's OnCancel; Left/Right on the
	/// graphics options' Quality and Resolution reach their OnMove; the main menu, options and pause menu navigate
	/// by the links UpdateNavigation sets.
	/// </summary>
	static void MenuKeys(UIController ui)
	{
		foreach (var f in typeof(UIController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.EndsWith("Prefab")))
			if (f.GetValue(ui) is UIBaseMenu menu)
				foreach (var s in (List<Selectable>)Wire.Get(menu, "m_buttonOrder")) Trigger(s, EventTriggerType.Cancel).AddPersistentListener(menu.OnCancel);
		var q = (UIPrompt)Wire.Get(ui, "m_promptPrefab");
		foreach (var f in new[] { "m_yes", "m_no" }) Trigger((Component)Wire.Get(q, f), EventTriggerType.Cancel).AddPersistentListener(q.OnCancel);
		var g = (UIOptionsGraphics)Wire.Get(ui, "m_optionsGraphicsPrefab");
		foreach (var f in new[] { "m_quality", "m_resolution" })
		{
			var option = (UIOptionButton)Wire.Get(g, f);
			Trigger(option, EventTriggerType.Move).AddPersistentListener(option.OnMove);
		}
		Explicit((UIBaseMenu)Wire.Get(ui, "m_mainMenuPrefab"), (UIBaseMenu)Wire.Get(ui, "m_optionsPrefab"), (UIBaseMenu)Wire.Get(ui, "m_pausePrefab"));
	}

	/// <summary>A new entry of that event on the object's EventTrigger.</summary>
	static EventTrigger.TriggerEvent Trigger(Component c, EventTriggerType id)
	{
		var trigger = c.GetComponent<EventTrigger>() ?? c.gameObject.AddComponent<EventTrigger>();
		var entry = new EventTrigger.Entry { eventID = id };
		trigger.triggers.Add(entry);
		return entry.callback;
	}
}
