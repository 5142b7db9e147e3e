using System;

namespace Belmeto.Data.Tree {

    /// <summary>
    /// State flags used while building a tree
    /// </summary>
    [Flags]
    public enum BuildTreeFlags : long {

        /// <summary>
        /// No state
        /// </summary>
        None = 0L,

        /// <summary>
        /// Item already processed
        /// </summary>
        Processed = 1L,

        /// <summary>
        /// Item removed
        /// </summary>
        Removed = 2L
    }
}
