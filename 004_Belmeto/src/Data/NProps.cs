using System.Drawing;
using Belmeto.Data.Tree;

namespace Belmeto.Data
{
    /// <summary>
    /// Per-node display properties of tree items, read by the tree renderers.
    /// </summary>
    public static class NProps
    {
        public static readonly NCustomProperty<ITreeItem, Image> TreeItemIcon = new NCustomProperty<ITreeItem, Image>(nameof(TreeItemIcon));

        public static readonly NCustomProperty<ITreeItem, Color> TreeItemTextColor = new NCustomProperty<ITreeItem, Color>(nameof(TreeItemTextColor));

        public static readonly NCustomProperty<ITreeItem, FontStyle> TreeItemFontStyle = new NCustomProperty<ITreeItem, FontStyle>(nameof(TreeItemFontStyle));
    }
}
