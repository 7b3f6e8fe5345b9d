/*
 * Converts typed values to strings and back for saving. SaveTypeFloats does the shared work for
 * values made of a fixed number of floats: a subclass gives Count, Parts and FromParts, and the
 * base joins the parts with commas in the invariant culture and splits them back. SaveTypeBool and
 * SaveTypeJSON implement SaveType directly.
 */
using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The save types that Game registers, each turning its value into a string and back. Numbers are
/// written in the invariant culture, parts separated by commas.
/// </summary>
public abstract class SaveTypeFloats<T> : SaveType
{
	protected abstract float[] Parts(T value);
	protected abstract T FromParts(float[] parts);
	protected abstract int Count { get; }

	public Type GetValueType()
	{
		return typeof(T);
	}

	public bool IsType(string valueStr)
	{
		// A string counts as this type only when it splits into exactly Count parseable floats.
		return Split(valueStr) != null;
	}

	public object FromString(string valueStr)
	{
		return FromParts(Split(valueStr));
	}

	public string ToString(object obj)
	{
		// The round-trip "R" format keeps each float exact, e.g. Vector2(0.1, 2) becomes "0.1,2".
		return string.Join(",", Array.ConvertAll(Parts((T)obj), f => f.ToString("R", CultureInfo.InvariantCulture)));
	}

	private float[] Split(string valueStr)
	{
		string[] strs = (valueStr ?? string.Empty).Split(',');
		// A wrong part count fails at once, e.g. "1,2" splits into two parts, so it is not a
		// Vector3.
		if (strs.Length != Count)
		{
			return null;
		}
		float[] parts = new float[Count];
		for (int i = 0; i < Count; ++i)
		{
			// The invariant culture makes '.' the decimal point, so a comma only ever separates
			// parts; one unparsable part rejects the whole string.
			if (!float.TryParse(strs[i], NumberStyles.Float, CultureInfo.InvariantCulture, out parts[i]))
			{
				return null;
			}
		}
		return parts;
	}
}

public class SaveTypeVector2 : SaveTypeFloats<Vector2>
{
	protected override int Count { get { return 2; } }
	protected override float[] Parts(Vector2 v) { return new[] { v.x, v.y }; }
	protected override Vector2 FromParts(float[] p) { return new Vector2(p[0], p[1]); }
}

public class SaveTypeVector3 : SaveTypeFloats<Vector3>
{
	protected override int Count { get { return 3; } }
	protected override float[] Parts(Vector3 v) { return new[] { v.x, v.y, v.z }; }
	protected override Vector3 FromParts(float[] p) { return new Vector3(p[0], p[1], p[2]); }
}

public class SaveTypeColor : SaveTypeFloats<Color>
{
	protected override int Count { get { return 4; } }
	protected override float[] Parts(Color c) { return new[] { c.r, c.g, c.b, c.a }; }
	protected override Color FromParts(float[] p) { return new Color(p[0], p[1], p[2], p[3]); }
}

public class SaveTypeRect : SaveTypeFloats<Rect>
{
	protected override int Count { get { return 4; } }
	protected override float[] Parts(Rect r) { return new[] { r.x, r.y, r.width, r.height }; }
	protected override Rect FromParts(float[] p) { return new Rect(p[0], p[1], p[2], p[3]); }
}

public class SaveTypeBool : SaveType
{
	public Type GetValueType() { return typeof(bool); }
	/// <summary>
	/// bool.TryParse accepts "True" or "False" in any letter case, which covers the form ToString
	/// writes.
	/// </summary>
	public bool IsType(string valueStr) { bool b; return bool.TryParse(valueStr, out b); }
	public object FromString(string valueStr) { return bool.Parse(valueStr); }
	public string ToString(object obj) { return ((bool)obj).ToString(); }
}

public class SaveTypeJSON : SaveType
{
	public Type GetValueType() { return typeof(JSONObject); }
	/// <summary>
	/// Only a leading '{' is checked here; the text is not parsed until FromString.
	/// </summary>
	public bool IsType(string valueStr) { return valueStr != null && valueStr.TrimStart().StartsWith("{"); }
	public object FromString(string valueStr) { return new JSONObject(valueStr); }
	public string ToString(object obj) { return ((JSONObject)obj).ToString(); }
}
