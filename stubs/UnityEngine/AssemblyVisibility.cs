// Stand-in only: as in the engine's runtime, an assembly loaded from bytes is visible by name to
// Type.GetType("Type, Assembly"); on .NET the name is otherwise looked for on disk only.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class AssemblyVisibility
    {
        [ModuleInitializer]
        internal static void Init()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var wanted = new System.Reflection.AssemblyName(args.Name).Name;
                foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                    if (a.GetName().Name == wanted) return a;
                return null;
            };
        }
    }
}
