// Stand-in for the Unity editor's own start-up and menu bar: runs [InitializeOnLoad] code, [MenuItem] commands
// (their validate function first) and [OnOpenAsset] handlers of the given assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEditor.Callbacks;

namespace UnityStandIn
{
    public static class EditorRunner
    {
        const BindingFlags Static = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly List<Assembly> assemblies = new List<Assembly>();
        static readonly HashSet<Type> loaded = new HashSet<Type>();

        static IEnumerable<MethodInfo> Methods() =>
            assemblies.SelectMany(a => Types(a)).SelectMany(t => t.GetMethods(Static));

        // Invokes and lets the method's own exception through, not the reflection wrapper.
        static object Call(MethodInfo m, object[] args)
        {
            try { return m.Invoke(null, args); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                return null;
            }
        }

        static Type[] Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        public static void RunInitializeOnLoad(params Assembly[] list)
        {
            foreach (var a in list)
                if (!assemblies.Contains(a)) assemblies.Add(a);
            foreach (var a in list)
            {
                foreach (var t in Types(a).Where(t => t.IsDefined(typeof(InitializeOnLoadAttribute), false)))
                {
                    if (loaded.Add(t)) RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    else if (t.TypeInitializer != null) RunAgain(t.TypeInitializer);
                }
                foreach (var m in Types(a).SelectMany(t => t.GetMethods(Static)).Where(m => m.IsDefined(typeof(InitializeOnLoadMethodAttribute), false)))
                    Call(m, null);
            }
        }

        // A later editor start in the same process is a domain reload: Unity runs the static constructor again
        // (reflection would not run it twice, a call to it does).
        static void RunAgain(ConstructorInfo typeInitializer)
        {
            var m = new DynamicMethod("DomainReload", null, Type.EmptyTypes, typeInitializer.Module, true);
            var il = m.GetILGenerator();
            il.Emit(OpCodes.Call, typeInitializer);
            il.Emit(OpCodes.Ret);
            m.CreateDelegate<Action>()();
        }

        /// <summary>The domain reload of a new editor start, for TYPES: their static fields begin anew (for the tests,
        /// which start the editor many times in one process).</summary>
        public static void Reload(params Type[] types)
        {
            foreach (var t in types)
            {
                foreach (var f in t.GetFields(Static).Where(f => !f.IsLiteral && !f.IsInitOnly))
                    f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                if (t.TypeInitializer != null) RunAgain(t.TypeInitializer);
            }
        }

        static IEnumerable<(MethodInfo method, MenuItem item)> MenuItems() =>
            Methods().SelectMany(m => m.GetCustomAttributes<MenuItem>(false).Select(a => (m, a)));

        public static IEnumerable<string> MenuPaths() =>
            MenuItems().Where(x => !x.item.validate).OrderBy(x => x.item.priority).Select(x => x.item.menuItem).Distinct();

        public static bool RunMenu(string path)
        {
            var items = MenuItems().Where(x => x.item.menuItem == path).ToList();
            var command = items.FirstOrDefault(x => !x.item.validate).method;
            if (command == null)
            {
                Runtime.Log("menu " + path + ": no such menu item");
                return false;
            }
            var check = items.FirstOrDefault(x => x.item.validate).method;
            if (check != null && !(bool)Call(check, null))
            {
                Runtime.Log("menu " + path + ": not available now");
                return false;
            }
            Runtime.Log("menu " + path);
            Call(command, null);
            return true;
        }

        // Calls the [OnOpenAsset] handlers with the asset's instance id until one handles it.
        public static bool OpenAsset(UnityEngine.Object asset)
        {
            EditorUtility.Remember(asset);
            foreach (var m in Methods().Where(m => m.IsDefined(typeof(OnOpenAssetAttribute), false)))
            {
                var args = m.GetParameters().Length == 2 ? new object[] { asset.GetInstanceID(), 0 } : new object[] { asset.GetInstanceID() };
                if (Call(m, args) is bool done && done) return true;
            }
            Runtime.Log("open " + asset.name + ": no handler");
            return false;
        }
    }
}
