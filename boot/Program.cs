// The start: registers the scenes, loads the first one and runs the game on the user's input lines.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	public static void Main(string[] args)
	{
		// Engine.DataPath reads GAME_DATA_PATH, or uses a folder of the user's.
		Console.WriteLine("data: " + Engine.DataPath);
		// The project's time settings: a fixed step per frame, so input read in FixedUpdate sees each press.
		Time.fixedDeltaTime = Engine.FrameStep;
		Scenes.Register();
		SceneManager.LoadScene(Scenes.First);
		Runner.Frames(Runner.FramesAfter);
		Runner.Loop(Console.In);
		if (!Engine.QuitRequested) Application.Quit();
	}
}
