/*
 * Marks public static methods that build process arguments, and finds them by reflection across
 * the executing assembly's exported types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belmeto.Diagnostics.Shell.Drivers
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    internal sealed class ArgsFactoryAttribute : Attribute
    {
        private static List<MethodInfo> _methods;

        public static List<MethodInfo> Methods
        {
            // Scanned on first access and cached; later calls return the same list.
            get { return _methods ?? (_methods = GetMethods()); }
        }

        public static MethodInfo[] GetMethods(Type type)
        {
            return type
                .GetMethods(BindingFlags.Static | BindingFlags.Public)
                .Where(mi => mi.GetCustomAttributes(typeof (ArgsFactoryAttribute), true).Any()).ToArray();
        }

        private static List<MethodInfo> GetMethods()
        {
            // Each exported type contributes its marked public static methods.
            return Assembly.GetExecutingAssembly().GetExportedTypes().SelectMany(GetMethods).ToList();
        }
    }
}
