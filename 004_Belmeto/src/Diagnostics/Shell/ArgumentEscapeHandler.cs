using System;
using System.Diagnostics.CodeAnalysis;

namespace Belmeto.Diagnostics.Shell {
    /// <summary>
    /// Delegate that defines how arguments shall be escaped
    /// </summary>
    public delegate string ArgumentEscapeHandler(string argument);
}
