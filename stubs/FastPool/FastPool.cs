// Stand-in for the Fast Pool library (FastPool, FastPoolManager, FastPoolExtensions): pools of reused copies of a prefab.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class FastPoolManager : MonoBehaviour
{
	static FastPoolManager _instance;
	readonly Dictionary<int, FastPool> _pools = new Dictionary<int, FastPool>();

	// Made on first use and kept across scene loads; it also holds the copies that wait in the pools.
	public static FastPoolManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject g = new GameObject("FastPoolManager");
				DontDestroyOnLoad(g);
				_instance = g.AddComponent<FastPoolManager>();
			}
			return _instance;
		}
	}

	public bool LoadingPaused { get; set; }

	// Pools are made on demand with nothing to preload, so loading is always finished.
	public bool IsLoading { get { return false; } }

	public FastPool GetPool(GameObject prefab, bool createIfNotExists = true)
	{
		FastPool pool;
		if (!_pools.TryGetValue(prefab.GetInstanceID(), out pool) && createIfNotExists)
			_pools[prefab.GetInstanceID()] = pool = new FastPool(prefab);
		return pool;
	}
}

public class FastPool
{
	readonly GameObject _prefab;
	readonly Stack<GameObject> _cache = new Stack<GameObject>();

	public FastPool(GameObject prefab)
	{
		_prefab = prefab;
		ID = prefab.GetInstanceID();
	}

	public int ID { get; private set; }
	public PoolItemNotificationType NotificationType = PoolItemNotificationType.Interface;

	// Reuses a waiting copy (reactivated at the pose) or clones the prefab; the copy then gets OnFastInstantiate.
	public GameObject FastInstantiate(Vector3 position, Quaternion rotation, Transform parent = null)
	{
		GameObject go = null;
		while (go == null && _cache.Count > 0) go = _cache.Pop();
		if (go != null)
		{
			go.transform.SetParent(parent, false);
			go.transform.position = position;
			go.transform.rotation = rotation;
			Mark(go, true);
			go.SetActive(true);
		}
		else
		{
			go = Object.Instantiate(_prefab, position, rotation, parent);
			Mark(go, true);
			Notify(go, 0);
		}
		Notify(go, 1);
		return go;
	}

	// Tells the copy, deactivates it and keeps it for reuse.
	public void FastDestroy(GameObject go)
	{
		if (go == null || _cache.Contains(go)) return;
		Notify(go, 2);
		go.SetActive(false);
		go.transform.SetParent(FastPoolManager.Instance.transform, false);
		Mark(go, false);
		_cache.Push(go);
	}

	static readonly string[] Hooks = { "OnCloned", "OnFastInstantiate", "OnFastDestroy" };

	void Notify(GameObject go, int hook)
	{
		switch (NotificationType)
		{
			case PoolItemNotificationType.Interface:
				foreach (IFastPoolItem item in go.GetComponentsInChildren<IFastPoolItem>(true))
				{
					if (hook == 0) item.OnCloned();
					else if (hook == 1) item.OnFastInstantiate();
					else item.OnFastDestroy();
				}
				break;
			case PoolItemNotificationType.SendMessage: go.SendMessage(Hooks[hook], SendMessageOptions.DontRequireReceiver); break;
			case PoolItemNotificationType.BroadcastMessage: go.BroadcastMessage(Hooks[hook], SendMessageOptions.DontRequireReceiver); break;
		}
	}

	// The game's pooled-object component (in the game's own code) learns its pool and whether it is in use
	// through its public Pool and InUse properties.
	void Mark(GameObject go, bool inUse)
	{
		foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
		{
			if (b == null) continue;
			PropertyInfo pool = b.GetType().GetProperty("Pool"), use = b.GetType().GetProperty("InUse");
			if (pool != null && pool.CanWrite && pool.PropertyType == typeof(FastPool)) pool.SetValue(b, this, null);
			if (use != null && use.CanWrite && use.PropertyType == typeof(bool)) use.SetValue(b, inUse, null);
		}
	}
}

public static class FastPoolExtensions
{
	public static GameObject FastInstantiate(this GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
	{
		return FastPoolManager.Instance.GetPool(prefab).FastInstantiate(position, rotation, parent);
	}
}
