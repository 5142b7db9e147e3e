using System;
using System.Collections;
using System.Collections.Generic;

namespace Belmeto.Data.Tree {

    /// <summary>
    /// Item of a tree node
    /// </summary>
    public interface ITreeItem : IEnumerable<ITreeItem> {

        /// <summary>
        /// Children collection of current tree node
        /// </summary>
        IList Children { get; }

        /// <summary>
        /// Actual item
        /// </summary>
        Object Item { get; }

        /// <summary>
        /// Parent item (or null)
        /// </summary>
        ITreeItem Parent { get; }
    }
}
