// Stand-in for the Unity engine (UnityEngine): Transform, position/rotation/scale in a real parent-child hierarchy.
// Local values are stored; world values are worked out through the parents (plain TRS composition). Re-parenting
// keeps world values when asked, moves the object in its new parent's child list, and runs Awake/OnEnable or
// OnDisable when that changes whether the object is active in the hierarchy. Enumerating a Transform yields its children.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
        private Vector3 m_EulerHint;
        private bool m_EulerHintValid;

        protected Transform() { }

        // ---- local values (RectTransform keeps x/y of the local position through its anchoring) ----

        internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
        internal virtual void SetLocalPosition(Vector3 value) { m_LocalPosition = value; }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; m_EulerHintValid = false; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_EulerHintValid ? m_EulerHint : m_LocalRotation.eulerAngles; }
            set
            {
                m_LocalRotation = Quaternion.Euler(value);
                m_EulerHint = value;
                m_EulerHintValid = true;
            }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return TransformPoint(new Vector3(0f, 0f, 0f)); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                // Multiplies the per-axis scales down the parent chain and leaves rotation out, so
                // under a rotated parent with non-uniform scale the result can differ from Unity,
                // which derives lossyScale from the world matrix; SetParent keeps world scale by
                // way of this figure too.
                Vector3 p = m_Parent.lossyScale;
                return new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
            }
        }

        private Vector3 LocalToParent(Vector3 p)
        {
            return GetLocalPosition() + m_LocalRotation * new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z);
        }

        private Vector3 ParentToLocal(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - GetLocalPosition());
            return new Vector3(SafeDiv(v.x, m_LocalScale.x), SafeDiv(v.y, m_LocalScale.y), SafeDiv(v.z, m_LocalScale.z));
        }

        private static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = LocalToParent(position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return ParentToLocal(p);
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_LocalRotation * new Vector3(vector.x * m_LocalScale.x, vector.y * m_LocalScale.y, vector.z * m_LocalScale.z);
            return m_Parent == null ? v : m_Parent.TransformVector(v);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            v = Quaternion.Inverse(m_LocalRotation) * v;
            return new Vector3(SafeDiv(v.x, m_LocalScale.x), SafeDiv(v.y, m_LocalScale.y), SafeDiv(v.z, m_LocalScale.z));
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Vector3 origin = TransformPoint(new Vector3(0f, 0f, 0f));
                return FromColumns(TransformVector(new Vector3(1f, 0f, 0f)), TransformVector(new Vector3(0f, 1f, 0f)),
                    TransformVector(new Vector3(0f, 0f, 1f)), origin);
            }
        }

        private static Matrix4x4 FromColumns(Vector3 c0, Vector3 c1, Vector3 c2, Vector3 c3)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = c0.x; m.m10 = c0.y; m.m20 = c0.z; m.m30 = 0f;
            m.m01 = c1.x; m.m11 = c1.y; m.m21 = c1.z; m.m31 = 0f;
            m.m02 = c2.x; m.m12 = c2.y; m.m22 = c2.z; m.m32 = 0f;
            m.m03 = c3.x; m.m13 = c3.y; m.m23 = c3.z; m.m33 = 1f;
            return m;
        }

        public void Translate(Vector3 translation)
        {
            position = position + TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = m_LocalRotation * Quaternion.Euler(eulers);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index)
        {
            // Out-of-range indexes throw ArgumentOutOfRangeException here, whereas Unity throws a
            // UnityException with the same message, so code that catches UnityException will not
            // catch this one.
            if (index < 0 || index >= m_Children.Count) throw new ArgumentOutOfRangeException("index", "Transform child out of bounds");
            return m_Children[index];
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_Parent)) return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of " + name + " to one of its own children.");
                return;
            }
            GameObject go = m_GameObject;
            bool wasActive = go != null && go.activeInHierarchy;
            Vector3 worldPos = default(Vector3);
            Quaternion worldRot = default(Quaternion);
            Vector3 worldScale = default(Vector3);
            if (worldPositionStays)
            {
                worldPos = position;
                worldRot = rotation;
                worldScale = lossyScale;
            }
            Transform oldParent = m_Parent;
            // an object taken out of a hierarchy stays in that hierarchy's scene
            if (oldParent != null && go != null && oldParent.m_GameObject != null) go.m_Scene = oldParent.m_GameObject.scene;
            if (oldParent != null) oldParent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null) parent.m_Children.Add(this);
            if (worldPositionStays)
            {
                rotation = worldRot;
                if (parent == null) m_LocalScale = worldScale;
                else
                {
                    Vector3 ps = parent.lossyScale;
                    m_LocalScale = new Vector3(SafeDiv(worldScale.x, ps.x), SafeDiv(worldScale.y, ps.y), SafeDiv(worldScale.z, ps.z));
                }
                position = worldPos;
            }
            if (oldParent != null) LifeCycle.SendToObject(oldParent.m_GameObject, "OnTransformChildrenChanged");
            if (parent != null) LifeCycle.SendToObject(parent.m_GameObject, "OnTransformChildrenChanged");
            if (go == null || go.m_Destroyed) return;
            bool nowActive = go.activeInHierarchy;
            if (wasActive && !nowActive) LifeCycle.Deactivate(go);
            else if (!wasActive && nowActive) LifeCycle.Activate(go);
        }

        internal void RemoveChild(Transform child)
        {
            m_Children.Remove(child);
        }

        /// <summary>Puts this transform in place of `old` (same parent slot, children and local values).</summary>
        internal void TakeOverFrom(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (m_Parent != null)
            {
                int i = m_Parent.m_Children.IndexOf(old);
                if (i >= 0) m_Parent.m_Children[i] = this;
                else m_Parent.m_Children.Add(this);
            }
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = this;
                m_Children.Add(child);
            }
            old.m_Children.Clear();
            old.m_Parent = null;
        }

        public Transform Find(string n)
        {
            if (n == null) throw new ArgumentNullException("n");
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject != null && !child.m_GameObject.m_Destroyed && child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public bool IsChildOf(Transform parent)
        {
            if ((object)parent == null) return false;
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, parent)) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_Children.ToArray()) child.SetParent(null, true);
        }

        private List<Transform> SiblingList()
        {
            if (m_Parent != null) return m_Parent.m_Children;
            return null;
        }

        public int GetSiblingIndex()
        {
            List<Transform> siblings = SiblingList();
            if (siblings != null) return siblings.IndexOf(this);
            return EngineLoop.RootIndex(m_GameObject);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = SiblingList();
            // A root object (no parent) is left where it is, unlike Unity, where SetSiblingIndex,
            // SetAsFirstSibling and SetAsLastSibling also reorder root objects in the scene;
            // GetSiblingIndex still reports a root index.
            if (siblings == null) return;
            siblings.Remove(this);
            if (index < 0) index = 0;
            if (index > siblings.Count) index = siblings.Count;
            siblings.Insert(index, this);
            LifeCycle.SendToObject(m_Parent.m_GameObject, "OnTransformChildrenChanged");
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling()
        {
            List<Transform> siblings = SiblingList();
            if (siblings != null) SetSiblingIndex(siblings.Count - 1);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates a copy of the child list taken at the call, so children re-parented or
            // added during a foreach are neither skipped nor seen, whereas Unity's enumerator
            // reads children by index as it goes and can skip some when they are moved away
            // mid-loop.
            return m_Children.ToArray().GetEnumerator();
        }
    }
}
