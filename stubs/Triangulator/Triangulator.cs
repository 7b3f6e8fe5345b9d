// Stand-in for the Triangulator helper: real ear-clipping triangulation of a simple polygon.
using System.Collections.Generic;
using UnityEngine;

public class Triangulator
{
	readonly Vector2[] m_points;

	public Triangulator(Vector2[] points)
	{
		m_points = points;
	}

	// Index triples wound clockwise in the (x, y) plane, whatever the winding of the input,
	// so a mesh laid out as (x, 0, y) faces up. Collinear points make no triangle.
	public int[] Triangulate()
	{
		var tris = new List<int>();
		int n = m_points.Length;
		if (n < 3) return tris.ToArray();
		var v = new List<int>(n);
		for (int i = 0; i < n; i++) v.Add(i);
		if (Area() > 0f) v.Reverse();
		while (v.Count > 3)
		{
			int c = v.Count, ear = -1;
			for (int k = 0; k < c && ear < 0; k++)
			{
				int a = v[(k + c - 1) % c], b = v[k], d = v[(k + 1) % c];
				float turn = Cross(m_points[a], m_points[b], m_points[d]);
				if (Mathf.Abs(turn) <= 1e-9f) { v.RemoveAt(k); ear = -2; break; }
				if (turn > 0f) continue;
				bool empty = true;
				foreach (int p in v)
					if (p != a && p != b && p != d && Inside(m_points[p], m_points[a], m_points[b], m_points[d])) { empty = false; break; }
				if (empty) ear = k;
			}
			if (ear == -2) continue;
			if (ear < 0) ear = 0; // no clean ear (self-touching input): clip the first corner anyway
			tris.Add(v[(ear + c - 1) % c]); tris.Add(v[ear]); tris.Add(v[(ear + 1) % c]);
			v.RemoveAt(ear);
		}
		if (Mathf.Abs(Cross(m_points[v[0]], m_points[v[1]], m_points[v[2]])) > 1e-9f)
			tris.AddRange(v);
		return tris.ToArray();
	}

	float Area()
	{
		float a = 0f;
		for (int i = 0, j = m_points.Length - 1; i < m_points.Length; j = i++)
			a += m_points[j].x * m_points[i].y - m_points[i].x * m_points[j].y;
		return a * 0.5f;
	}

	static float Cross(Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
	}

	// p inside or on the clockwise triangle abc.
	static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		return Cross(a, b, p) <= 0f && Cross(b, c, p) <= 0f && Cross(c, a, p) <= 0f;
	}
}
