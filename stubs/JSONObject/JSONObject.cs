// Stand-in for the JSONObject library (the save data's JSON tree); parsing and printing are handed to Newtonsoft.Json.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.OBJECT;
	// Objects: keys[i] names list[i]. Arrays: list only.
	public List<string> keys = new List<string>();
	public List<JSONObject> list = new List<JSONObject>();
	public string str;
	public double n;
	public bool b;

	public JSONObject() { }

	// Parses JSON text; dates stay strings.
	public JSONObject(string json)
	{
		var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
		Read(JToken.ReadFrom(reader));
	}

	void Read(JToken t)
	{
		switch (t.Type)
		{
			case JTokenType.Object:
				type = Type.OBJECT;
				foreach (JProperty p in ((JObject)t).Properties()) { keys.Add(p.Name); list.Add(From(p.Value)); }
				break;
			case JTokenType.Array:
				type = Type.ARRAY;
				foreach (JToken e in t) list.Add(From(e));
				break;
			case JTokenType.Integer:
			case JTokenType.Float: type = Type.NUMBER; n = (double)t; break;
			case JTokenType.Boolean: type = Type.BOOL; b = (bool)t; break;
			case JTokenType.Null:
			case JTokenType.Undefined: type = Type.NULL; break;
			default: type = Type.STRING; str = (string)t; break;
		}
	}

	static JSONObject From(JToken t)
	{
		var o = new JSONObject();
		o.Read(t);
		return o;
	}

	public void AddField(string name, JSONObject obj)
	{
		type = Type.OBJECT;
		keys.Add(name);
		list.Add(obj ?? new JSONObject { type = Type.NULL });
	}

	public void AddField(string name, string val) { AddField(name, val == null ? null : new JSONObject { type = Type.STRING, str = val }); }
	public void AddField(string name, bool val) { AddField(name, new JSONObject { type = Type.BOOL, b = val }); }
	public void AddField(string name, int val) { AddField(name, new JSONObject { type = Type.NUMBER, n = val }); }
	// Kept as the shortest decimal that reads back as the same float (0.1f prints 0.1).
	public void AddField(string name, float val)
	{
		AddField(name, new JSONObject { type = Type.NUMBER, n = double.Parse(val.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) });
	}

	public JSONObject GetField(string name)
	{
		int i = type == Type.OBJECT ? keys.IndexOf(name) : -1;
		return i < 0 ? null : list[i];
	}

	public bool HasField(string name) { return GetField(name) != null; }

	public bool AsBool { get { return type == Type.BOOL ? b : n != 0; } }
	public float AsFloat { get { return (float)n; } }
	public int AsInt { get { return (int)n; } }
	public string AsString { get { return str; } }
	public bool IsObject { get { return type == Type.OBJECT; } }

	public string Print(bool pretty = false)
	{
		var sw = new StringWriter(CultureInfo.InvariantCulture);
		using (var w = new JsonTextWriter(sw) { Formatting = pretty ? Formatting.Indented : Formatting.None })
			Write(w);
		return sw.ToString();
	}

	public override string ToString() { return Print(); }

	void Write(JsonWriter w)
	{
		switch (type)
		{
			case Type.OBJECT:
				w.WriteStartObject();
				for (int i = 0; i < list.Count; i++) { w.WritePropertyName(keys[i]); list[i].Write(w); }
				w.WriteEndObject();
				break;
			case Type.ARRAY:
				w.WriteStartArray();
				foreach (JSONObject e in list) e.Write(w);
				w.WriteEndArray();
				break;
			case Type.NUMBER:
				if (n == System.Math.Floor(n) && System.Math.Abs(n) < 1e15) w.WriteValue((long)n); else w.WriteValue(n);
				break;
			case Type.STRING: w.WriteValue(str); break;
			case Type.BOOL: w.WriteValue(b); break;
			default: w.WriteNull(); break;
		}
	}
}
