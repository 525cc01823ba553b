// Stand-in for the Unity engine (UnityEngine): ScriptableObject, a data object outside any GameObject.
// CreateInstance constructs it and sends Awake then OnEnable (found by name, any access modifier, as for scripts);
// Destroy sends OnDisable then OnDestroy.
using System;
using System.Reflection;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + (type != null ? type.Name : "null") + " couldn't be created because it is not a non-abstract ScriptableObject type.");
                return null;
            }
            ScriptableObject so = Construct(type);
            AfterCreate(so);
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        internal static ScriptableObject Construct(Type type)
        {
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }

        internal static void AfterCreate(ScriptableObject so)
        {
            Send(so, "Awake");
            if (!so.m_Destroyed) Send(so, "OnEnable");
        }

        private static void Send(ScriptableObject so, string message)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                MessageCache.Invoke(so, m, null);
                return;
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            Send(this, "OnDisable");
            Send(this, "OnDestroy");
            m_Destroyed = true;
        }
    }
}
