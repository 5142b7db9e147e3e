/*
 * A list of root nodes that offers whole-forest search, pre-order traversal, flattening and
 * cloning by delegating to each root.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using log4net;

namespace Belmeto.Data.Tree
{
  public class TreeItemList<T>: List<TreeItem<T>>
  {
    private static readonly ILog Log = LogManager.GetLogger("TreeItemList");

    public TreeItemList()
    {
    }

    public TreeItemList(IEnumerable<TreeItem<T>> collection)
    : base(collection)
    {
    }

    public TreeItemList<T> Clone()
    {
      // Each clone is attached to its original root's Parent. When a root has a parent, the copy
      // is therefore also added to that parent's Children.
      List<TreeItem<T>> roots = this.Select(root => root.Clone(root.Parent)).ToList();

      return new TreeItemList<T>(roots);
    }

    public TreeRoot<T> ConvertToTreeRoot()
    {
      TreeRoot<T> root = new TreeRoot<T>();
      // Flattens every node in pre-order and makes a fresh copy of each a direct child of one
      // TreeRoot, so the result is a single level.
      ToLinear().ForEach(ti => new TreeItem<T>(ti.Item){Parent = root});
      return root;
    }

    public TreeItem<T> Find(Predicate<TreeItem<T>> match)
    {
      foreach(TreeItem<T> root in this)
      {
        TreeItem<T> result = root.Find(match);
        if(result != null)
        {
          return result;
        }
      }
      return null;
    }

    public void ForEach(Action<TreeItem<T>, int, int> action)
    {
      int idx = 0;
      TreeItem<T>[] roots = ToArray();
      foreach(TreeItem<T> item in roots)
      {
        // Roots start at level 1 with 1-based indexes.
        item.ForEach(action, 1, ++idx);
      }
    }

    public List<TreeItem<T>> ToLinear()
    {
      List<TreeItem<T>> result = new List<TreeItem<T>>();
      // A one-argument lambda binds to List<T>.ForEach, so each root's subtree is appended in root
      // order.
      ForEach(item => item.ToLinear(result));
      return result;
    }
  }
}
