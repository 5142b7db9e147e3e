/*
 * Walks one or more trees and writes each node's indented line to the given log at Debug level.
 */
using System.Collections.Generic;

using log4net;

namespace Belmeto.Data.Tree
{
  /// <summary>
  ///   Walk through tree and log each node
  /// </summary>
  public class TreeLogger<T>: TreeWalker<T>
  {
    private readonly ILog _log;

    public TreeLogger(ILog log, TreeItem<T> root)
    : base(root)
    {
      _log = log;
    }

    public TreeLogger(ILog log, List<TreeItem<T>> roots)
    : base(roots)
    {
      _log = log;
    }

    /// <summary>
    /// Runs a walk and returns the count and depth summary, which is null if Count is switched off.
    /// </summary>
    public static TreeInfo Log(ILog log, TreeItem<T> root)
    {
      TreeLogger<T> walker = new TreeLogger<T>(log, root);
      walker.Run();
      return walker.RootInfo;
    }

    protected override void OnItemFound(TreeItemFoundEventArgs<T> e)
    {
      base.OnItemFound(e);
      _log.Debug(e.Line);
    }
  }
}
