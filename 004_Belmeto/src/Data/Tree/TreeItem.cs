/*
 * Models a node of a generic tree: an Item fixed at construction, a Children list and a Parent
 * link. SetParent keeps the Parent link in step with the parent's Children. Add, Clone, Remove and
 * TreeRoot attach or detach nodes only by assigning Parent, so a node leaves its old parent's list
 * when it joins a new one. Filter builds pruned copies, Find searches depth first, and ForEach and
 * ToLinear visit nodes in pre-order with their level and sibling index. The extension methods
 * report subtree counts through TreeInfo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using log4net;

namespace Belmeto.Data.Tree
{
  [DebuggerDisplay("TreeItem: Children: {Children.Count} - {Item}")]
  public class TreeItem<T>: IEnumerable<TreeItem<T>>, ITreeItem, IEnumerable<ITreeItem>
  {
    private static readonly ILog Log = LogManager.GetLogger("TreeItem");
    private TreeItem<T> _parent;

    /// <summary>
    /// A null item is rejected. The protected constructor below leaves Item at its default and is
    /// what TreeRoot uses.
    /// </summary>
    public TreeItem(T item)
      : this()
    {
      if(item == null)
      {
        throw new ArgumentNullException("item");
      }
      Item = item;
      BuildFlags = BuildTreeFlags.None;
    }

    protected TreeItem()
    {
    }

    /// <summary>
    /// SetParent edits this list; adding to it directly does not set the child's Parent.
    /// </summary>
    public List<TreeItem<T>> Children { get; } = new List<TreeItem<T>>();

    public BuildTreeFlags BuildFlags { get; set; }

    public bool IsDestroyed { get; private set; }

    public T Item { get; }

    public TreeItem<T> Parent
    {
      get
      {
        return _parent;
      }

      set
      {
        SetParent(value);
      }
    }

    IList ITreeItem.Children
    {
      get
      {
        return Children;
      }
    }

    object ITreeItem.Item
    {
      get
      {
        return Item;
      }
    }

    ITreeItem ITreeItem.Parent
    {
      get
      {
        return Parent;
      }
    }

    public static List<TreeItem<T>> Filter(IList<TreeItem<T>> treeItems, Func<T, bool> predicate)
    {
      List<TreeItem<T>> result = new List<TreeItem<T>>();
      foreach(TreeItem<T> treeItem in treeItems)
      {
        TreeItem<T> filter = Filter(treeItem, predicate);
        if(filter != null)
        {
          result.Add(filter);
        }
      }
      return result;
    }

    /// <summary>
    /// Builds a new, parentless copy that shares Item references. A rejected node drops its whole
    /// subtree: if B fails under A, a match C below B is lost too. A null predicate keeps every
    /// node.
    /// </summary>
    public static TreeItem<T> Filter(TreeItem<T> treeItem, Func<T, bool> predicate)
    {
      if(predicate != null && !predicate(treeItem.Item))
      {
        return null;
      }
      TreeItem<T> result = new TreeItem<T>(treeItem.Item);

      foreach(TreeItem<T> child in treeItem.Children)
      {
        TreeItem<T> filteredChild = Filter(child, predicate);
        if(filteredChild != null)
        {
          result.Add(filteredChild);
        }
      }
      return result;
    }

    /// <summary>
    /// Moves the item out of its former parent's Children, if it had one, before appending it here.
    /// </summary>
    public void Add(TreeItem<T> item)
    {
      item.Parent = this;
    }

    /// <summary>
    /// The copy is attached to the given parent, and each child is cloned under the copy
    /// recursively. BuildFlags are not carried over; the new node gets None.
    /// </summary>
    public virtual TreeItem<T> Clone(TreeItem<T> parent)
    {
      TreeItem<T> treeItem = new TreeItem<T>(Item)
                               {
                                 Parent = parent
                               };
      List<TreeItem<T>> children = Children.ToArray().ToList();
      foreach(TreeItem<T> child in children)
      {
        child.Clone(treeItem);
      }
      return treeItem;
    }

    public TreeItem<T> Filter(Func<T, bool> predicate)
    {
      return Filter(this, predicate);
    }

    /// <summary>
    /// Pre-order, first match wins. Nodes with a null Item, such as a TreeRoot, are not tested but
    /// their children still are.
    /// </summary>
    public TreeItem<T> Find(Predicate<T> match)
    {
      if((Item != null) && match(Item))
      {
        return this;
      }
      foreach(TreeItem<T> child in Children)
      {
        TreeItem<T> result = child.Find(match);
        if(result != null)
        {
          return result;
        }
      }
      return null;
    }

    public TreeItem<T> Find(Predicate<TreeItem<T>> match)
    {
      if(match(this))
      {
        return this;
      }
      foreach(TreeItem<T> child in Children)
      {
        TreeItem<T> result = child.Find(match);
        if(result != null)
        {
          return result;
        }
      }
      return null;
    }

    /// <summary>
    /// The action sees this node at the given level and idx. Children get level + 1 and a 1-based
    /// index, so a root called with (0, 0) has children at (1, 1), (1, 2) and so on. Children are
    /// copied first so the action may reparent nodes.
    /// </summary>
    public void ForEach(Action<TreeItem<T>, int, int> action, int level, int idx)
    {
      action(this, level, idx);
      idx = 0;
      Children.ToList().ForEach(child => child.ForEach(action, level + 1, ++idx));
    }

    /// <summary>
    /// Enumerates only direct children, not the whole subtree.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return Children.GetEnumerator();
    }

    /// <summary>
    /// Detaches the node and flags it destroyed. With deep set, each child detaches from this node
    /// in turn, so the node ends with no children. The copy via ToList is needed because each
    /// child's Remove edits Children.
    /// </summary>
    public void Remove(bool deep = true)
    {
      Parent = null;
      IsDestroyed = true;
      if(deep)
      {
        Children.ToList().ForEach(child => child.Remove());
      }
    }

    public void ToLinear(List<TreeItem<T>> target)
    {
      ForEach((item, level, idx) => target.Add(item), 0, 0);
    }

    public List<TreeItem<T>> ToLinear()
    {
      List<TreeItem<T>> result = new List<TreeItem<T>>();
      ToLinear(result);
      return result;
    }

    IEnumerator<TreeItem<T>> IEnumerable<TreeItem<T>>.GetEnumerator()
    {
      return Children.GetEnumerator();
    }

    IEnumerator<ITreeItem> IEnumerable<ITreeItem>.GetEnumerator()
    {
      return Children.GetEnumerator();
    }

    protected void Add(T entry)
    {
      Add(new TreeItem<T>(entry));
    }

    /// <summary>
    /// Setting the same parent again removes and re-adds the node, which moves it to the end of its
    /// siblings.
    /// </summary>
    private void SetParent(TreeItem<T> value)
    {
      _parent?.Children.Remove(this);
      _parent = value;
      _parent?.Children.Add(this);
    }
  }

  public static class TreeItemExtensions
  {
    [Obsolete("Use TreeInfo instead")]
    public static int Count(this ITreeItem root)
    {
      return Count(root, true);
    }

    [Obsolete("Use TreeInfo instead")]
    public static int Count(this ITreeItem root, bool countRoot)
    {
      // A null root yields -1 here, while TreeInfo yields null.
      if(root == null)
      {
        return -1;
      }
      return TreeInfo(root, countRoot).Count;
    }

    public static TreeInfo TreeInfo(this ITreeItem root)
    {
      return TreeInfo(root, true);
    }

    public static TreeInfo TreeInfo(this ITreeItem root, bool countRoot)
    {
      if(root == null)
      {
        return null;
      }
      return new TreeInfo(root, countRoot);
    }
  }
}
