/*
 * Walks a set of root nodes depth first in pre-order and raises ItemFound for each node. Each
 * event carries the depth, a four-space-per-level indent string, the display line, the combined
 * TreeInfo, the sibling index and a running position. The generic subclass re-raises every event
 * with typed arguments through its own ItemFound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belmeto.Data.Tree
{
  public class TreeWalker
  {
    /// <summary>
    /// Held by reference; Roots copies it on first access, so later changes to the list are not
    /// seen after that.
    /// </summary>
    protected List<ITreeItem> OriginalRoots;
    private int _position;
    private TreeInfo _rootInfo;
    private TreeInfo[] _rootInfos;
    private ITreeItem[] _roots;

    /// <summary>
    /// When false, RootInfo and RootInfos return null, so events carry a null RootInfo.
    /// </summary>
    public bool Count { get; set; } = true;

    /// <summary>
    /// When false, the given roots are left out and their children take their place at indent 0.
    /// </summary>
    public bool HandleRoot { get; set; } = true;

    public TreeWalker(ITreeItem root)
    {
      if(root == null)
      {
        throw new ArgumentNullException("root");
      }

      OriginalRoots = new List<ITreeItem>{root};
    }

    public TreeWalker(List<ITreeItem> roots)
    {
      if(roots == null)
      {
        throw new ArgumentNullException("roots");
      }

      OriginalRoots = roots;
    }

    public virtual event TreeItemFoundEventHandler ItemFound;

    public Exception Exception { get; protected set; }

    /// <summary>
    /// Computed on first access and cached for the walker's lifetime; later Run calls reuse it.
    /// </summary>
    public TreeInfo RootInfo => Count
                                  ? _rootInfo ?? (_rootInfo = GetRootInfo())
                                  : null;

    public TreeInfo[] RootInfos => Count
                                     ? _rootInfos ?? (_rootInfos = GetRootInfos())
                                     : null;

    public ITreeItem[] Roots => _roots ?? (_roots = OriginalRoots.ToArray());

    /// <summary>
    /// Resets the position so each Run numbers nodes from 0.
    /// </summary>
    public void Run()
    {
      _position = 0;
      int idx = 0;
      if(HandleRoot)
      {
        Roots.ToList().ForEach(r => HandleItem(r, 0, idx++));
      }
      else
      {
        // Children of all roots form one list, so indexes run across roots: roots A (a1, a2) and B
        // (b1) give a1 0, a2 1, b1 2.
        HandleItem(Roots.SelectMany(r => r.Children.Cast<ITreeItem>()).ToList());
      }
    }

    protected void HandleItem(IList roots)
    {
      if(roots == null)
      {
        throw new ArgumentNullException("roots");
      }
      HandleItem(roots, 0);
    }

    protected void HandleItem(IList roots, int indent)
    {
      if(roots == null)
      {
        throw new ArgumentNullException("roots");
      }

      ITreeItem[] treeItems = roots.Cast<ITreeItem>().ToArray();
      for(int i = 0; i < treeItems.Length; i++)
      {
        HandleItem(treeItems[i], indent, i);
      }
    }

    protected void HandleItem(ITreeItem treeItem, int indent, int index)
    {
      if(treeItem == null)
      {
        throw new ArgumentNullException("treeItem");
      }

      // Example: indent 2 gives 8 spaces, and the line is those spaces followed by the item's
      // text.
      string indentStr = string.Empty.PadLeft(indent * 4, ' ');
      string line = string.Format("{0}{1}", indentStr, treeItem.Item);

      // The position increments after use, giving 0, 1, 2 in visit order.
      TreeItemFoundEventArgs e = new TreeItemFoundEventArgs(treeItem, indent, indentStr, line, RootInfo, index, _position++);
      OnItemFound(e);

      // Children are visited after the node itself, so recursion depth equals tree depth.
      HandleItem(treeItem.Children, indent + 1);
    }

    protected virtual void OnItemFound(TreeItemFoundEventArgs e)
    {
      ItemFound?.Invoke(this, e);
    }

    private TreeInfo GetRootInfo()
    {
      // Adds the counts and keeps the largest indent. Aggregate without a seed throws
      // InvalidOperationException when there are no roots.
      return RootInfos?.Aggregate((a, b) => new TreeInfo(a.Count + b.Count, Math.Max(a.MaxIndent, b.MaxIndent)));
    }

    private TreeInfo[] GetRootInfos()
    {
      // Roots are counted only when HandleRoot is set, matching what Run visits.
      return Roots.Select(r => r.TreeInfo(HandleRoot)).ToArray();
    }
  }

  public class TreeWalker<T>: TreeWalker
  {
    private T[] _roots;

    public TreeWalker(TreeItem<T> root)
    : base(root)
    {
    }

    public TreeWalker(List<TreeItem<T>> roots)
    : base(roots.Cast<ITreeItem>().ToList())
    {
    }

    /// <summary>
    /// Typed event. Callers holding a TreeWalker&lt;T&gt; reference subscribe here, while those
    /// holding a TreeWalker reach the base event.
    /// </summary>
    public virtual event TreeItemFoundEventHandler<T> ItemFound;

    /// <summary>
    /// The items of the roots.
    /// </summary>
    public new T[] Roots => _roots ?? (_roots = OriginalRoots.Select(r => (T)r.Item).ToArray());

    /// <summary>
    /// Both events fire, the untyped first. Typed handlers get a separate argument object, built by
    /// a cast that requires each node to be a TreeItem&lt;T&gt;.
    /// </summary>
    protected override void OnItemFound(TreeItemFoundEventArgs e)
    {
      base.OnItemFound(e);
      OnItemFound(new TreeItemFoundEventArgs<T>(e));
    }

    protected virtual void OnItemFound(TreeItemFoundEventArgs<T> e)
    {
      ItemFound?.Invoke(this, e);
    }
  }
}
