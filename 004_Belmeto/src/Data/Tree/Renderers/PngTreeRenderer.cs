/*
 * Renders a tree to a PNG held in a MemoryStream, using three passes registered with the layer
 * runner. The first pass measures each item's text and icon on a throwaway 10x10 bitmap, caches
 * text sizes by walk position, and adds up the total height and the widest icon. The second pass
 * works out the full image width from those figures, and the third draws into a bitmap of exactly
 * that size. The passes share the measured fields and a lazily made Graphics, which has to be
 * rebuilt whenever Bitmap is replaced. When the runner finishes, leftover drawing objects are
 * released and the PNG can be opened in a viewer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.IO;

using log4net;

using Belmeto.Imaging;

namespace Belmeto.Data.Tree.Renderers
{
  public class PngTreeRenderer<T>: TreeRenderer<T, IconizedTreeItemArgs<T>>
  {
    private static readonly ILog Log = LogManager.GetLogger("PngTreeRenderer");
    private readonly TextRenderingHint _textRenderingHint = TextRenderingHint.ClearTypeGridFit;
    private Rectangle _bounds;
    private float _currentY;
    private float _fullHeight;
    private Graphics _graphics;
    private float _maxFullWidth;
    private int _maxIconWidth;
    private int _maxIndent;
    private Size _maxItemSize;
    private Size _minItemSize;
    /// <summary>
    /// Text sizes keyed by the walk Position. The sizing pass fills them and the two later passes
    /// read them, so each string is measured only once per run.
    /// </summary>
    private Dictionary<int, Size> _textSizeCache;

    public PngTreeRenderer(TreeItem<T> root)
    : this(new List<TreeItem<T>>{root})
    {
    }

    public Brush BackgroundBrush { get; set; } = new SolidBrush(Color.FromArgb(255, 255, 255, 255));

    public Bitmap Bitmap { get; private set; }

    public SolidBrush DefaultBrush { get; set; }

    public Font DefaultFont { get; set; }

    public bool DrawDebugs { get; set; }

    /// <summary>
    /// Gap in pixels between icon-wide indent steps and after an icon. It applies only when at
    /// least one item has an icon; otherwise IndentWidth alone sets the indent.
    /// </summary>
    public int IconSpace { get; set; } = 4;

    public int IndentWidth { get; set; } = 16;

    public int ItemHeight { get; set; } = 21;

    public MemoryStream Result { get; private set; }

    public bool ShowImageOnCompleted { get; set; }

    /// <summary>
    /// Created on first use from whatever Bitmap is current. Any code that replaces Bitmap must
    /// also dispose and null _graphics, so the next access draws on the new bitmap.
    /// </summary>
    private Graphics Graphics
    {
      get
      {
        return _graphics ?? (_graphics = Graphics.FromImage(Bitmap));
      }
    }

    public PngTreeRenderer(List<TreeItem<T>> roots)
    : base(roots)
    {
      DefaultFont = new Font("Verdana", 14f, FontStyle.Regular, GraphicsUnit.Pixel);
      DefaultBrush = new SolidBrush(Color.FromArgb(255, 0, 0, 0));

      // The order of these layers matters. Widths depend on the widest icon, which is known only
      // after the sizing pass has seen every item, and the final bitmap size depends on both the
      // width and the summed height.
      LayerRunner.Layers.Add(new LayerRunner<IconizedTreeItemArgs<T>>.Layer(SetUp1, CalculateSizes, TearDown1));
      LayerRunner.Layers.Add(new LayerRunner<IconizedTreeItemArgs<T>>.Layer(CalcMaxWidth));
      LayerRunner.Layers.Add(new LayerRunner<IconizedTreeItemArgs<T>>.Layer(SetUp3, RenderItems, TearDown3));
      LayerRunner.TearDown += FinalizeAll;
    }

    /// <summary>
    /// Works out the pixel width an item needs and keeps the largest. Example with icons: Indent 2,
    /// widest icon 16, IconSpace 4 gives 2*16 + 1*4 = 36; an icon of its own adds 16 + 4, giving
    /// 56; text 100 wide makes 156. Without icons it is 2 * IndentWidth (16) + 100 = 132.
    /// </summary>
    private void CalcMaxWidth(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer,
                              object sender,
                              IconizedTreeItemArgs<T> e)
    {
      int width;
      Size textSize = _textSizeCache[e.Position];
      if(_maxIconWidth > 0)
      {
        width = e.Indent*_maxIconWidth + Math.Max(0, e.Indent - 1)*IconSpace;
        Image icon = NProps.TreeItemIcon.GetValue(e.TreeItem) ?? e.Image;
        if(icon != null)
        {
          width += _maxIconWidth;
          width += IconSpace;
        }
        _maxFullWidth = Math.Max(width + textSize.Width, _maxFullWidth);
      }
      else
      {
        width = e.Indent * IndentWidth;
        _maxFullWidth = Math.Max(width + textSize.Width, _maxFullWidth);
      }
    }

    /// <summary>
    /// Item height is the larger of text and icon height. For example, text 17 high next to a
    /// 16-pixel icon adds 17 to _fullHeight. The dictionary Add throws ArgumentException if the
    /// same Position comes twice in one run.
    /// </summary>
    private void CalculateSizes(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer,
                                object sender,
                                IconizedTreeItemArgs<T> e)
    {
      Font font = e.Font ?? DefaultFont;
      // Measured in the per-node font style that RenderItems draws with.
      if(NProps.TreeItemFontStyle.TryGetValue(e.TreeItem, out FontStyle st))
      {
        font = new Font(font, st);
      }
      Image icon = NProps.TreeItemIcon.GetValue(e.TreeItem) ?? e.Image;
      SizeF stringSize = Graphics.MeasureString(e.Content, font);
      // Font has no equality operator, so this compares references. Only the style font built just
      // above is disposed, never e.Font or DefaultFont.
      if(font != (e.Font ?? DefaultFont))
      {
        font.Dispose();
      }
      Size textSize = new Size
                      {
                        Width = Convert.ToInt32(Math.Ceiling(stringSize.Width)),
                        Height = Convert.ToInt32(Math.Ceiling(stringSize.Height))
                      };
      Size iconSize = icon?.Size ?? new Size(0, 0);

      _maxIconWidth = Math.Max(_maxIconWidth, iconSize.Width);
      _maxIndent = Math.Max(_maxIndent, e.Indent);
      Size itemSize = new Size(textSize.Width, Math.Max(textSize.Height, iconSize.Height));

      _maxItemSize = new Size(Math.Max(_maxItemSize.Width, itemSize.Width),
                              Math.Max(_maxItemSize.Height, itemSize.Height));

      _minItemSize = new Size(Math.Min(_minItemSize.Width, itemSize.Width),
                              Math.Min(_minItemSize.Height, itemSize.Height));

      _fullHeight += itemSize.Height;
      _textSizeCache.Add(e.Position, textSize);
    }

    /// <summary>
    /// Releases any Graphics and Bitmap still held, even after a failed pass. The viewer opens only
    /// when the runner succeeded and ShowImageOnCompleted is set; ShowImageResult throws if no PNG
    /// was stored.
    /// </summary>
    private void FinalizeAll(LayerRunner<IconizedTreeItemArgs<T>> sender)
    {
      _graphics?.Flush();
      _graphics?.Dispose();
      _graphics = null;

      if(Bitmap != null)
      {
        Bitmap.Dispose();
        Bitmap = null;
      }

      if(LayerRunner.Success && ShowImageOnCompleted)
      {
        ShowImageResult();
      }
    }

    /// <summary>
    /// Draws one row at _currentY. Icons are right-aligned inside the widest-icon column and both
    /// icon and text are centred vertically in the row. Example: row height 20 with a 16-pixel icon
    /// gives an icon offset of (20-16)/2 = 2.
    /// </summary>
    private void RenderItems(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer, object sender, IconizedTreeItemArgs<T> e)
    {
      Font font = e.Font ?? DefaultFont;
      Image icon = NProps.TreeItemIcon.GetValue(e.TreeItem) ?? e.Image;
      Size textSize = _textSizeCache[e.Position];
      Size iconSize = icon?.Size ?? new Size(0, 0);

      float y = _currentY;
      int indent;
      if(_maxIconWidth > 0)
      {
        indent = e.Indent*_maxIconWidth + Math.Max(0, e.Indent - 1)*IconSpace;
        float itemHeight = textSize.Height;
        float iconHeight = iconSize.Height;
        float maxHeight = Math.Max(itemHeight, iconHeight);
        float iconYDelta = (maxHeight - iconHeight)/2;
        float textYDelta = (maxHeight - itemHeight)/2;
        if(icon != null)
        {
          // Example: a 12-pixel icon in a 16-pixel column is shifted 4 pixels right, so icons of
          // different widths line up on their right edge.
          int deltaX = _maxIconWidth - icon.Width;
          Graphics.DrawImage(icon, new Point(indent + deltaX, Convert.ToInt32(Math.Floor(y + iconYDelta))));

          indent += _maxIconWidth;

          if(DrawDebugs)
          {
            Graphics.FillRectangle(new SolidBrush(Color.FromArgb(64, 0, 128, 0)), indent, y, IconSpace, maxHeight);
          }

          indent += IconSpace;
        }

        Brush brush = e.Brush ?? DefaultBrush;

        if(NProps.TreeItemTextColor.TryGetValue(e.TreeItem, out Color cl))
        {
          brush = new SolidBrush(cl);
        }

        if(NProps.TreeItemFontStyle.TryGetValue(e.TreeItem, out FontStyle st))
        {
          font = new Font(font, st);
        }

        Graphics.DrawString(e.Content, font, brush, indent, y + textYDelta);

        // The per-node font and brush made above are released once drawn.
        if(font != (e.Font ?? DefaultFont))
        {
          font.Dispose();
        }
        if(brush != (e.Brush ?? DefaultBrush))
        {
          brush.Dispose();
        }

        // Steps down by the same height CalculateSizes added to _fullHeight, so the rows fill the
        // bitmap height exactly.
        _currentY += maxHeight;
      }
      else
      {
        // No item has an icon here, so rows use the plain indent, e.Font or DefaultFont and
        // e.Brush or DefaultBrush, and step down by the cached text height.
        indent = e.Indent * IndentWidth;
        Graphics.DrawString(e.Content, font, e.Brush ?? DefaultBrush, indent, y);
        _currentY += textSize.Height;
      }

      if(DrawDebugs)
      {
        Graphics.DrawRectangle(new Pen(new SolidBrush(Color.FromArgb(32, 0, 0, 128)), 2),
                               indent,
                               y,
                               _maxItemSize.Width,
                               _maxItemSize.Height);
      }
    }

    /// <summary>
    /// Starts a run by clearing the previous Result and making a small bitmap whose only role is to
    /// supply a Graphics for MeasureString. _minItemSize starts at int.MaxValue so the first item's
    /// size becomes the minimum.
    /// </summary>
    private void SetUp1(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer)
    {
      Result = null;
      Bitmap = new Bitmap(10, 10, PixelFormat.Format32bppPArgb);
      Graphics.TextRenderingHint = _textRenderingHint;

      _fullHeight = 0;
      _maxFullWidth = 0;
      _maxIndent = 0;
      _minItemSize = new Size(int.MaxValue, int.MaxValue);
      _maxItemSize = new Size(0, 0);
      _maxIconWidth = 0;
      _textSizeCache = new Dictionary<int, Size>();
    }

    /// <summary>
    /// Swaps the scratch bitmap for the real one. An empty walk leaves both totals at 0, and the
    /// Bitmap constructor rejects a zero size with ArgumentException.
    /// </summary>
    private void SetUp3(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer)
    {
      Graphics.Dispose();
      _graphics = null;
      Bitmap.Dispose();
      Bitmap = null;

      // Sizes are rounded up so the fractional width and height summed in earlier passes still
      // fit.
      Bitmap = new Bitmap(Convert.ToInt32(Math.Ceiling(_maxFullWidth)), Convert.ToInt32(Math.Ceiling(_fullHeight)), PixelFormat.Format32bppPArgb);
      Graphics.TextRenderingHint = _textRenderingHint;
      _currentY = 0;
      _bounds = new Rectangle(0, 0, Bitmap.Width, Bitmap.Height);

      if(Global.VerboseLog) Log.Debug(_bounds);

      if(BackgroundBrush != null)
      {
        Graphics.FillRectangle(BackgroundBrush, _bounds);
      }
    }

    /// <summary>
    /// Writes Result to a temporary .png file and passes the file path to the image viewer. On any
    /// failure the file is deleted and the exception rethrown.
    /// </summary>
    private void ShowImageResult()
    {
      if(Result == null)
      {
        throw new ArgumentNullException("Result", "Result not created!");
      }

      string sourceFileName = Path.GetTempFileName();
      // The source argument is evaluated before the assignment, so the empty temp file is renamed
      // to the same name with .png appended.
      File.Move(sourceFileName, sourceFileName += ".png");

      try
      {
        // The copy starts at Result's current position, which TearDown3 leaves at 0. The position
        // is restored afterwards so callers can still read Result from where they were.
        long position = Result.Position;
        try
        {
          using(FileStream fs = new FileStream(sourceFileName, FileMode.Create, FileAccess.Write, FileShare.None))
          {
            Result.CopyTo(fs);
          }

          ImageViewerHelper.Default.ShowImage(sourceFileName, ImageViewerBehavior.Delete);
        }
        finally
        {
          Result.Position = position;
        }
      }
      catch(Exception)
      {
        File.Delete(sourceFileName);
        throw;
      }
    }

    private void TearDown1(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer)
    {
    }

    /// <summary>
    /// Flushes pending drawing, then stores the PNG only if this layer succeeded, rewinding the
    /// stream to 0 for readers. The finally block releases the bitmap and Graphics whether or not
    /// saving worked.
    /// </summary>
    private void TearDown3(LayerRunner<IconizedTreeItemArgs<T>>.Layer layer)
    {
      Graphics.Flush();
      try
      {
        if(layer.Success)
        {
          MemoryStream ms = new MemoryStream();
          Bitmap.Save(ms, ImageFormat.Png);
          ms.Position = 0;
          Result = ms;
        }
      }
      finally
      {
        Graphics.Dispose();
        _graphics = null;
        Bitmap.Dispose();
        Bitmap = null;
      }
    }
  }
}
