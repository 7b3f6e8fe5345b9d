// The scenes the game loads, built as their scene data would hold them: the first scene with the Game object and its prefabs, the "UI" scene and the levels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Chronos;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
	public const string First = "Startup", UI = "UI";
	public static readonly string[] Levels = { "Level1", "Level2" };

	public static void Register()
	{
		Engine.RegisterScene(First, BuildFirst);
		Engine.RegisterScene(UI, null);
		foreach (var level in Levels) Engine.RegisterScene(level, () => BuildLevel(level));
	}

	/// <summary>A manager prefab that survives scene loads, filled as the serializer would.</summary>
	static T Persist<T>(T c) where T : Component { c.gameObject.AddComponent<PersistBetweenScenes>(); Wire.Fill(c.gameObject); return c; }

	static global::Scene SceneRef(string path) => Wire.New<global::Scene>("fullPath", "Assets/Scenes/" + path + ".unity");

	/// <summary>The first scene: the Game object with its prefabs, its clocks and the device rating.</summary>
	static void BuildFirst()
	{
		var go = new GameObject("Game");
		go.AddComponent<PersistBetweenScenes>();
		var keeper = Wire.Make<Timekeeper>("Timekeeper", go.transform);
		foreach (var key in new[] { "Root", "Enemies", "Player", "EnemyReaction", "Music" })
			Wire.Set(Wire.Make<GlobalClock>(key + "Clock", keeper.transform), "_key", key, "_parentKey", key == "Root" ? null : "Root");
		var stage = Wire.New<Stage>("m_id", "1", "m_name", "Stage1", "m_scenes", Levels.Select(l => SceneRef("Levels/" + l)).ToArray());
		var act = Wire.New<Act>("m_name", "Act1", "m_stages", new List<Stage> { stage });
		var game = go.AddComponent<Game>();
		Wire.Set(game, "m_firstScene", SceneRef(UI),
			"m_missionManagerPrefab", Persist(Wire.Make<MissionManager>("MissionManager")),
			"m_socialManagerPrefab", Persist(Wire.Make<SocialManager>("SocialManager")),
			"m_eventManagerPrefab", Persist(Wire.Make<EventManager>("EventManager")),
			"m_hitEffectManagerPrefab", Persist(Wire.Make<HitEffectManager>("HitEffectManager")),
			"m_dialogManagerPrefab", Persist(Wire.Make<DialogManager>("DialogManager")),
			"m_levelManagerPrefab", Persist(Wire.Set(Wire.Make<LevelManager>("LevelManager"), "m_acts", new List<Act> { act })),
			"m_cameraPrefab", Camera(), "m_playerPrefab", Player(), "m_uiControllerPrefab", Ui(),
			"m_sharedGunSmokePrefab", Wire.Make<ParticleSystem>("SharedGunSmoke"),
			"m_deviceRating", go.AddComponent<eageramoeba.DeviceRating.DeviceRating>(), "m_qualityBands", new[] { 20f, 40f, 80f });
		Wire.Fill(go);
	}

	static GameCamera Camera()
	{
		var cam = Persist(Wire.Make<Camera>("GameCamera"));
		cam.gameObject.AddComponent<AudioLowPassFilter>();
		var gc = cam.gameObject.AddComponent<GameCamera>();
		Wire.Set(gc, "m_lowPass", cam.GetComponent<AudioLowPassFilter>());
		Wire.Fill(gc.gameObject);
		return gc;
	}

	static Player s_player;

	static Player Player()
	{
		var p = Wire.Make<Player>("Player");
		Wire.Set(p.gameObject.AddComponent<Timeline>(), "_globalClockKey", "Player");
		p.gameObject.AddComponent<Rigidbody>();
		p.gameObject.AddComponent<CapsuleCollider>();
		Wire.Fill(p.gameObject);
		Wire.Set(Wire.Get(p, "m_attacking"), "m_defaultWeaponGroup", Fists("Fists"));
		return s_player = p;
	}

	/// <summary>UIController with every screen prefab, its event system and the buttons' persistent calls.</summary>
	static UIController Ui()
	{
		var ui = Persist(Wire.Make<UIController>("UI"));
		ui.gameObject.AddComponent<EventSystem>();
		ui.gameObject.AddComponent<InControl.InControlInputModule>();
		foreach (var f in typeof(UIController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.Name.EndsWith("Prefab")))
		{
			var screen = Engine.Prefab(f.FieldType.Name);
			f.SetValue(ui, screen.AddComponent(f.FieldType));
			Wire.Fill(screen);
		}
		Wire.Fill(ui.gameObject);
		var splash = ((Component)Wire.Get(ui, "m_splashScreensPrefab")).gameObject.AddComponent<ClipEvents>();
		splash.m_times = new[] { 0.5f, 3f };
		splash.m_messages = new[] { "PlayMusic", "OnSplashComplete" };
		var s = (UIStartScreen)Wire.Get(ui, "m_startScreenPrefab");
		Buttons(s, ((GameObject)Wire.Get(s, "m_press")).AddComponent<Button>(), (UnityAction)s.OnSubmit);
		var m = (UIMainMenu)Wire.Get(ui, "m_mainMenuPrefab");
		Buttons(m, "m_newGame", (UnityAction)m.NewGame, "m_continue", (UnityAction)m.Continue, "m_levelSelect", (UnityAction)m.LevelSelect,
			"m_debugLevelSelect", (UnityAction)m.DebugLevelSelect, "m_options", (UnityAction)m.Options, "m_credits", (UnityAction)m.Credits, "m_quit", (UnityAction)m.Quit);
		var p = (UIPause)Wire.Get(ui, "m_pausePrefab");
		Buttons(p, "m_resume", (UnityAction)p.Back, "m_options", (UnityAction)p.Options, "m_quit", (UnityAction)p.Quit);
		var q = (UIPrompt)Wire.Get(ui, "m_promptPrefab");
		Buttons(q, "m_yes", (UnityAction)q.OnYes, "m_no", (UnityAction)q.OnNo);
		var mp = (UIMousePrompt)Wire.Get(ui, "m_mousePromptPrefab");
		Buttons(mp, Wire.Make<Button>("MouseLook", mp.transform), (UnityAction<bool>)mp.UseMouseLook, Wire.Make<Button>("Keyboard", mp.transform),
			(UnityAction<bool>)mp.UseMouseLook, Wire.Make<Button>("Back", mp.transform), (UnityAction)mp.Back);
		var b = (UIBeta)Wire.Get(ui, "m_betaPrefab");
		Buttons(b, Wire.Make<Button>("Back", b.transform), (UnityAction)b.Back);
		var c = (UICredits)Wire.Get(ui, "m_creditsPrefab");
		Buttons(c, Wire.Make<Button>("Back", ((GameObject)Wire.Get(c, "m_buttonBar")).transform), (UnityAction)c.Back);
		var r = (UIResults)Wire.Get(ui, "m_resultsPrefab");
		foreach (var f in new[] { "m_timeValue", "m_shadowTimeValue", "m_deathValue", "m_shadowDeathValue" })
			((Component)Wire.Get(r, f)).gameObject.AddComponent<UnityEngine.UI.Gradient>();
		((UnityEvent)Wire.Get(Wire.Get(r, "m_timeValue"), "m_onReachedTarget")).AddPersistentListener<bool>(r.TimeCountComplete, false);
		((UnityEvent)Wire.Get(Wire.Get(r, "m_deathValue"), "m_onReachedTarget")).AddPersistentListener<bool>(r.DeathCountComplete, false);
		return ui;
	}

	/// <summary>
	/// Wires buttons (a field name or a Button, then its call; a one-bool call gets true for its first button, false
	/// after) and puts them in the menu's button order.
	/// </summary>
	static void Buttons(MonoBehaviour menu, params object[] pairs)
	{
		var order = menu is UIBaseMenu ? (List<Selectable>)Wire.Get(menu, "m_buttonOrder") : new List<Selectable>();
		bool arg = true;
		for (int i = 0; i < pairs.Length; i += 2)
		{
			var button = pairs[i] as Button ?? (Button)Wire.Get(menu, (string)pairs[i]);
			if (pairs[i + 1] is UnityAction<bool> b) { button.onClick.AddPersistentListener(b, arg); arg = false; }
			else button.onClick.AddPersistentListener((UnityAction)pairs[i + 1]);
			order.Add(button);
		}
	}

	/// <summary>
	/// A level scene: its Level with an exit back to the level before (where a player coming from there appears), an
	/// exit on to the next level (none after the last: the stage's end) four units right of the start, and one enemy on
	/// a patrol route of two waypoints further back.
	/// </summary>
	static void BuildLevel(string name)
	{
		var level = new GameObject(name).AddComponent<Level>();
		int i = Array.IndexOf(Levels, name);
		if (i > 0) Exit(level, Levels[i - 1], -4f);
		Exit(level, i + 1 < Levels.Length ? Levels[i + 1] : null, 4f);
		var route = Wire.Make<PatrolRoute>("PatrolRoute", level.transform);
		Wire.Set(route, "m_waypoints", new[] { -3f, 3f }.Select(x => Place(Wire.Make<Waypoint>("Waypoint", route.transform), x, 10f)).ToArray());
		var enemy = Place(Wire.Make<Enemy>("Enemy", level.transform), -3f, 10f);
		Wire.Set(enemy.gameObject.AddComponent<Timeline>(), "_globalClockKey", "Enemies");
		enemy.gameObject.AddComponent<Rigidbody>();
		enemy.gameObject.AddComponent<CapsuleCollider>();
		var model = Wire.Make<EnemyModel>("EnemyModel");
		Wire.Fill(model.gameObject);
		model.m_aimIK.solver.transform = model.m_aimTarget;
		Wire.Set(enemy, "m_patrol", route, "m_nav", enemy.gameObject.AddComponent<NavMeshAgent>(), "m_modelPrefab", model);
		Wire.Fill(level.gameObject);
		Wire.Set(Wire.Get(enemy, "m_attacking"), "m_defaultWeaponGroup", Fists("EnemyFists"));
	}

	/// <summary>A weapon group prefab of one melee weapon, a character's default.</summary>
	static WeaponGroup Fists(string name)
	{
		var fists = Wire.Make<WeaponGroup>(name);
		Wire.Set(fists, "m_primaryWeapons", new List<WeaponBase> { Wire.Make<WeaponMelee>("Punch", fists.transform) });
		Wire.Fill(fists.gameObject);
		return fists;
	}

	static T Place<T>(T c, float x, float z) where T : Component { c.transform.position = new Vector3(x, 0f, z); return c; }

	/// <summary>An exit trigger at x leading to a level (null: the stage's end), with its spawn point at the level's middle.</summary>
	static void Exit(Level level, string to, float x)
	{
		var exit = Place(Wire.Make<ExitPoint>(to == null ? "StageExit" : "ExitTo" + to, level.transform), x, 0f);
		exit.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		Wire.Set(exit, "m_leadsTo", to == null ? new global::Scene() : SceneRef("Levels/" + to), "m_playerPrefab", s_player,
			"m_spawnPoint", Wire.Make<Transform>("Spawn", level.transform));
	}
}
