// Stand-in for the Unity engine (UnityEngine): the MonoBehaviour life cycle. Messages are found by name with reflection
// (any access modifier, declared anywhere between the script class and MonoBehaviour) and called as Unity does:
// Awake then OnEnable per component when it is added to an active object or when its object first becomes active in
// the hierarchy; OnDisable when disabled or deactivated; OnDisable then OnDestroy when destroyed (OnDestroy only after
// Awake ran). Start (also as an IEnumerator coroutine), Update, LateUpdate and FixedUpdate are called by EngineLoop.
// Exceptions thrown by script code are logged with Debug.LogException and do not stop the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class MessageCache
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<(Type, string, Type), MethodInfo> s_Cache = new Dictionary<(Type, string, Type), MethodInfo>();

        /// <summary>The message method `name` taking no argument (argType null) or one argument of argType.</summary>
        internal static MethodInfo Find(Type type, string name, Type argType)
        {
            var key = (type, name, argType);
            MethodInfo found;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out found)) return found;
            }
            Type[] parameters = argType == null ? Type.EmptyTypes : new[] { argType };
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethod(name, Flags, null, parameters, null);
                if (found != null && !found.IsGenericMethodDefinition) break;
                found = null;
            }
            lock (s_Cache)
            {
                s_Cache[key] = found;
            }
            return found;
        }

        internal static bool Has(MonoBehaviour mb, string name)
        {
            return Find(mb.GetType(), name, null) != null;
        }

        internal static MethodInfo FindCoroutineMethod(Type type, string name, bool withArgument)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                    if (m.GetParameters().Length == (withArgument ? 1 : 0)) return m;
                }
            }
            return null;
        }

        /// <summary>Calls the message if the script has it; returns what it returned. Exceptions are logged.</summary>
        internal static object Send(MonoBehaviour mb, string name)
        {
            MethodInfo m = Find(mb.GetType(), name, null);
            if (m == null) return null;
            return Invoke(mb, m, null);
        }

        internal static void Send(MonoBehaviour mb, string name, bool arg)
        {
            MethodInfo m = Find(mb.GetType(), name, typeof(bool));
            if (m == null) return;
            Invoke(mb, m, new object[] { arg });
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }
    }

    internal static class LifeCycle
    {
        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null) return;
            EngineLoop.RegisterBehaviour(mb);
            if (c.m_GameObject.activeInHierarchy) AwakeAndEnable(mb);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                MessageCache.Send(mb, "Awake");
            }
            if (mb.m_Destroyed || mb.m_GameObject == null) return;
            if (mb.m_Enabled && !mb.m_EnableCalled && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnableCalled = true;
                MessageCache.Send(mb, "OnEnable");
            }
        }

        /// <summary>The object became active in the hierarchy: Awake/OnEnable for it and its active children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed) AwakeAndEnable(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                if (!go.activeInHierarchy) return;
                GameObject cg = child.m_GameObject;
                if (cg != null && cg.m_ActiveSelf && !cg.m_Destroyed) Activate(cg);
            }
        }

        /// <summary>The object stopped being active in the hierarchy: OnDisable and coroutines stopped, for it and its children.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = false;
                    MessageCache.Send(mb, "OnDisable");
                }
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                GameObject cg = child.m_GameObject;
                if (cg != null && cg.m_ActiveSelf && !cg.m_Destroyed) Deactivate(cg);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.m_Destroyed || mb.m_GameObject == null) return;
            if (!mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled)
            {
                if (!mb.m_Awoken) AwakeAndEnable(mb);
                else if (!mb.m_EnableCalled)
                {
                    mb.m_EnableCalled = true;
                    MessageCache.Send(mb, "OnEnable");
                }
            }
            else if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                MessageCache.Send(mb, "OnDisable");
            }
        }

        internal static void ComponentDestroyed(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || mb.m_Destroyed) return;
            if (mb.m_EnableCalled)
            {
                mb.m_EnableCalled = false;
                MessageCache.Send(mb, "OnDisable");
            }
            mb.StopAllCoroutines();
            if (mb.m_Awoken)
            {
                mb.m_Awoken = false;
                MessageCache.Send(mb, "OnDestroy");
            }
        }

        /// <summary>Start once, before the first Update, for every awake, enabled, active script that has not started.</summary>
        internal static void CallStart(MonoBehaviour mb)
        {
            mb.m_Started = true;
            object result = MessageCache.Send(mb, "Start");
            IEnumerator routine = result as IEnumerator;
            if (routine != null && !mb.m_Destroyed && mb.isActiveAndEnabled) mb.StartCoroutine(routine);
        }

        /// <summary>Sends a message to the scripts of the given object that are awake and active.</summary>
        internal static void SendToObject(GameObject go, string name)
        {
            if (go == null || go.m_Destroyed || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed && mb.m_Awoken) MessageCache.Send(mb, name);
            }
        }
    }
}
