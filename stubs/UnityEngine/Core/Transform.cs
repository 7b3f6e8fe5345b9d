// Stand-in for the engine's UnityEngine.Transform and RectTransform (hierarchy and local/world transforms).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new List<Transform>();
    Vector3 m_lp, m_ls = Vector3.one;
    Quaternion m_lr = Quaternion.identity;

    public Vector3 localPosition { get => m_lp; set => m_lp = value; }
    public Quaternion localRotation { get => m_lr; set => m_lr = value; }
    public Vector3 localScale { get => m_ls; set => m_ls = value; }
    /// <summary>
    /// There is only a setter here, whereas Unity's localEulerAngles can also be read.
    /// </summary>
    public Vector3 localEulerAngles { set => localRotation = Quaternion.Euler(value); }

    public Vector3 position
    {
        get => m_parent == null ? m_lp : m_parent.TransformPoint(m_lp);
        set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => m_parent == null ? m_lr : m_parent.rotation * m_lr;
        set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
    }
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 lossyScale => m_parent == null ? m_ls : Vector3.Scale(m_parent.lossyScale, m_ls);
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public Matrix4x4 localToWorldMatrix => m_parent == null ? Matrix4x4.TRS(m_lp, m_lr, m_ls) : m_parent.localToWorldMatrix * Matrix4x4.TRS(m_lp, m_lr, m_ls);
    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

    static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);
    public Vector3 TransformPoint(Vector3 p) { var q = m_lp + m_lr * Vector3.Scale(m_ls, p); return m_parent == null ? q : m_parent.TransformPoint(q); }
    public Vector3 InverseTransformPoint(Vector3 p) { if (m_parent != null) p = m_parent.InverseTransformPoint(p); return Div(Quaternion.Inverse(m_lr) * (p - m_lp), m_ls); }
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 TransformVector(Vector3 v) { var q = m_lr * Vector3.Scale(m_ls, v); return m_parent == null ? q : m_parent.TransformVector(q); }

    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        var d = worldPosition - position;
        if (d.x != 0 || d.y != 0 || d.z != 0) rotation = Quaternion.LookRotation(d, worldUp);
    }

    // hierarchy
    public Transform parent { get => m_parent; set => SetParent(value, true); }
    public void SetParent(Transform parent) => SetParent(parent, true);
    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (p == m_parent) return;
        for (var a = p; a != null; a = a.m_parent) if (a == this) { Debug.LogError("Cannot make a transform a child of itself."); return; }
        Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
        bool was = Engine.Live(m_gameObject);
        m_parent?.m_children.Remove(this);
        m_parent = p;
        if (p != null) { p.m_children.Add(this); if (p.m_gameObject.m_scene != m_gameObject.m_scene) Engine.SetScene(m_gameObject, p.m_gameObject.m_scene); }
        if (worldPositionStays) { m_lr = p == null ? wr : Quaternion.Inverse(p.rotation) * wr; m_ls = p == null ? ws : Div(ws, p.lossyScale); m_lp = p == null ? wp : p.InverseTransformPoint(wp); }
        Engine.ActivationChanged(m_gameObject, was);
    }
    public int childCount => m_children.Count;
    public Transform GetChild(int index) => m_children[index];
    public Transform Find(string n)
    {
        var t = this;
        foreach (var part in n.Split('/'))
        {
            Transform next = null;
            foreach (var c in t.m_children) if (c.m_gameObject.m_name == part) { next = c; break; }
            if (next == null) return null;
            t = next;
        }
        return t;
    }
    public Transform FindChild(string n) => Find(n);
    public bool IsChildOf(Transform parent) { for (var t = this; t != null; t = t.m_parent) if (t == parent) return true; return false; }
    public int GetSiblingIndex() => m_parent == null ? Engine.RootIndex(this) : m_parent.m_children.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        // Root transforms are left where they are here, whereas Unity reorders them among the
        // scene's root objects.
        if (m_parent == null) return;
        var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
    }
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    internal void CopyLocal(Transform o) { m_lp = o.m_lp; m_lr = o.m_lr; m_ls = o.m_ls; }
}

public class RectTransform : Transform
{
    public enum Axis { Horizontal = 0, Vertical = 1 }

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    /// <summary>
    /// The pivot is fixed at the centre in this stub, whereas Unity's RectTransform.pivot can be
    /// assigned.
    /// </summary>
    public Vector2 pivot { get; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 anchoredPosition
    {
        // This is simply localPosition's x and y whatever the anchors and pivot, whereas Unity
        // measures anchoredPosition from the anchor reference point.
        get => new Vector2(localPosition.x, localPosition.y);
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
    /// <summary>
    /// The size comes straight from sizeDelta with the anchors ignored, whereas in Unity rect size
    /// equals sizeDelta only when anchorMin equals anchorMax.
    /// </summary>
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
}
