using System;

namespace Belmeto.Data.Tree {

    /// <summary>
    /// Event handler for found event
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void TreeItemFoundEventHandler<T>(Object sender, TreeItemFoundEventArgs<T> e);

    /// <summary>
    /// Event handler for tree item found event
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void TreeItemFoundEventHandler(Object sender, TreeItemFoundEventArgs e);
}
