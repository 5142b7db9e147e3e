/*
 * A container node with a default Item that groups several trees under one parent. Create and
 * Unlink move nodes in and out only through Parent.
 */
using System.Collections.Generic;

namespace Belmeto.Data.Tree
{
  public class TreeRoot<T>: TreeItem<T>, IEnumerable<TreeItem<T>>
  {
    public TreeRoot()
    {
    }

    public static TreeItem<T> Create(IEnumerable<TreeItem<T>> roots)
    {
      TreeRoot<T> root = new TreeRoot<T>();
      foreach(TreeItem<T> treeItem in roots)
      {
        // Reparenting also removes each item from any former parent.
        treeItem.Parent = root;
      }
      return root;
    }

    public new TreeRoot<T> Clone()
    {
      TreeRoot<T> newRoot = new TreeRoot<T>
                            {
                              Parent = null
                            };
      foreach(TreeItem<T> child in Children)
      {
        child.Clone(newRoot);
      }
      return newRoot;
    }

    public void Unlink()
    {
      // A copy is taken because each Parent assignment removes the item from Children.
      foreach(TreeItem<T> treeItem in Children.ToArray())
      {
        treeItem.Parent = null;
      }
    }
  }
}
