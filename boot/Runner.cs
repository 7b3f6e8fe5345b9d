// The start's frame loop: runs frames, applies the user's input lines and prints each UI state change.
using System;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Runner
{
	/// <summary>Frames run after each command.</summary>
	public static int FramesAfter = 30;
	public static TextWriter Out = Console.Out;
	static string s_state;

	public static void Frames(int n)
	{
		for (int i = 0; i < n && !Engine.QuitRequested; i++)
		{
			Engine.Frame();
			var ui = Game.InstanceNoCreate?.UIController;
			string state = ui == null ? null : ui.CurrentState.ToString();
			if (state != null && state != s_state) Out.WriteLine("state: " + (s_state = state));
		}
	}

	/// <summary>Runs lines until "quit" or the end of input.</summary>
	public static void Loop(TextReader input)
	{
		string line;
		while (!Engine.QuitRequested && (line = input.ReadLine()) != null) Run(line);
	}

	/// <summary>One command: click NAME, press CONTROL, hold CONTROL FRAMES, wait FRAMES, show NAME or PARENT/NAME (a text, or an image's texture; focus: the selected object), quit.</summary>
	public static void Run(string line)
	{
		var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith("#")) return;
		int n = w.Length > 2 ? int.Parse(w[2]) : 1;
		switch (w[0])
		{
			case "click":
				var b = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(x => x.name == w[1]);
				if (b == null) Out.WriteLine("no active button " + w[1]);
				else b.OnPointerClick(new PointerEventData(EventSystem.current));
				break;
			case "press":
			case "hold":
				var keys = w[1].Split('+'); // A+B: a chord, held together
				if (!keys.All(k => Control(k, true))) { Out.WriteLine("unknown control " + w[1]); return; }
				Frames(n);
				foreach (var k in keys) Control(k, false);
				break;
			case "wait": Frames(int.Parse(w[1])); return;
			case "show":
				if (w[1] == "focus") { var f = EventSystem.current.currentSelectedGameObject; Out.WriteLine("focus: " + (f == null ? "" : f.name)); return; }
				var t = UnityEngine.Object.FindObjectsOfType<Text>().FirstOrDefault(x => Named(x, w[1]));
				var r = UnityEngine.Object.FindObjectsOfType<RawImage>().FirstOrDefault(x => Named(x, w[1]));
				Out.WriteLine(t != null ? w[1] + ": " + t.text : r != null ? w[1] + ": " + (r.texture == null ? "" : r.texture.name) : "no active text " + w[1]);
				return;
			case "quit": Application.Quit(); return;
			default: Out.WriteLine("unknown command " + w[0]); return;
		}
		Frames(FramesAfter);
	}

	/// <summary>Whether the object has that name, or that path of names up its parents (PARENT/NAME).</summary>
	static bool Named(Component c, string path)
	{
		var t = c.transform;
		foreach (var name in path.Split('/').Reverse())
		{
			if (t == null || t.name != name) return false;
			t = t.parent;
		}
		return true;
	}

	/// <summary>Sets an InControl Key, Mouse button or InputControlType, or an engine KeyCode, by name.</summary>
	public static bool Control(string name, bool down)
	{
		if (Enum.TryParse(name, out Key k)) InputManager.SetKey(k, down);
		else if (Enum.TryParse(name, out Mouse m)) InputManager.SetMouseButton(m, down);
		else if (Enum.TryParse(name, out InputControlType c)) InputManager.ActiveDevice.SetControl(c, down ? 1f : 0f);
		else if (Enum.TryParse(name, out KeyCode kc)) Input.SetKey(kc, down);
		else return false;
		return true;
	}
}
