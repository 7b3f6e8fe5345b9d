using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Keeps one save file in the persistent data folder, holding each Savable's data under its
/// SaveId. A missing save, or one that can't be read, is a first run.
/// </summary>
public static class SaveManager
{
	private const string c_version = "1";

	private static readonly List<Savable> s_savables = new List<Savable>();
	private static readonly Dictionary<Type, SaveType> s_saveTypes = new Dictionary<Type, SaveType>();

	public static event Action OnFirstRun;

	private static string SavePath
	{
		get { return Path.Combine(Application.persistentDataPath, "save.json"); }
	}

	public static void RegisterSaveType<T>(SaveType saveType)
	{
		s_saveTypes[typeof(T)] = saveType;
	}

	/// <summary>
	/// One Savable a SaveId: a new one under the same id takes the old one's place.
	/// </summary>
	public static void RegisterSavable(Savable savable)
	{
		int index = s_savables.FindIndex(s => s.SaveId() == savable.SaveId());
		if (index < 0)
		{
			s_savables.Add(savable);
		}
		else
		{
			s_savables[index] = savable;
		}
	}

	public static string SaveVersion()
	{
		return c_version;
	}

	public static IEnumerator Load()
	{
		JSONObject root = null;
		if (File.Exists(SavePath))
		{
			try
			{
				root = new JSONObject(File.ReadAllText(SavePath));
				if (!root.IsObject)
				{
					throw new FormatException("not a save object");
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Save file can't be read, starting anew: " + e.Message);
				root = null;
			}
		}
		yield return null;

		foreach (Savable savable in s_savables)
		{
			if (root != null && root.HasField(savable.SaveId()))
			{
				savable.Load(root.GetField(savable.SaveId()));
			}
			else
			{
				JSONObject data = new JSONObject();
				savable.ResetSave(ref data);
			}
		}

		if (root == null)
		{
			if (OnFirstRun != null)
			{
				OnFirstRun();
			}
			Save();
		}
	}

	public static void Save()
	{
		JSONObject root = new JSONObject();
		root.AddField("version", c_version);
		foreach (Savable savable in s_savables)
		{
			JSONObject data = new JSONObject();
			savable.Save(ref data);
			root.AddField(savable.SaveId(), data);
		}
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SavePath, root.ToString());
	}

	public static void InitCloud()
	{
		Debug.Log("Cloud saves are not available; saves stay in " + Application.persistentDataPath);
	}
}
