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

public static partial class Scenes
{
	public const string First = "Startup", UI = "UI";
	public static readonly string[] Levels = { "Level1", "Level2" };

	public static void Register()
	{
		Icons();
		ScriptOrder();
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
		foreach (var key in new[] { "Root", "Enemies", "DeadEnemies", "Player", "EnemyReaction", "Music" })
			Wire.Set(Wire.Make<GlobalClock>(key + "Clock", keeper.transform), "_key", key, "_parentKey", key == "Root" ? null : "Root");
		var stage = Wire.New<Stage>("m_id", "1", "m_name", "Stage1", "m_scenes", Levels.Select(l => SceneRef("Levels/" + l)).ToArray());
		var act = Wire.New<Act>("m_name", "Act1", "m_stages", new List<Stage> { stage });
		var game = go.AddComponent<Game>();
		Wire.Set(game, "m_firstScene", SceneRef(UI),
			"m_missionManagerPrefab", Missions(stage),
			"m_socialManagerPrefab", Persist(Wire.Make<SocialManager>("SocialManager")),
			"m_eventManagerPrefab", Persist(Wire.Make<EventManager>("EventManager")),
			"m_hitEffectManagerPrefab", Persist(Wire.Make<HitEffectManager>("HitEffectManager")),
			"m_dialogManagerPrefab", Dialogs(),
			"m_levelManagerPrefab", Persist(Wire.Set(Wire.Make<LevelManager>("LevelManager"), "m_acts", new List<Act> { act })),
			"m_cameraPrefab", Camera(), "m_playerPrefab", Player(), "m_uiControllerPrefab", Ui(),
			"m_sharedGunSmokePrefab", Wire.Make<ParticleSystem>("SharedGunSmoke"),
			"m_deviceRating", go.AddComponent<eageramoeba.DeviceRating.DeviceRating>(), "m_qualityBands", new[] { 20f, 40f, 80f });
		Wire.Fill(go);
		QueryTextAndAchievement(game);
	}

	/// <summary>
	/// The saves' scene data: a query text on the HUD (stage name, a stage's completion and score, and a query short of
	/// tokens), one achievement on the SocialManager (the first stage completed) and its debug reset button.
	/// </summary>
	static void QueryTextAndAchievement(Game game)
	{
		var hud = (Component)Wire.Get(Wire.Get(game, "m_uiControllerPrefab"), "m_hudPrefab");
		var text = Wire.Make<Text>("StageInfo", hud.transform);
		Wire.Set(text.gameObject.AddComponent<UIParseText>(), "m_text", text, "m_format", "{0} | done {1} | score {2} | {3}", "m_update", true, "m_parse",
			new[] { "LevelManager StageName", "LevelManager StageComplete Act1 Stage1", "LevelManager Score Act1 Stage1", "LevelManager Score Act1" });
		var social = (SocialManager)Wire.Get(game, "m_socialManagerPrefab");
		var ach = new Achievement { m_id = "ACH_STAGE1" };
		ach.m_progress.m_parameter = "LevelManager StageComplete Act1 Stage1";
		Wire.Set(social, "m_achievements", new[] { ach });
		Wire.Make<Button>("ResetAchievements", social.transform).onClick.AddPersistentListener(social.ResetAchievements);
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
		PlayerHitBoxes(p);
		PlayerBonesAndBat(p);
		PlayerTargetAndNoise(p);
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
		Menus(ui);
		MenuKeys(ui);
		HudMissionsAndDialogTexts(ui);
		AnimatorClips(ui);
		Showroom(ui);
		return ui;
	}

	/// <summary>The option screens' buttons, sliders, toggles and key rows, and the credits' entries, as the UI scene holds them.</summary>
	static void Menus(UIController ui)
	{
		var o = (UIOptions)Wire.Get(ui, "m_optionsPrefab");
		Buttons(o, "m_input", (UnityAction)o.Input, "m_audio", (UnityAction)o.Audio, "m_graphics", (UnityAction)o.Graphics, "m_language", (UnityAction)o.Language, "m_back", (UnityAction)o.Back);
		var a = (UIOptionsAudio)Wire.Get(ui, "m_optionsAudioPrefab");
		Slide(a, "m_sfxVolume", (UnityAction<float>)a.SFXChanged, "m_musicVolume", (UnityAction<float>)a.MusicChanged, "m_voVolume", (UnityAction<float>)a.VOChanged);
		Buttons(a, Wire.Make<Button>("Back", a.transform), (UnityAction)a.Back);
		var g = (UIOptionsGraphics)Wire.Get(ui, "m_optionsGraphicsPrefab");
		var quality = (UIOptionButton)Wire.Get(g, "m_quality");
		var res = (UIOptionButton)Wire.Get(g, "m_resolution");
		var windowed = (Toggle)Wire.Get(g, "m_windowed");
		Buttons(g, quality.gameObject.AddComponent<Button>(), (UnityAction)(quality.ToggleOption), res.gameObject.AddComponent<Button>(), (UnityAction)res.ToggleOption);
		((List<Selectable>)Wire.Get(g, "m_buttonOrder")).Add(windowed);
		Buttons(g, Wire.Make<Button>("Apply", g.transform), (UnityAction)g.Apply, Wire.Make<Button>("Back", g.transform), (UnityAction)g.Back);
		var l = (UIOptionsLanguage)Wire.Get(ui, "m_optionsLanguagePrefab");
		foreach (var lang in new UnityAction[] { l.English, l.French, l.Italian, l.German, l.Spanish, l.Back }) Buttons(l, Wire.Make<Button>(lang.Method.Name, l.transform), lang);
		var c = (UICredits)Wire.Get(ui, "m_creditsPrefab");
		Wire.Set(c, "m_creditEntryPrefab", Entry("CreditEntry"), "m_creditHeaderPrefab", Entry("CreditHeader"), "m_creditsHolder", ((ScrollRect)Wire.Get(c, "m_scrollRect")).content);
		var i = (UIOptionsInput)Wire.Get(ui, "m_optionsInputPrefab");
		var rows = new[] { PlayerOptions.Action.Attack, PlayerOptions.Action.Shift, PlayerOptions.Action.Interact }.Select(act => KeyRow(i, act)).ToArray();
		Wire.Set(i, "m_keys", rows);
		foreach (var row in rows) Buttons(i, row.gameObject.AddComponent<Button>(), (UnityAction)row.StartBind);
		Slide(i, "m_deadzoneSlider", (UnityAction<float>)i.DeadzoneChanged);
		var vibrate = (Toggle)Wire.Get(i, "m_vibrateToggle");
		vibrate.onValueChanged.AddPersistentListener((UnityAction<bool>)i.VibrateChanged);
		((List<Selectable>)Wire.Get(i, "m_buttonOrder")).Add(vibrate);
		Buttons(i, Wire.Make<Button>("Defaults", i.transform), (UnityAction)i.ResetControls, Wire.Make<Button>("Back", i.transform), (UnityAction)i.Back);
		Explicit(a, g, l, i);
		// The controller icon sheets PlayerOptions loads (GetButtonIcon indexes them up to 34).
		foreach (var sheet in new[] { "xbox icons", "ps4 icons" })
			for (int n = 0; n < 35; n++) Engine.RegisterResource(sheet + "/" + n, new Sprite { name = sheet + n });
	}

	/// <summary>A key binding row: the action's two keyboard/mouse and two controller bindings, each icon in a layout element.</summary>
	static UIKeyBind KeyRow(UIOptionsInput menu, PlayerOptions.Action act)
	{
		var row = Wire.Set(Wire.Make<UIKeyBind>("Bind" + act, menu.transform), "m_action", act);
		Wire.Fill(row.gameObject);
		foreach (var f in new[] { "m_key1", "m_key2", "m_controller1", "m_controller2" })
		{
			var b = Wire.Set((ControllerButton)Wire.Get(row, f), "m_inputType", f.Contains("key") ? PlayerOptions.InputType.NotController : PlayerOptions.InputType.Controller, "m_primary", f.EndsWith("1"));
			b.Image.gameObject.AddComponent<LayoutElement>();
		}
		return row;
	}

	static UICreditEntry Entry(string name) { var e = Wire.Make<UICreditEntry>(name); Wire.Fill(e.gameObject); return e; }

	/// <summary>Sliders (field name, then its call) with their change events, in the menu's order.</summary>
	static void Slide(UIBaseMenu menu, params object[] pairs)
	{
		for (int i = 0; i < pairs.Length; i += 2)
		{
			var s = (Slider)Wire.Get(menu, (string)pairs[i]);
			s.onValueChanged.AddPersistentListener((UnityAction<float>)pairs[i + 1]);
			((List<Selectable>)Wire.Get(menu, "m_buttonOrder")).Add(s);
		}
	}

	/// <summary>Explicit navigation on the menus' entries: up and down follow the links UpdateNavigation sets.</summary>
	static void Explicit(params UIBaseMenu[] menus)
	{
		foreach (var m in menus)
			foreach (var s in (List<Selectable>)Wire.Get(m, "m_buttonOrder")) s.navigation = new Navigation { mode = Navigation.Mode.Explicit };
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
		// The aim bone: its negative up axis (the aim src reads) ahead, turned by the AimIK at the aim target.
		var aim = model.m_aimIK.solver;
		aim.transform = model.m_aimIK.transform;
		aim.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);
		aim.target = model.m_aimTarget;
		aim.axis = Vector3.down;
		GuardModel(model);
		Wire.Set(enemy, "m_patrol", route, "m_nav", enemy.gameObject.AddComponent<NavMeshAgent>(), "m_modelPrefab", model);
		Wire.Fill(level.gameObject);
		MissionAndDialogTriggers(level, i);
		EnemyBodyAndPit(level, enemy);
		BatAndTurret(level, i);
		Wire.Set(Wire.Get(enemy, "m_attacking"), "m_defaultWeaponGroup", Fists("EnemyFists"));
		EnemySightAndFists(enemy, i);
		if (i == 1) WorldObjects(level);
		WestWall(level, i);
		if (i == 0) Guards(level, enemy);
		Parts(level, i);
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

	// ---- the stage's missions and conversations, the HUD's mission parts, and each level's world ----

	/// <summary>The Resources folders of key and mouse button icons that PlayerOptions loads (a key, a wide key; left, middle, right).</summary>
	static void Icons()
	{
		foreach (var n in new[] { "keyboard icons/Key", "keyboard icons/KeyWide", "mouse icons/Left", "mouse icons/Middle", "mouse icons/Right" })
			Engine.RegisterResource(n, new Sprite { name = n.Substring(n.IndexOf('/') + 1) });
	}

	static Mission.MissionCheck Check(string query, float target) => new Mission.MissionCheck { m_parameter = query, m_target = target };

	static Mission NewMission(string id, string text, bool stage, Mission.Location at, Mission.MissionCheck check) =>
		Wire.New<Mission>("m_id", id, "m_description", new Mission.ParsedText { m_format = text, m_parse = new string[0] }, "m_isStage", stage, "m_location", at, "m_checks", new[] { check });

	/// <summary>
	/// The MissionManager prefab's missions and the stage's lists: two stage missions (reach the second level; leave by the
	/// stage's exit), two optional ones (shift once; take out a guard).
	/// </summary>
	static MissionManager Missions(Stage stage)
	{
		var m = Persist(Wire.Make<MissionManager>("MissionManager"));
		Wire.Set(m, "m_missions", new[] {
			NewMission("S1_Reach", "Mission_Reach", true, Mission.Location.InGame, Check("StatsManager LevelVisitedLevel2 StagePersistent", 1f)),
			NewMission("S1_Exit", "Mission_Exit", true, Mission.Location.StagePass, Check("LevelManager StageComplete", 1f)),
			NewMission("S1_Shift", "Mission_Shift", false, Mission.Location.StagePass, Check("StatsManager ShiftCount StagePersistent", 1f)),
			NewMission("S1_Guard", "Mission_Guard", false, Mission.Location.InGame, Check("StatsManager EnemiesKilled StagePersistent", 1f)) });
		MissionID Id(string id) => new MissionID { m_id = id };
		Wire.Set(stage, "m_stageMissions", new[] { Id("S1_Reach"), Id("S1_Exit") }, "m_optionalMissions", new[] { Id("S1_Shift"), Id("S1_Guard") });
		return m;
	}

	/// <summary>The DialogManager prefab: a speaker and the levels' conversations.</summary>
	static DialogManager Dialogs()
	{
		var d = Persist(Wire.Make<DialogManager>("DialogManager"));
		DialogManager.Dialog Line(string key, bool left) => new DialogManager.Dialog { m_character = "Operator", m_strKey = key, m_leftSide = left, m_eventMessage = "" };
		Wire.Set(d, "m_characters", new[] { new DialogManager.Character { m_id = "Operator", m_name = "Dialog_Operator", m_color = Color.cyan } },
			"m_conversations", new[] {
				new DialogManager.Conversation { m_id = "Level1_Intro", m_dialogs = new[] { Line("Dialog_Intro_1", true), Line("Dialog_Intro_2", false) } },
				new DialogManager.Conversation { m_id = "Level1_GuardDown", m_dialogs = new[] { Line("Dialog_GuardDown_1", false) }, m_autoCloseTime = 1f },
				new DialogManager.Conversation { m_id = "Level2_Reached", m_dialogs = new[] { Line("Dialog_Reached_1", true) }, m_autoCloseTime = 1f } });
		return d;
	}

	/// <summary>
	/// The HUD prefab's mission parts (the mission bar's text, one display per optional mission) and the dialog boxes'
	/// texts, named by side.
	/// </summary>
	static void HudMissionsAndDialogTexts(UIController ui)
	{
		var d = Wire.Get(ui, "m_dialogPrefab");
		((Component)Wire.Get(Wire.Get(d, "m_dialogLeft"), "m_text")).name = "DialogLeft";
		((Component)Wire.Get(Wire.Get(d, "m_dialogRight"), "m_text")).name = "DialogRight";
		var hud = (HUD)Wire.Get(ui, "m_hudPrefab");
		Wire.Set(Wire.Get(hud, "m_missionBar"), "m_missionDesc", new[] { Wire.Make<Text>("MissionText", ((Component)Wire.Get(hud, "m_missionBar")).transform) });
		var shown = new[] { "OptionalMission1", "OptionalMission2" }.Select(n => Wire.Make<HUDOptionalMissionDisplay>(n, hud.transform)).ToArray();
		foreach (var o in shown) ((Component)Wire.Get(Wire.Fill(o.gameObject).GetComponent<HUDOptionalMissionDisplay>(), "m_text")).name = o.name + "Text";
		Wire.Set(hud, "m_optionalMissions", shown);
	}

	/// <summary>
	/// A level's scripted parts: in the first, a trigger on the way to the exit that opens the intro conversation while
	/// the stage's first mission is on, and a check that opens a line once its guard is down; in the second, the
	/// first mission's completion opens a line.
	/// </summary>
	static void MissionAndDialogTriggers(Level level, int i)
	{
		var ui = Game.Instance.UIController;
		if (i == 0)
		{
			var box = Place(Wire.Make<TriggerEvent>("IntroTrigger", level.transform), 1.5f, 0f);
			box.gameObject.AddComponent<BoxCollider>().isTrigger = true;
			var mt = box.gameObject.AddComponent<MissionTrigger>();
			Wire.Set(mt, "m_missionId", "S1_Reach");
			((UnityEvent)Wire.Get(mt, "m_onPassed")).AddPersistentListener<string>(ui.ShowDialog, "Level1_Intro");
			Wire.Fill(box.gameObject);
			// The trigger checks no destructible's health: the link the filler gave it goes.
			UnityEngine.Object.DestroyImmediate(((Component)Wire.Get(box, "m_healthCheck")).gameObject);
			Wire.Set(box, "m_healthCheck", null);
			((UnityEvent)Wire.Get(box, "m_onTrigger")).AddPersistentListener(mt.Trigger);
			var check = Wire.Make<MissionCheckTrigger>("GuardCheck", level.transform);
			Wire.Fill(Wire.Set(check, "m_checks", new[] { Check("StatsManager EnemiesKilled Level", 1f) }).gameObject);
			((UnityEvent)Wire.Get(check, "m_onChecksPassed")).AddPersistentListener<string>(ui.ShowDialog, "Level1_GuardDown");
		}
		else
		{
			var done = Wire.Make<OnMissionComplete>("OnReached", level.transform);
			Wire.Fill(Wire.Set(done, "m_missionId", new MissionID { m_id = "S1_Reach" }).gameObject);
			((UnityEvent)Wire.Get(done, "m_onComplete")).AddPersistentListener<string>(ui.ShowDialog, "Level2_Reached");
		}
	}

	// ---- the player's hit box and punch, the enemy's hit box ----

	/// <summary>The player prefab's body sends its triggers to the player; its fists' punch has a hit box, on only while it swings, and aims at an attack target in reach.</summary>
	static void PlayerHitBoxes(Player p)
	{
		p.gameObject.tag = "Player";
		p.gameObject.layer = LayerMask.NameToLayer("Player");
		Wire.Set(p.gameObject.AddComponent<CollisionSender>(), "m_receiver", p.gameObject);
		Wire.Set(Wire.Get(p, "m_upgrades"), "m_fasterMoveSpeedScale", 1.5f);
		var punch = ((WeaponGroup)Wire.Get(Wire.Get(p, "m_attacking"), "m_defaultWeaponGroup")).PrimaryWeapons[0];
		HitBox(punch.gameObject, "Weapon", new Vector3(0f, 1f, 0.8f), new Vector3(1f, 1f, 1.2f)).enabled = false;
		var off = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), punch.GetComponent<BoxCollider>(), "set_enabled");
		((UnityEvent)Wire.Get(Wire.Get(punch, "m_attacking"), "m_idle")).AddPersistentListener(off, false);
		Wire.Set(Wire.Get(punch, "m_attacking"), "m_damage", 2, "m_attackTime", 0.3f);
		Wire.Set(Wire.Get(punch, "m_autoTargeting"), "m_autoTarget", true, "m_range", 2f);
	}

	static BoxCollider HitBox(GameObject go, string tag, Vector3 center, Vector3 size)
	{
		go.tag = tag;
		var b = go.AddComponent<BoxCollider>();
		b.isTrigger = true; b.center = center; b.size = size;
		return b;
	}

	/// <summary>The level's enemy is an attack target on the EnemyTarget layer, its body sending its triggers to it; the first level has a pit.</summary>
	static void EnemyBodyAndPit(Level level, Enemy enemy)
	{
		enemy.gameObject.layer = LayerMask.NameToLayer("EnemyTarget");
		enemy.gameObject.AddComponent<AttackTarget>();
		Wire.Set(enemy.gameObject.AddComponent<CollisionSender>(), "m_receiver", enemy.gameObject);
		if (level.name != Levels[0]) return;
		// A pit behind the first level's start: a trigger on the PlayerDeath layer.
		var pit = Place(Wire.Make<BoxCollider>("Pit", level.transform), 0f, -3f);
		pit.isTrigger = true;
		pit.gameObject.layer = LayerMask.NameToLayer("PlayerDeath");
	}

	// ---- the player's rig and danger spheres, a weapon to pick up and throw, a turret's shot for slow motion ----

	static WeaponGroup s_bat;

	/// <summary>
	/// The player prefab's biped bones (the IK references its hit checks read), its danger spheres (sizes only: the slow
	/// motion check queries them) and a droppable weapon group prefab, the bat, whose mesh is thrown on drop and carries a
	/// pickup that gives the bat again.
	/// </summary>
	static void PlayerBonesAndBat(Player p)
	{
		var ik = (RootMotion.FinalIK.FullBodyBipedIK)Wire.Get(p, "m_ik");
		foreach (var f in typeof(RootMotion.BipedReferences).GetFields().Where(f => f.FieldType == typeof(Transform)))
			f.SetValue(ik.references, Wire.Make<Transform>(f.Name, ik.transform));
		ik.references.spine = new[] { Wire.Make<Transform>("spine", ik.transform), Wire.Make<Transform>("chest", ik.transform) };
		var shifting = Wire.Get(p, "m_shifting");
		foreach (var (f, r) in new[] { ("m_shiftDangerTriggerInner", 2f), ("m_shiftDangerTriggerOuter", 4f) })
		{
			var s = (SphereCollider)Wire.Get(shifting, f);
			s.radius = r; s.enabled = false; s.gameObject.layer = LayerMask.NameToLayer("PlayerTarget");
		}
		var bat = Wire.Make<WeaponGroup>("Bat");
		var mesh = Engine.Prefab("BatMesh", bat.transform);
		mesh.AddComponent<BoxCollider>();
		var pickup = Wire.Make<WeaponPickup>("BatPickup");
		pickup.gameObject.layer = LayerMask.NameToLayer("Pickup");
		pickup.gameObject.AddComponent<SphereCollider>().isTrigger = true;
		Wire.Set(pickup, "m_prefab", bat);
		Wire.Set(bat, "m_displayName", "Bat", "m_primaryWeapons", new List<WeaponBase> { Wire.Make<WeaponMelee>("Swing", bat.transform) },
			"m_drawOptions", new WeaponGroup.DrawOptions { m_mesh = mesh, m_attachBone = WeaponBase.WeaponBone.RightHand },
			"m_dropOptions", new WeaponGroup.DropOptions { m_throwOnDrop = true, m_pickupPrefab = pickup });
		Wire.Fill(bat.gameObject);
		// Thrown, the mesh breaks destructibles; its Debris is off until then.
		With<Debris>(mesh, "m_destructibleLayers", (LayerMask)LayerMask.GetMask("TargetableDestructible")).enabled = false;
		BatSwing(bat);
		s_bat = bat;
	}

	/// <summary>A shot prefab: a small trigger sphere on the Death layer, on the enemies' clock, that a spawner fires.</summary>
	static Bullet Shot(string name)
	{
		var shot = Engine.Prefab(name);
		shot.tag = "Bullet";
		shot.layer = LayerMask.NameToLayer("Death");
		shot.AddComponent<ImpactForceOverride>();
		shot.AddComponent<Rigidbody>();
		Wire.Set(shot.AddComponent<Timeline>(), "_globalClockKey", "Enemies");
		var c = shot.AddComponent<SphereCollider>();
		c.isTrigger = true; c.radius = 0.2f;
		return shot.AddComponent<Bullet>();
	}

	/// <summary>
	/// The first level's job-2 parts, off the stage's walks: the bat lying up left of the start; down right, a floor
	/// trigger that makes a turret further down fire one shot (a Bullet on the Death layer) at whoever steps on it.
	/// </summary>
	static void BatAndTurret(Level level, int i)
	{
		if (i != 0) return;
		Wire.Set(Place(Wire.Make<WeaponPickup>("BatSpot", level.transform), -2f, 2f), "m_prefab", s_bat);
		var gun = Place(Wire.Make<BulletSpawner>("Turret", level.transform), 2.5f, -9f);
		Wire.Set(gun, "m_prefab", Shot("Shot"), "m_setVelocity", true, "m_startSpeed", 6f,
			"m_xOffset", new RandomRange(0f, 0f), "m_yOffset", new RandomRange(0.5f, 0.5f), "m_zOffset", new RandomRange(0f, 0f));
		var zone = Place(Wire.Make<TriggerEvent>("TurretTrigger", level.transform), 2.5f, -2.5f);
		zone.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		((UnityEvent)Wire.Get(zone, "m_onTrigger")).AddPersistentListener((UnityAction)gun.Spawn);
	}

	// ---- the second level's world, south of the run to its exit ----

	/// <summary>A box of that size standing on the floor at (x, z), on a layer; a prefab when parent is null.</summary>
	static GameObject Block(string name, Transform parent, float x, float z, float size, bool trigger, string layer = "Default")
	{
		var go = Engine.Prefab(name, parent);
		go.transform.position = new Vector3(x, size / 2f, z);
		go.layer = LayerMask.NameToLayer(layer);
		var box = go.AddComponent<BoxCollider>();
		box.size = Vector3.one * size;
		box.isTrigger = trigger;
		return go;
	}

	static T With<T>(GameObject go, params object[] pairs) where T : Component => Wire.Set(go.AddComponent<T>(), pairs);

	static UnityEvent On(object c, string field) => (UnityEvent)Wire.Get(c, field);

	static Destructible Crate(string name, Transform level, float x, float z, int health, bool flameRetardant = true)
	{
		var go = Block(name, level, x, z, 0.8f, false, "TargetableDestructible");
		go.AddComponent<Rigidbody>();
		return With<Destructible>(go, "m_maxHealth", health, "m_flameRetardant", flameRetardant);
	}

	/// <summary>A pooled prefab that goes after a lifetime.</summary>
	static GameObject Pooled(GameObject go, float life)
	{
		go.AddComponent<PooledObject>();
		With<GameObjectDestroyer>(go, "m_time", life);
		return go;
	}

	static T Spawner<T, P>(string name, Transform parent, P prefab, params object[] pairs) where T : BaseSpawner<P> =>
		Wire.Set(With<T>(Engine.Prefab(name, parent), "m_prefab", prefab, "m_onSpawn", new UnityEvent()), pairs);

	/// <summary>
	/// South of the second level's run: a switch plate that turns the laser off and sets off the shift spawners, a
	/// bullet turret, a flame spawner and a fire jet; a mine whose blast, shockwave and scorch mark break crates into
	/// debris; hay that burns.
	/// </summary>
	static void WorldObjects(Level level)
	{
		var l = level.transform;
		var floor = Block("Floor", l, 0f, -4f, 1f, false, "Floor");
		floor.transform.position = new Vector3(0f, -0.5f, -4f);
		floor.GetComponent<BoxCollider>().size = new Vector3(16f, 1f, 12f);
		foreach (var w in new[] { new Vector2(-1f, -7f), new Vector2(7f, -5f), new Vector2(7f, -7f) }) Block("Wall", l, w.x, w.y, 1f, false, "Walls");
		// Projectiles: a bullet, and a flame that burns, with its trail.
		var bullet = With<Bullet>(Block("Bullet", null, 0f, 0f, 0.2f, true), "m_damage", 5, "m_selfDestructLayers", (LayerMask)LayerMask.GetMask("Walls"));
		bullet.gameObject.tag = "Bullet";
		bullet.gameObject.AddComponent<Rigidbody>(); bullet.gameObject.AddComponent<Timeline>(); bullet.gameObject.AddComponent<PooledObject>();
		var flame = With<FireBullet>(Block("Flame", null, 0f, 0f, 0.2f, true), "m_isFlame", true, "m_life", 1.5f, "m_selfDestructLayers", (LayerMask)LayerMask.GetMask("Walls"));
		flame.gameObject.tag = "Bullet";
		flame.gameObject.AddComponent<Rigidbody>(); flame.gameObject.AddComponent<Timeline>(); flame.gameObject.AddComponent<PooledObject>();
		With<DeathEffectType>(flame.gameObject, "m_deathType", DeathEffectType.DeathEffect.Burn);
		var trail = Pooled(Engine.Prefab("FlameTrail"), 0.5f);
		With<ParticleChildren>(trail, "m_particles", new[] { trail.AddComponent<ParticleSystem>() });
		Wire.Set(flame, "m_line", Wire.Make<LineRenderer>("Line", flame.transform), "m_followParticlePrefab", trail);
		// A switch plate across the way south: the laser goes off, the shift spawners, the turret and the fire start.
		var plate = With<TriggerEvent>(Block("Switch", l, 1.2f, -1.5f, 1f, true));
		plate.GetComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.5f);
		var laser = With<Laser>(Engine.Prefab("Laser", l), "m_collisionMask", (LayerMask)LayerMask.GetMask("Walls"));
		var beam = Block("Beam", laser.transform, 0f, 0f, 0.2f, true).transform;
		beam.gameObject.tag = "Hazard";
		beam.GetComponent<BoxCollider>().size = new Vector3(0.1f, 0.2f, 1f);
		laser.transform.SetPositionAndRotation(new Vector3(-4f, 0.5f, -5f), Quaternion.Euler(0f, 90f, 0f));
		Wire.Set(laser, "m_lasers", new[] { new LaserTransforms { root = laser.transform, body = beam } });
		On(plate, "m_onTrigger").AddPersistentListener(laser.Disable);
		var reinforce = Block("Reinforcement", l, -2f, -1.5f, 0.8f, false);
		var barrier = Block("Barrier", l, -2f, -3f, 0.8f, false);
		var blinker = Block("Blinker", l, 5f, -3f, 0.8f, false);
		var swap = new[] { Block("WallA", l, 5.5f, -4f, 0.8f, false, "Walls"), Block("WallB", l, 5.5f, -4f, 0.8f, false, "Walls") };
		var shifts = Engine.Prefab("Shifts", l);
		var spawn = With<ShiftSpawnGroup>(shifts, "m_targets", new[] { reinforce }, "m_spawnWarmUpTime", 0.5f, "m_spawnDelay", new RandomRange(0.5f, 0.5f));
		var despawn = With<ShiftDespawner>(shifts, "m_target", barrier, "m_warmUpTime", 0.5f);
		var cycle = With<ShiftSpawnDespawnGroup>(shifts, "m_targets", new[] { blinker }, "m_despawnWarmUpTime", 0.5f, "m_despawnDelay", new RandomRange(0.5f, 0.5f), "m_spawnDelay", new RandomRange(60f, 60f));
		var swapper = With<ShiftSwapper>(shifts, "m_group1", new[] { swap[0] }, "m_group2", new[] { swap[1] }, "m_despawnWarmUpTime", 0.5f);
		foreach (var shift in new UnityAction[] { spawn.Trigger, despawn.Trigger, cycle.Trigger, swapper.Trigger }) On(plate, "m_onTrigger").AddPersistentListener(shift);
		// A turret that fires a bullet at a crate; a flame spawner that sends a chain of flames at a wall.
		var turret = Spawner<BulletSpawner, Bullet>("Turret", l, bullet, "m_setVelocity", true, "m_startSpeed", 8f);
		turret.transform.SetPositionAndRotation(new Vector3(6f, 0.4f, -2f), Quaternion.Euler(0f, -90f, 0f));
		Crate("TurretTarget", l, 4f, -2f, 5);
		var flamer = Engine.Prefab("Flamer", l);
		flamer.AddComponent<Timeline>();
		var chain = Spawner<FireBulletSpawner, FireBullet>("Nozzle", flamer.transform, flame, "m_setVelocity", true, "m_startSpeed", 6f, "m_spawnCount", new RandomRange(3f, 3f));
		chain.gameObject.AddComponent<Chronos.TimelineChild>();
		chain.transform.SetPositionAndRotation(new Vector3(4f, 0.4f, -7f), Quaternion.Euler(0f, 90f, 0f));
		On(plate, "m_onTrigger").AddPersistentListener(turret.Spawn);
		On(plate, "m_onTrigger").AddPersistentListener(chain.Spawn);
		// A fire jet, off until the switch, at hay that burns and sets the next bale alight.
		var fire = Engine.Prefab("Fire").AddComponent<Fire>();
		fire.gameObject.AddComponent<PooledObject>();
		fire.gameObject.AddComponent<ParticleSystem>();
		var jet = With<FireJet>(Engine.Prefab("FireJet", l), "m_firePrefab", flame.gameObject, "m_jetSpeed", 6f, "m_jetTime", 0.3f, "m_delayTime", 2f);
		var nozzle = Wire.Make<Transform>("JetNozzle", jet.transform);
		nozzle.SetPositionAndRotation(new Vector3(-5f, 0.4f, -7f), Quaternion.Euler(0f, 90f, 0f));
		Wire.Set(jet, "m_spawnTransforms", new[] { new FireJetOutlet { m_spawnPoint = nozzle, m_warningFlame = Engine.Prefab("WarningFlame", nozzle) } });
		jet.enabled = false;
		On(plate, "m_onTrigger").AddPersistentListener(jet.Enable);
		var hay = Crate("Hay", l, -3f, -7f, 1, false);
		var bale = Block("Bale", l, -2.4f, -7f, 0.8f, false, "TargetableDestructible");
		bale.AddComponent<Rigidbody>();
		foreach (var b in new[] { hay.gameObject, bale }) With<Burnable>(b, "m_fireParticle", fire, "m_burnAfterDeath", 0.5f);
		// The mine: its blast, shockwave and scorch mark; a crate beside it breaks into debris, one further off falls to the shockwave.
		var mine = With<Mine>(Block("Mine", l, 1.2f, -3f, 0.5f, true), "m_fuseTime", 1.5f, "m_applicableLayers", (LayerMask)LayerMask.GetMask("Player"));
		mine.GetComponent<BoxCollider>().size = new Vector3(1.6f, 0.5f, 0.5f);
		var blast = Pooled(Engine.Prefab("Explosion"), 0.3f);
		blast.tag = "Explosion";
		var sphere = blast.AddComponent<SphereCollider>();
		sphere.isTrigger = true;
		sphere.radius = 1.2f;
		blast.AddComponent<ExplosionOnTouch>();
		var wave = Engine.Prefab("Shockwave");
		wave.tag = "Shockwave";
		var echo = Engine.Prefab("Echo", wave.transform);
		wave.AddComponent<MeshRenderer>(); wave.AddComponent<MeshFilter>();
		var mat = new Material((Shader)null);
		With<Shockwave>(wave, "m_endRadius", 2.2f, "m_growthTime", 0.5f, "m_damage", 50, "m_mainMaterial", mat, "m_echoMaterial", mat, "m_onTouch", new UnityEvent(),
			"m_mainMeshRenderer", wave.GetComponent<MeshRenderer>(), "m_mainMeshFilter", wave.GetComponent<MeshFilter>(),
			"m_echoMeshRenderer", echo.AddComponent<MeshRenderer>(), "m_echoMeshFilter", echo.AddComponent<MeshFilter>());
		var decal = Engine.Prefab("Scorch").AddComponent<Decal>();
		var scorch = With<DecalSpawner>(mine.gameObject, "m_decalPrefabs", new[] { decal }, "m_decal", new Sprite { name = "Scorch" });
		foreach (var p in new[] { blast, wave }) On(mine, "m_onExplode").AddPersistentListener(Spawner<GameObjectSpawner, GameObject>(p.name + "Spawner", mine.transform, p).Spawn);
		On(mine, "m_onExplode").AddPersistentListener(scorch.Spawn);
		On(mine, "m_onExplode").AddPersistentListener<bool>(mine.gameObject.SetActive, false);
		var debris = Block("Debris", null, 0f, 0f, 0.3f, true);
		debris.tag = "Debris";
		debris.AddComponent<Rigidbody>().drag = 2f;
		debris.AddComponent<ImpactForceOverride>();
		debris.AddComponent<Timeline>();
		With<Debris>(debris, "m_settleDebris", true);
		var crate = Crate("Crate", l, 2.4f, -3f, 5);
		On(crate, "m_onDestroy").AddPersistentListener(Spawner<GameObjectSpawner, GameObject>("DebrisSpawner", crate.transform, debris,
			"m_setVelocity", true, "m_startSpeed", 3f, "m_yRotationOffsetMax", 360f, "m_spawnCount", new RandomRange(3f, 3f)).Spawn);
		Crate("FarCrate", l, -0.6f, -3f, 30);
	}

	// ---- the enemies' eyes, fists and route, the player's target and the punch's noise ----

	/// <summary>The player prefab's EnemyTarget (a body-sized box on the PlayerTarget layer that the enemies' sight rays find) and its punch's noise.</summary>
	static void PlayerTargetAndNoise(Player p)
	{
		var t = Wire.Make<EnemyTarget>("EnemyTarget", p.transform);
		t.gameObject.layer = LayerMask.NameToLayer("PlayerTarget");
		t.gameObject.AddComponent<BoxCollider>().isTrigger = true;
		var noise = Wire.Make<Noise>("PunchNoise");
		noise.gameObject.tag = "Noise";
		noise.gameObject.AddComponent<SphereCollider>().isTrigger = true;
		noise.GetComponent<SphereCollider>().radius = 5f;
		noise.gameObject.AddComponent<GameObjectDestroyer>();
		var punch = ((WeaponGroup)Wire.Get(Wire.Get(p, "m_attacking"), "m_defaultWeaponGroup")).PrimaryWeapons[0];
		Wire.Set(Wire.Get(punch, "m_attacking"), "m_noisePrefab", noise.gameObject);
	}

	/// <summary>
	/// The enemy prefab's view cone, its last-known-position marker and its fists (they dash at a target in reach, with a
	/// hit box on only while they swing); the second level's enemy walks its route, knows where a noise came from, takes
	/// two punches and dodges after a stun.
	/// </summary>
	static void EnemySightAndFists(Enemy enemy, int i)
	{
		var searching = Wire.Set(Wire.Get(enemy, "m_searching"), "m_fovAngle", 90f, "m_fovRangeH", 8f, "m_fovRangeV", 6f, "m_seenFovAngle", 120f, "m_seenFOVRangeH", 10f, "m_seenFOVRangeV", 8f);
		var ghost = Wire.Make<AIVisible>("LastKnownPosition");
		Wire.Fill(ghost.gameObject);
		Wire.Set(enemy, "m_lastKnownPositionGhostPrefab", ghost);
		var punch = ((WeaponGroup)Wire.Get(Wire.Get(enemy, "m_attacking"), "m_defaultWeaponGroup")).PrimaryWeapons[0];
		Wire.Set(Wire.Get(punch, "m_autoTargeting"), "m_autoTarget", true, "m_range", 2f);
		Wire.Set(Wire.Get(punch, "m_attacking"), "m_attackTime", 0.3f, "m_damage", 1);
		HitBox(punch.gameObject, "Weapon", new Vector3(0f, 1f, 0.8f), new Vector3(1f, 1f, 1.2f)).enabled = false;
		var off = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), punch.GetComponent<BoxCollider>(), "set_enabled");
		((UnityEvent)Wire.Get(Wire.Get(punch, "m_attacking"), "m_idle")).AddPersistentListener(off, false);
		if (i == 0) return;
		Wire.Set(enemy, "m_firstWaypointBehaviour", Enemy.FirstWaypointBehaviour.Patrol);
		Wire.Set(searching, "m_chanceToKnowPlayerPosition", 1f);
		Wire.Set(Wire.Get(enemy, "m_death"), "m_healthMax", 4);
		Wire.Set(Wire.Get(enemy, "m_dodging"), "m_damageTrigger", 1, "m_dodgeDist", 2f);
	}
}
