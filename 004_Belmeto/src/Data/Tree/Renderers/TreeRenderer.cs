/*
 * Base for tree renderers that work in layered passes: it hands LayerTreeWalker a fresh
 * LayerRunner for the argument type, with one root or several.
 */
using System.Collections.Generic;

namespace Belmeto.Data.Tree.Renderers
{
  public abstract class TreeRenderer<T, TArg>: LayerTreeWalker<T, TArg>
  where TArg: TreeItemFoundEventArgs<T>, new()
  {
    protected TreeRenderer(TreeItem<T> root)
    : base(new LayerRunner<TArg>(), root)
    {
    }

    protected TreeRenderer(List<TreeItem<T>> roots)
    : base(new LayerRunner<TArg>(), roots)
    {
    }
  }
}
