/*
 * Checks the assemblies already loaded in the current AppDomain once, in the static constructor.
 * It sets IsRunningFromNUnit when any full name starts with nunit.framework.
 */
using System;

namespace Belmeto.Sys {
    public static class UnitTestDetector {
        static UnitTestDetector() {
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                if (a.FullName.ToLowerInvariant().StartsWith("nunit.framework")) {
                    IsRunningFromNUnit = true;
                    break;
                }
            }
        }

        public static bool IsRunningFromNUnit { get; }
    }
}
