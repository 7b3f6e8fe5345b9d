// Stand-in for the engine's UnityEngine.Gradient with its colour and alpha keys (blended evaluation).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_Color.Clone(); set => SetKeys(value, m_Alpha); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_Alpha.Clone(); set => SetKeys(m_Color, value); }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_Color = (GradientColorKey[])(colorKeys ?? new GradientColorKey[0]).Clone();
            m_Alpha = (GradientAlphaKey[])(alphaKeys ?? new GradientAlphaKey[0]).Clone();
            Array.Sort(m_Color, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_Alpha, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float t)
        {
            Color c = Color.white;
            int n = m_Color.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_Color[i].time < t) i++;
                if (i == 0) c = m_Color[0].color;
                else if (i == n) c = m_Color[n - 1].color;
                else
                {
                    GradientColorKey a = m_Color[i - 1], b = m_Color[i];
                    c = Color.Lerp(a.color, b.color, b.time > a.time ? (t - a.time) / (b.time - a.time) : 1f);
                }
            }
            float al = 1f;
            n = m_Alpha.Length;
            if (n > 0)
            {
                int i = 0;
                while (i < n && m_Alpha[i].time < t) i++;
                if (i == 0) al = m_Alpha[0].alpha;
                else if (i == n) al = m_Alpha[n - 1].alpha;
                else
                {
                    GradientAlphaKey a = m_Alpha[i - 1], b = m_Alpha[i];
                    al = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (t - a.time) / (b.time - a.time) : 1f);
                }
            }
            c.a = al;
            return c;
        }
    }
}
