// The start's reflection helper: sets serialized fields by name, as scene data would, and fills what the serializer fills.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Wire
{
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

	/// <summary>The field of that name on the type or a base class.</summary>
	public static FieldInfo Field(Type type, string name)
	{
		for (var t = type; t != null; t = t.BaseType)
		{
			var f = t.GetField(name, Flags);
			if (f != null) return f;
		}
		throw new MissingFieldException(type.Name, name);
	}

	/// <summary>Sets fields by name: Set(target, "m_a", 1, "m_b", x).</summary>
	public static T Set<T>(T target, params object[] pairs)
	{
		for (int i = 0; i < pairs.Length; i += 2) Field(target.GetType(), (string)pairs[i]).SetValue(target, pairs[i + 1]);
		return target;
	}

	public static object Get(object target, string field) => Field(target.GetType(), field).GetValue(target);

	/// <summary>A new object that is in no scene (a prefab), or a child of parent, with a component T.</summary>
	public static T Make<T>(string name, Transform parent = null) where T : Component
	{
		var go = Engine.Prefab(name, parent);
		return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
	}

	/// <summary>An [Serializable] class built as the serializer would, its private fields set by name.</summary>
	public static T New<T>(params object[] pairs) => Set(Fill((T)Activator.CreateInstance(typeof(T), true), 0, null), pairs);

	static IEnumerable<FieldInfo> Serialized(Type type)
	{
		for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			foreach (var f in t.GetFields(Flags))
				if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))) yield return f;
	}

	static readonly Dictionary<Type, Type> s_concrete = new Dictionary<Type, Type>
	{
		{ typeof(Graphic), typeof(Image) }, { typeof(MaskableGraphic), typeof(Image) }, { typeof(Selectable), typeof(Button) },
		{ typeof(Collider), typeof(BoxCollider) }, { typeof(Renderer), typeof(MeshRenderer) },
	};
	/// <summary>What a component finds on its own object (GetComponent in Awake).</summary>
	static readonly Dictionary<Type, Type> s_with = new Dictionary<Type, Type> { { typeof(HUDWeaponDisplay), typeof(Animator) }, { typeof(UITypingText), typeof(Text) } };
	static readonly Type[] s_never = { typeof(Game), typeof(Player), typeof(Enemy), typeof(Level), typeof(UIController), typeof(WeaponGroup) };

	/// <summary>
	/// Gives every component under root what the editor's serializer and a scene's author would: empty strings,
	/// arrays, lists and [Serializable] values for nulls, a blank mixer asset and curve, and a child object holding each missing scene reference
	/// (a Text, Button, GameObject, ... named after the field, with a RectTransform as UI objects have) of the game's own components. Prefab fields (named
	/// ...Prefab) stay as set.
	/// </summary>
	public static GameObject Fill(GameObject root)
	{
		foreach (var c in root.GetComponentsInChildren<Component>(true)) Fill(c, 0, c);
		return root;
	}

	static T Fill<T>(T o, int depth, Component owner)
	{
		if (o == null || depth > 6) return o;
		foreach (var f in Serialized(o.GetType()))
		{
			var t = f.FieldType; var v = f.GetValue(o);
			if (v == null)
			{
				if (t == typeof(string)) v = "";
				else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t == typeof(UnityEngine.Audio.AudioMixer)) v = new UnityEngine.Audio.AudioMixer();
				else if (t == typeof(AnimationCurve)) v = new AnimationCurve();
				else if (typeof(UnityEngine.Object).IsAssignableFrom(t)) v = Child(owner, f, depth);
				else if (t.IsClass && !t.IsAbstract && (t.IsSerializable || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && t.GetConstructor(Type.EmptyTypes) != null)
					v = Fill(Activator.CreateInstance(t), depth + 1, owner);
				if (v != null) f.SetValue(o, v);
			}
			else if (v is IList list)
			{
				// Elements of a [Serializable] class are never null once deserialized.
				var e = t.IsArray ? t.GetElementType() : t.IsGenericType ? t.GetGenericArguments()[0] : null;
				if (e != null && e.IsClass && e.IsSerializable && !typeof(UnityEngine.Object).IsAssignableFrom(e) && e != typeof(string) && e.GetConstructor(Type.EmptyTypes) != null)
					for (int i = 0; i < list.Count; i++) list[i] = Fill(list[i] ?? Activator.CreateInstance(e), depth + 1, owner);
			}
			else if (t.IsClass && t.IsSerializable && !(v is UnityEngine.Object) && !(v is string)) Fill(v, depth + 1, owner);
		}
		return o;
	}

	static UnityEngine.Object Child(Component owner, FieldInfo f, int depth)
	{
		var t = f.FieldType;
		if (owner == null || owner.GetType().Namespace != null || depth > 3 || f.Name.EndsWith("Prefab") || s_never.Any(n => n.IsAssignableFrom(t))) return null;
		if (s_concrete.TryGetValue(t, out var c)) t = c;
		bool go = t == typeof(GameObject);
		if (!go && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.BaseType.IsGenericType)) return null;
		var name = f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name;
		var child = Engine.Prefab(char.ToUpper(name[0]) + name.Substring(1), owner.transform);
		child.AddComponent<RectTransform>();
		if (go) return child;
		var comp = t == typeof(Transform) ? child.transform : child.AddComponent(t);
		if (s_with.TryGetValue(t, out var with)) child.AddComponent(with);
		return Fill(comp, depth + 1, comp);
	}
}
