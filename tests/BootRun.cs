using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Starts the game as boot/ does, in a fresh engine, with its data in a folder of its own (kept across
/// Restart, as a second run of the program finds the first run's save), and runs input lines through boot's Runner.
/// </summary>
public class BootRun
{
    public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    public readonly StringWriter Output = new StringWriter();
    /// <summary>What the game and the services log (Debug.Log), which the start prints among the output.</summary>
    public readonly StringWriter Log = new StringWriter();

    public BootRun()
    {
        Start();
    }

    public void Start()
    {
        Engine.Reset();
        typeof(SaveManager).GetField("OnFirstRun", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        typeof(Runner).GetField("s_state", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        // The statics a new process starts without: the Steam manager, the social platform and the reset flag.
        Type steam = typeof(Game).Assembly.GetType("SteamManager");
        steam.GetField("s_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        steam.GetField("s_EverInialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        typeof(SocialManager).GetProperty("HasResetAchievements").SetValue(null, false);
        Social.Active = null;
        Engine.DataPath = DataPath;
        Runner.Out = Output;
        Console.SetOut(Log);
        Time.fixedDeltaTime = Engine.FrameStep;
        Scenes.Register();
        SceneManager.LoadScene(Scenes.First);
        Runner.Frames(Runner.FramesAfter);
    }

    /// <summary>Quits as the player would, then starts the program again on the same data.</summary>
    public void Restart()
    {
        Application.Quit();
        Start();
    }

    public BootRun Run(params string[] lines)
    {
        foreach (string line in lines)
        {
            Runner.Run(line);
        }
        return this;
    }

    /// <summary>Runs one of boot's input files, as `dotnet run --project boot &lt; FILE` does.</summary>
    public BootRun RunFile(string file)
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "boot", file)))
        {
            dir = Path.GetDirectoryName(dir);
        }
        Runner.Loop(new StringReader(File.ReadAllText(Path.Combine(dir, "boot", file))));
        return this;
    }

    public UIController.State State
    {
        get { return Game.Instance.UIController.CurrentState; }
    }
}
