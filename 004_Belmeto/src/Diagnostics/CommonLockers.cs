using System;

namespace Belmeto.Diagnostics
{
    /// <summary>
    /// Shared lock object for console output; nothing in these files takes it.
    /// </summary>
    internal class CommonLockers
    {
        public static object Console = new object();
    }
}
