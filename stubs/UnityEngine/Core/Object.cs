// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object.
// Unity's "fake null": after Destroy (at the end of the frame) or DestroyImmediate an object compares equal to null,
// converts to false and Equals(null) is true. Instantiate clones a GameObject hierarchy (see Cloner.cs) or copies any
// other object (ScriptableObject, Material ...). FindObjectOfType looks through the live, active GameObjects.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int s_NextInstanceID;

        private int m_InstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;

        public Object()
        {
            // Unity gives objects made at run time negative ids.
            m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextInstanceID);
        }

        public virtual string name
        {
            get { return m_Name; }
            set { m_Name = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }

        /// <summary>A member-by-member copy with its own instance id (Instantiate of plain engine objects).</summary>
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_InstanceID = System.Threading.Interlocked.Decrement(ref s_NextInstanceID);
            copy.m_Destroyed = false;
            return copy;
        }

        internal static bool IsNativeNull(Object o) { return (object)o == null || o.m_Destroyed; }

        public override int GetHashCode() { return m_InstanceID; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareBaseObjects(this, other as Object);
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = IsNativeNull(lhs);
            bool rhsNull = IsNativeNull(rhs);
            if (lhsNull || rhsNull) return lhsNull && rhsNull;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
        public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
        public static implicit operator bool(Object exists) { return !IsNativeNull(exists); }

        public override string ToString()
        {
            if (m_Destroyed) return "null";
            return name + " (" + GetType().FullName + ")";
        }

        // ---- destruction ----

        /// <summary>Destroys the object at the end of the current frame (GameObject: with its children; Component: removed from its GameObject).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNativeNull(obj)) return;
            EngineLoop.QueueDestroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNativeNull(obj)) return;
            obj.DestroyNow();
        }

        /// <summary>
        /// This stub ignores allowDestroyingAssets and destroys the object either way. Unity
        /// refuses to destroy an asset unless the argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }

        /// <summary>Runs the destruction: overridden by GameObject and Component for the life cycle.</summary>
        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNativeNull(target)) return;
            GameObject go = target as GameObject;
            if (go == null)
            {
                Component c = target as Component;
                if (c != null) go = c.gameObject;
            }
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        // ---- instantiation ----

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Instantiate(original, null, true, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Cloner.Instantiate(original, parent, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        // ---- finding ----

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in FindObjectsOfTypeInternal(type, false, true)) return o;
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return FindObjectsOfTypeInternal(type, false, false).ToArray();
        }

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            return FindObjectsOfTypeInternal(type, includeInactive, false).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<Object> found = FindObjectsOfTypeInternal(typeof(T), false, false);
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++) result[i] = (T)found[i];
            return result;
        }

        private static List<Object> FindObjectsOfTypeInternal(Type type, bool includeInactive, bool firstOnly)
        {
            List<Object> result = new List<Object>();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject)))
                {
                    result.Add(go);
                    if (firstOnly) return result;
                    continue;
                }
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed || !type.IsInstanceOfType(c)) continue;
                    result.Add(c);
                    if (firstOnly) return result;
                }
            }
            return result;
        }
    }
}
