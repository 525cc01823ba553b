using System;
using System.Collections.Generic;

namespace LansaLix
{
    /// <summary>
    /// Finds types by name (full name, or simple name for types outside any namespace) and
    /// remembers the answer, found or not.
    /// </summary>
    public static class TypeNameCache
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static Type GetType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }

            lock (_types)
            {
                if (_types.TryGetValue(typeName, out Type cached))
                {
                    return cached;
                }

                Type type = Type.GetType(typeName);
                if (type == null)
                {
                    foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        type = assembly.GetType(typeName);
                        if (type != null)
                        {
                            break;
                        }
                    }
                }

                _types[typeName] = type;
                return type;
            }
        }
    }
}
