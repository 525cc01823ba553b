// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate does.
// A GameObject (or a component of one) is cloned with its whole hierarchy: every child GameObject, the Transform /
// RectTransform values, every component. The fields of the components are copied the way Unity's serializer copies
// them: instance fields (public and private, not [NonSerialized], not readonly) of serializable types (primitives,
// enums, strings, engine objects, structs, [Serializable] classes, arrays and List<T> of those) are deep-copied, with
// ISerializationCallbackReceiver called around it; other fields (dictionaries, delegates, interfaces ...) keep what
// the clone's constructor put there. References to objects inside the cloned hierarchy are remapped to their
// clones; references outside stay. The clone gets Awake/OnEnable once it is placed (if active). A ScriptableObject is copied the same way (then Awake/OnEnable);
// other engine objects (Material ...) are copied member by member with their collections duplicated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        private const int MaxDepth = 10;
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private sealed class RefComparer : IEqualityComparer<object>
        {
            public static readonly RefComparer Instance = new RefComparer();
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, bool hasPosRot, Vector3 pos, Quaternion rot)
        {
            if (Object.IsNativeNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            if (sourceGo == null)
            {
                Component c = original as Component;
                if (c != null) sourceGo = c.m_GameObject;
            }
            if (sourceGo != null) return CloneHierarchy(original, sourceGo, parent, worldSpace, hasPosRot, pos, rot);
            return CloneObject(original);
        }

        // ---- GameObject hierarchies ----

        private static Object CloneHierarchy(Object original, GameObject sourceRoot, Transform parent, bool worldSpace, bool hasPosRot, Vector3 pos, Quaternion rot)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(RefComparer.Instance);
            List<Component> sources = new List<Component>();
            GameObject root = CloneGameObject(sourceRoot, map, sources);
            root.name = sourceRoot.name + "(Clone)";

            foreach (Component src in sources)
            {
                Component dst = (Component)map[src];
                CopyObjectFields(src, dst, map);
            }

            Transform rt = root.m_Transform;
            Transform st = sourceRoot.m_Transform;
            if (!Object.IsNativeNull(parent))
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
            }
            if (hasPosRot)
            {
                rt.position = pos;
                rt.rotation = rot;
            }
            else if (rt.m_Parent == null || worldSpace)
            {
                Vector3 worldScale = st.lossyScale;
                rt.rotation = st.rotation;
                if (rt.m_Parent != null)
                {
                    Vector3 ps = rt.m_Parent.lossyScale;
                    rt.m_LocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                }
                rt.position = st.position;
            }

            foreach (Component src in sources)
            {
                MonoBehaviour mb = map[src] as MonoBehaviour;
                if (mb != null) EngineLoop.RegisterBehaviour(mb);
            }
            if (root.activeInHierarchy) LifeCycle.Activate(root);
            if (!Object.IsNativeNull(parent)) LifeCycle.SendToObject(parent.m_GameObject, "OnTransformChildrenChanged");
            return (Object)map[original];
        }

        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        private static GameObject CloneGameObject(GameObject src, Dictionary<object, object> map, List<Component> sources)
        {
            Transform st = src.m_Transform;
            GameObject dst = new GameObject(src.name, st is RectTransform);
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.layer = src.layer;
            dst.tag = src.tag;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;

            Transform dt = dst.m_Transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            RectTransform srt = st as RectTransform;
            if (srt != null) ((RectTransform)dt).CopyLayoutFrom(srt);

            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = dst.CreateComponent(c.GetType());
                copy.hideFlags = c.hideFlags;
                Behaviour sb = c as Behaviour;
                if (sb != null) ((Behaviour)copy).m_Enabled = sb.m_Enabled;
                dst.m_Components.Add(copy);
                map[c] = copy;
                sources.Add(c);
            }

            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject == null || child.m_GameObject.m_Destroyed) continue;
                GameObject childCopy = CloneGameObject(child.m_GameObject, map, sources);
                childCopy.m_Transform.m_Parent = dt;
                dt.m_Children.Add(childCopy.m_Transform);
            }
            return dst;
        }

        // ---- other objects ----

        private static Object CloneObject(Object original)
        {
            ScriptableObject so = original as ScriptableObject;
            if (so != null)
            {
                ScriptableObject copy = ScriptableObject.Construct(original.GetType());
                Dictionary<object, object> map = new Dictionary<object, object>(RefComparer.Instance);
                map[original] = copy;
                CopyObjectFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                copy.hideFlags = original.hideFlags;
                ScriptableObject.AfterCreate(copy);
                return copy;
            }
            // Unity copies such objects (a Material, for instance) through its own native copy.
            // Here the clone is a shallow copy: only top-level arrays, List, Dictionary and
            // HashSet fields get new containers, and those containers are shallow too. Any other
            // reference field, and every element of a duplicated container, stays shared with the
            // original.
            Object clone = original.ShallowCopy();
            foreach (FieldInfo f in AllInstanceFields(clone.GetType()))
            {
                if (f.IsInitOnly && f.FieldType.IsValueType) continue;
                object v = f.GetValue(clone);
                if (v == null || v is string || v is Object) continue;
                object dup = DuplicateCollection(v);
                if (dup != null) f.SetValue(clone, dup);
            }
            clone.name = original.name + "(Clone)";
            return clone;
        }

        private static object DuplicateCollection(object v)
        {
            Array array = v as Array;
            if (array != null) return array.Clone();
            Type t = v.GetType();
            if (!t.IsGenericType) return null;
            Type def = t.GetGenericTypeDefinition();
            if (def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>))
            {
                return Activator.CreateInstance(t, v);
            }
            return null;
        }

        private static readonly Dictionary<Type, List<FieldInfo>> s_AllFields = new Dictionary<Type, List<FieldInfo>>();

        private static List<FieldInfo> AllInstanceFields(Type type)
        {
            List<FieldInfo> list;
            lock (s_AllFields)
            {
                if (s_AllFields.TryGetValue(type, out list)) return list;
            }
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(FieldFlags));
            }
            lock (s_AllFields)
            {
                s_AllFields[type] = list;
            }
            return list;
        }

        // ---- field copying (Unity's serialization rules) ----

        private static readonly Dictionary<Type, FieldInfo[]> s_Plans = new Dictionary<Type, FieldInfo[]>();

        /// <summary>The fields Unity would carry over for this type, from the type up to the engine base classes.</summary>
        private static FieldInfo[] Plan(Type type)
        {
            FieldInfo[] plan;
            lock (s_Plans)
            {
                if (s_Plans.TryGetValue(type, out plan)) return plan;
            }
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
#pragma warning disable SYSLIB0050
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || f.IsLiteral) continue;
#pragma warning restore SYSLIB0050
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            plan = list.ToArray();
            lock (s_Plans)
            {
                s_Plans[type] = plan;
            }
            return plan;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(ValueType) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform) || t == typeof(RectTransform);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsPointer || t.IsByRef || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Nested containers pass this check here: T[][], List<List<T>> and List<T[]> are all
            // counted as serializable and deep-copied. Unity's serializer skips such fields, so in
            // Unity the clone keeps its own default value for them.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            // Any struct counts as serializable here. Unity copies a user-defined struct field
            // only when the struct is marked [Serializable]. Here a struct without the mark is
            // still carried over by CopyValue, which returns the boxed value as it is, so
            // engine-object references inside it are not remapped to the clones.
            if (t.IsValueType) return true;
            if (t.IsAbstract || t.IsInterface || t == typeof(object)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static void CopyObjectFields(object src, object dst, Dictionary<object, object> map)
        {
            ISerializationCallbackReceiver receiver = src as ISerializationCallbackReceiver;
            if (receiver != null) Guard(receiver.OnBeforeSerialize);
            foreach (FieldInfo f in Plan(src.GetType()))
            {
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
            }
            ISerializationCallbackReceiver dstReceiver = dst as ISerializationCallbackReceiver;
            if (dstReceiver != null) Guard(dstReceiver.OnAfterDeserialize);
        }

        private static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static readonly Dictionary<Type, bool> s_PlainStructs = new Dictionary<Type, bool>();

        /// <summary>A struct whose fields are all primitives, enums or such structs: a boxed copy is a full copy.</summary>
        private static bool IsPlainStruct(Type t)
        {
            bool plain;
            lock (s_PlainStructs)
            {
                if (s_PlainStructs.TryGetValue(t, out plain)) return plain;
            }
            plain = true;
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum) continue;
                if (ft.IsValueType && ft != t && IsPlainStruct(ft)) continue;
                plain = false;
                break;
            }
            lock (s_PlainStructs)
            {
                s_PlainStructs[t] = plain;
            }
            return plain;
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null field value stays null in the clone. Unity's serializer fills a null field of
            // a [Serializable] class type with a new default instance instead.
            if (value == null) return null;
            Object engineObject = value as Object;
            if ((object)engineObject != null) // by reference: a destroyed engine object stays a reference too
            {
                object mapped;
                return map.TryGetValue(engineObject, out mapped) ? mapped : engineObject;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (depth > MaxDepth) return null;
            if (t.IsValueType)
            {
                if (IsPlainStruct(t) || !t.IsDefined(typeof(SerializableAttribute), false)) return value;
                object boxed = Activator.CreateInstance(t);
                CopyObjectFields(value, boxed, map);
                return boxed;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList source = (IList)value;
                IList copy = (IList)Activator.CreateInstance(t, source.Count);
                foreach (object item in source) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (!IsSerializableType(t)) return value;
            object instance = NewInstance(t);
            if (instance == null) return value;
            CopyObjectFields(value, instance, map);
            return instance;
        }

        private static object NewInstance(Type t)
        {
            try
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    return Activator.CreateInstance(t, true);
                }
                return RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
