/*
 * A plain list of root nodes with the two list constructors.
 */
using System.Collections.Generic;

namespace Belmeto.Data.Tree
{
  public class TreeRoots<T>: List<TreeItem<T>>
  {
    public TreeRoots()
    {
    }

    public TreeRoots(IEnumerable<TreeItem<T>> collection)
    : base(collection)
    {
    }
  }
}
