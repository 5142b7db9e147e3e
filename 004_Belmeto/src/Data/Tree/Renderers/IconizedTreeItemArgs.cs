/*
 * Adds an optional Brush, Font and Image to the per-node walk data; when set, PngTreeRenderer uses
 * them in place of its own defaults.
 */
using System.Drawing;

namespace Belmeto.Data.Tree.Renderers
{
  /// <summary>
  /// IN USE SEE PNGTREERENDERER
  /// </summary>
  public class IconizedTreeItemArgs<T>: TreeItemFoundEventArgs<T>
  {
    public IconizedTreeItemArgs(TreeItemFoundEventArgs<T> e)
    : base(e)
    {
      Brush = null;
      Font = null;
      Image = null;
    }

    public IconizedTreeItemArgs()
    {
    }

    public Brush Brush { get; set; }

    public Font Font { get; set; }

    public Image Image { get; set; }
  }
}
