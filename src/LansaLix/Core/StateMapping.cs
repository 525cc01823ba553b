using System;
using System.Reflection;

namespace LansaLix.Core
{
    /// <summary>
    /// The callbacks of one state, found on the owning component by name: for a state Foo, the
    /// parameterless methods Foo_Enter, Foo_Update, Foo_LateUpdate and Foo_Exit (any visibility).
    /// A state without one of these methods simply does nothing at that point.
    /// </summary>
    public class StateMapping
    {
        public object state { get; private set; }

        public Action Enter { get; private set; }
        public Action Update { get; private set; }
        public Action LateUpdate { get; private set; }
        public Action Exit { get; private set; }

        public StateMapping(object state, object owner)
        {
            this.state = state;
            string prefix = state.ToString();
            Enter = FindCallback(owner, prefix + "_Enter");
            Update = FindCallback(owner, prefix + "_Update");
            LateUpdate = FindCallback(owner, prefix + "_LateUpdate");
            Exit = FindCallback(owner, prefix + "_Exit");
        }

        private static Action FindCallback(object owner, string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Private methods of base classes are only found on the class that declares them.
            for (Type type = owner.GetType(); type != null; type = type.BaseType) {
                MethodInfo method = type.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (method != null && method.ReturnType == typeof(void)) {
                    return (Action)Delegate.CreateDelegate(typeof(Action), owner, method);
                }
            }
            return null;
        }

        public override string ToString()
        {
            return state?.ToString() ?? "(none)";
        }
    }
}
