// Stand-in for the engine's UnityEngine.Rect (2D axis-aligned rectangle).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        float m_x, m_y, m_w, m_h;

        public Rect(float x, float y, float width, float height) { m_x = x; m_y = y; m_w = width; m_h = height; }

        public float x => m_x;
        public float y => m_y;
        public float width => m_w;
        public float height => m_h;
        public Vector2 size => new Vector2(m_w, m_h);
        /// <summary>
        /// A negative width or height swaps these edges here, while in Unity xMin and yMin stay x
        /// and y.
        /// </summary>
        public float xMin => Math.Min(m_x, m_x + m_w);
        public float yMin => Math.Min(m_y, m_y + m_h);
        public float yMax => Math.Max(m_y, m_y + m_h);

        public static bool operator ==(Rect a, Rect b) => a.m_x == b.m_x && a.m_y == b.m_y && a.m_w == b.m_w && a.m_h == b.m_h;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect o) => this == o;
        public override bool Equals(object o) => o is Rect r && this == r;
        public override int GetHashCode() => m_x.GetHashCode() ^ (m_w.GetHashCode() << 2) ^ (m_y.GetHashCode() >> 2) ^ (m_h.GetHashCode() >> 1);
        public override string ToString() => string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", m_x, m_y, m_w, m_h);
    }
}
