// Stand-in for Unity's native message calls (Unity engine): finds a message method (OnTriggerEnter, OnPreCull...) by name on each
// MonoBehaviour of an object, with no parameter or one that takes the argument, and calls it as the engine does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Takes the first same-named method with at most one parameter, searching base types and
    /// caching even a miss. A behaviour whose parameter rejects the argument is skipped, and an
    /// exception is logged so the others still run.
    /// </summary>
    internal static class EngineMessages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> s_Cache = new Dictionary<(Type, string), MethodInfo>();

        internal static void Send(GameObject go, string message, object arg)
        {
            if (go == null)
            {
                return;
            }
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null)
                {
                    continue;
                }
                MethodInfo method = Find(mb.GetType(), message);
                if (method == null)
                {
                    continue;
                }
                ParameterInfo[] ps = method.GetParameters();
                if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg))
                {
                    continue;
                }
                try
                {
                    method.Invoke(mb, ps.Length == 0 ? null : new object[] { arg });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, mb);
                }
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out MethodInfo found))
            {
                return found;
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(flags))
                {
                    if (m.Name == name && m.GetParameters().Length <= 1)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_Cache[(type, name)] = found;
            return found;
        }
    }
}
