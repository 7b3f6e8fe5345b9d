// Stand-in for the engine's UnityEngine.Transform and RectTransform (hierarchy and local/world transforms).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public enum Space { World = 0, Self = 1 }

public class Transform : Component, IEnumerable
{
    internal Transform m_parent;
    internal readonly List<Transform> m_children = new List<Transform>();
    Vector3 m_lp, m_ls = Vector3.one;
    Quaternion m_lr = Quaternion.identity;

    public bool hasChanged { get; set; } = true;
    public Vector3 localPosition { get => m_lp; set { m_lp = value; hasChanged = true; } }
    public Quaternion localRotation { get => m_lr; set { m_lr = value; hasChanged = true; } }
    public Vector3 localScale { get => m_ls; set { m_ls = value; hasChanged = true; } }
    public Vector3 localEulerAngles { get => m_lr.eulerAngles; set => localRotation = Quaternion.Euler(value); }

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
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Matrix4x4 localToWorldMatrix => m_parent == null ? Matrix4x4.TRS(m_lp, m_lr, m_ls) : m_parent.localToWorldMatrix * Matrix4x4.TRS(m_lp, m_lr, m_ls);
    public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;
    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

    static Vector3 Div(Vector3 a, Vector3 s) => new Vector3(s.x == 0 ? 0 : a.x / s.x, s.y == 0 ? 0 : a.y / s.y, s.z == 0 ? 0 : a.z / s.z);
    public Vector3 TransformPoint(Vector3 p) { var q = m_lp + m_lr * Vector3.Scale(m_ls, p); return m_parent == null ? q : m_parent.TransformPoint(q); }
    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    public Vector3 InverseTransformPoint(Vector3 p) { if (m_parent != null) p = m_parent.InverseTransformPoint(p); return Div(Quaternion.Inverse(m_lr) * (p - m_lp), m_ls); }
    public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
    public Vector3 TransformVector(Vector3 v) { var q = m_lr * Vector3.Scale(m_ls, v); return m_parent == null ? q : m_parent.TransformVector(q); }
    public Vector3 InverseTransformVector(Vector3 v) { if (m_parent != null) v = m_parent.InverseTransformVector(v); return Div(Quaternion.Inverse(m_lr) * v, m_ls); }

    public void Translate(Vector3 translation) => Translate(translation, Space.Self);
    public void Translate(Vector3 translation, Space relativeTo) => position += relativeTo == Space.World ? translation : TransformDirection(translation);
    public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);
    public void Translate(Vector3 translation, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;
    public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
    public void Rotate(Vector3 eulers, Space relativeTo)
    {
        var q = Quaternion.Euler(eulers);
        if (relativeTo == Space.Self) localRotation = m_lr * q; else rotation = q * rotation;
    }
    public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
    public void Rotate(Vector3 axis, float angle, Space relativeTo)
    {
        if (relativeTo == Space.Self) axis = TransformDirection(axis);
        rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }
    public void RotateAround(Vector3 point, Vector3 axis, float angle)
    {
        var q = Quaternion.AngleAxis(angle, axis);
        position = point + q * (position - point);
        rotation = q * rotation;
    }
    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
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
        hasChanged = true;
        Engine.ActivationChanged(m_gameObject, was);
    }
    public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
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
    public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null, true); }
    public int GetSiblingIndex() => m_parent == null ? Engine.RootIndex(this) : m_parent.m_children.IndexOf(this);
    public void SetSiblingIndex(int index)
    {
        if (m_parent == null) return;
        var l = m_parent.m_children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
    }
    public void SetAsFirstSibling() => SetSiblingIndex(0);
    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    internal void CopyLocal(Transform o) { m_lp = o.m_lp; m_lr = o.m_lr; m_ls = o.m_ls; }
}

public class RectTransform : Transform
{
    public enum Axis { Horizontal = 0, Vertical = 1 }
    public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

    public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
    public Vector2 anchoredPosition
    {
        get => new Vector2(localPosition.x, localPosition.y);
        set => localPosition = new Vector3(value.x, value.y, localPosition.z);
    }
    public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    public Vector2 offsetMin
    {
        get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
        set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += new Vector2(d.x * (1 - pivot.x), d.y * (1 - pivot.y)); }
    }
    public Vector2 offsetMax
    {
        get => anchoredPosition + new Vector2(sizeDelta.x * (1 - pivot.x), sizeDelta.y * (1 - pivot.y));
        set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += new Vector2(d.x * pivot.x, d.y * pivot.y); }
    }
    public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    public void SetSizeWithCurrentAnchors(Axis axis, float size) => sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size) => SetSizeWithCurrentAnchors(edge <= Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
    public void GetLocalCorners(Vector3[] corners)
    {
        var r = rect;
        corners[0] = new Vector3(r.xMin, r.yMin, 0); corners[1] = new Vector3(r.xMin, r.yMax, 0);
        corners[2] = new Vector3(r.xMax, r.yMax, 0); corners[3] = new Vector3(r.xMax, r.yMin, 0);
    }
    public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
}
