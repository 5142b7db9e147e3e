/*
 * Carries what a tree walk knows about each node it visits: the node, its depth, indent text,
 * display line, whole-walk TreeInfo, sibling index and running position. The generic form adds the
 * typed node, its Item and Content, which defaults to Item.ToString(). Copy constructors and
 * Assign let derived argument types be filled from an existing instance.
 */
using System;

namespace Belmeto.Data.Tree
{
  public class TreeItemFoundEventArgs: EventArgs
  {
    public TreeItemFoundEventArgs(ITreeItem treeItem, int indent, string indentStr, string line, TreeInfo rootInfo, int childIndex, int position)
    {
      TreeItem = treeItem;
      Indent = indent;
      IndentStr = indentStr;
      Line = line;
      RootInfo = rootInfo;
      ChildIndex = childIndex;
      Position = position;
    }

    public TreeItemFoundEventArgs(TreeItemFoundEventArgs e)
    : this(e.TreeItem, e.Indent, e.IndentStr, e.Line, e.RootInfo, e.ChildIndex, e.Position)
    {
    }

    public TreeItemFoundEventArgs()
    {
    }

    public int ChildIndex { get; set; }

    public int Indent { get; set; }

    public string IndentStr { get; set; }

    public string Line { get; set; }

    /// <summary>
    /// Running count over the whole walk, starting at 0 and unique within one Run, so it can serve
    /// as a per-node key.
    /// </summary>
    public int Position { get; set; }

    public TreeInfo RootInfo { get; set; }

    public ITreeItem TreeItem { get; set; }

    public void Assign(TreeItemFoundEventArgs source)
    {
      TreeItem = source.TreeItem;
      Indent = source.Indent;
      IndentStr = source.IndentStr;
      Line = source.Line;
      RootInfo = source.RootInfo;
      ChildIndex = source.ChildIndex;
      Position = source.Position;
    }
  }

  public class TreeItemFoundEventArgs<T>: TreeItemFoundEventArgs
  {
    /// <summary>
    /// Both the base and the typed TreeItem are set. A null treeItem makes reading TreeItem.Item
    /// throw NullReferenceException, and a null Item leaves Content null.
    /// </summary>
    public TreeItemFoundEventArgs(TreeItem<T> treeItem, int indent, string indentStr, string line, TreeInfo rootInfo, int childIndex, int position)
    : base(treeItem, indent, indentStr, line, rootInfo, childIndex, position)
    {
      TreeItem = treeItem;
      Item = TreeItem.Item;
      Content = Item?.ToString();
    }

    public TreeItemFoundEventArgs()
    {
    }

    /// <summary>
    /// The cast throws InvalidCastException if the source node is not a TreeItem&lt;T&gt;.
    /// </summary>
    public TreeItemFoundEventArgs(TreeItemFoundEventArgs e)
    : base(e)
    {
      TreeItem = (TreeItem<T>)e.TreeItem;
      Item = TreeItem.Item;
      Content = Item?.ToString();
    }

    /// <summary>
    /// Lets Content differ from Item.ToString(), and Item differ from the node's own Item.
    /// </summary>
    public TreeItemFoundEventArgs(TreeItemFoundEventArgs e, T item, string content)
    : base(e)
    {
      TreeItem = (TreeItem<T>)e.TreeItem;
      Item = item;
      Content = content;
    }

    public TreeItemFoundEventArgs(TreeItemFoundEventArgs<T> e)
    : base(e)
    {
      TreeItem = e.TreeItem;
      Item = e.Item;
      Content = e.Content;
    }

    public string Content { get; set; }

    public T Item { get; set; }

    /// <summary>
    /// Hides the base property. Code holding the base type reads the untyped node, which every
    /// constructor and Assign keep pointing at the same object.
    /// </summary>
    public new TreeItem<T> TreeItem { get; set; }

    /// <summary>
    /// Same cast rule as the copy constructor; Item and Content are recomputed from the node rather
    /// than copied.
    /// </summary>
    public void Assign(TreeItemFoundEventArgs source)
    {
      base.Assign(source);
      TreeItem = (TreeItem<T>)source.TreeItem;
      Item = TreeItem.Item;
      Content = Item?.ToString();
    }

    public void Assign(TreeItemFoundEventArgs<T> source)
    {
      base.Assign(source);
      TreeItem = source.TreeItem;
      Item = source.Item;
      Content = source.Content;
    }
  }
}
