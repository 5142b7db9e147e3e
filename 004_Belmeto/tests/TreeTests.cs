/*
 * Tests the generic tree: building nodes through Parent and Add, finding and moving nodes, cloning
 * and flattening, pre-order walking with TreeWalker, PNG rendering of node properties set through
 * NProps, and LayerRunner's setup and teardown order when its core throws. Tree builds the same
 * six-node tree for each test, and Node finds a node by its item text. Render runs a
 * PngTreeRenderer and returns a copy of its image, and HasPixel scans that copy for a colour. The
 * size test measures text with the same Graphics settings it expects the renderer to use, so its
 * expected sizes can match exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Linq;
using Belmeto.Data;
using Belmeto.Data.Tree;
using Belmeto.Data.Tree.Renderers;
using Xunit;

namespace Belmeto.Tests
{
    public class TreeTests
    {
        /// <summary>root(a(a1, a2), b(b1))</summary>
        private static TreeItem<string> Tree()
        {
            var root = new TreeItem<string>("root");
            // Children are attached two ways, by setting Parent and by calling Add; both must
            // yield the same tree.
            var a = new TreeItem<string>("a") { Parent = root };
            a.Add(new TreeItem<string>("a1"));
            a.Add(new TreeItem<string>("a2"));
            new TreeItem<string>("b") { Parent = root }.Add(new TreeItem<string>("b1"));
            return root;
        }

        /// <summary>
        /// The cast fixes the delegate type the lambda becomes, so Find matches on the item value;
        /// the items here are unique.
        /// </summary>
        private static TreeItem<string> Node(TreeItem<string> root, string item) => root.Find((Predicate<string>)(s => s == item));

        private static Bitmap Render(TreeItem<string> root, out PngTreeRenderer<string> renderer)
        {
            // The renderer is handed out so callers can read DefaultFont and IconSpace and run it
            // again.
            renderer = new PngTreeRenderer<string>(root);
            renderer.Run();
            // new Bitmap(Image) copies the result into a bitmap the caller owns and disposes.
            return new Bitmap(renderer.Result);
        }

        private static bool HasPixel(Bitmap bitmap, Func<Color, bool> match)
        {
            // Scans column by column and stops at the first match; with no match it costs one
            // GetPixel per pixel.
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (match(bitmap.GetPixel(x, y)))
                        return true;
            return false;
        }

        [Fact]
        public void RendersPngWithNodeIconAndTextColour()
        {
            var root = Tree();
            var icon = new Bitmap(12, 12);
            using (var g = Graphics.FromImage(icon))
                g.Clear(Color.FromArgb(255, 255, 128, 0));
            NProps.TreeItemIcon.SetValue(Node(root, "a"), icon);
            NProps.TreeItemTextColor.SetValue(Node(root, "b"), Color.FromArgb(255, 255, 0, 0));

            using (var bitmap = Render(root, out _))
            {
                Assert.True(HasPixel(bitmap, c => c.R == 255 && c.G == 128 && c.B == 0), "icon drawn");
                Assert.True(HasPixel(bitmap, c => c.R > 200 && c.G < 60 && c.B < 60), "red text drawn");
            }
        }

        [Fact]
        public void ImageSizeComesFromMeasuredItems()
        {
            var root = new TreeItem<string>("root");
            var child = new TreeItem<string>("a much longer child line") { Parent = root };
            var icon = new Bitmap(30, 40);
            NProps.TreeItemIcon.SetValue(root, icon);
            NProps.TreeItemFontStyle.SetValue(child, FontStyle.Bold);

            using (var bitmap = Render(root, out var renderer))
            using (var scratch = new Bitmap(10, 10, PixelFormat.Format32bppPArgb))
            using (var g = Graphics.FromImage(scratch))
            {
                // The measurements equal the image size only if they are made with the same
                // rendering hint and pixel format the renderer uses.
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                // Size.Ceiling rounds fractional text sizes up to whole pixels.
                Size Measure(string text, Font font) => Size.Ceiling(g.MeasureString(text, font));
                Size rootText = Measure("root", renderer.DefaultFont);
                Size childText = Measure(child.Item, new Font(renderer.DefaultFont, FontStyle.Bold));

                // Root: icon column + space + text; child (indent 1, no icon): one icon column + text.
                Assert.Equal(Math.Max(30 + renderer.IconSpace + rootText.Width, 30 + childText.Width), bitmap.Width);
                // Row heights add up: the root row is max(icon height 40, text height), and the
                // child row, which has no icon, is its text height.
                Assert.Equal(Math.Max(40, rootText.Height) + childText.Height, bitmap.Height);

                // Once the child is gone, a second Run on the same renderer must size the image
                // from the root row alone.
                child.Remove();
                renderer.Run();
                Assert.Equal(30 + renderer.IconSpace + rootText.Width, new Bitmap(renderer.Result).Width);
            }
        }

        [Fact]
        public void WalkerGivesPreOrderPositionsIndentsAndLines()
        {
            var found = new List<string>();
            var walker = new TreeWalker<string>(Tree());
            // Each event records the pre-order position, the depth, the index among siblings and
            // the indented line.
            walker.ItemFound += (sender, e) => found.Add($"{e.Position}:{e.Indent}:{e.ChildIndex}:{e.Line}");
            walker.Run();

            // Lines indent four spaces per level; b has child index 1 because it is root's second
            // child.
            Assert.Equal(new[] { "0:0:0:root", "1:1:0:    a", "2:2:0:        a1", "3:2:1:        a2", "4:1:1:    b", "5:2:0:        b1" }, found);
            Assert.Equal(new[] { "root" }, walker.Roots);
            // RootInfo covers all six nodes, and the deepest indent is 2 (a1, a2, b1).
            Assert.Equal(6, walker.RootInfo.Count);
            Assert.Equal(2, walker.RootInfo.MaxIndent);
            // TreeLogger.Log is expected to return one entry per node of the six-node tree.
            Assert.Equal(6, TreeLogger<string>.Log(log4net.LogManager.GetLogger("TreeTests"), Tree()).Count);

            var withoutRoot = new List<string>();
            // Without the root, every indent drops by one and the root line is not reported,
            // leaving five items, as Count(countRoot: false) also gives.
            var childWalker = new TreeWalker(Tree()) { HandleRoot = false };
            childWalker.ItemFound += (sender, e) => withoutRoot.Add($"{e.Indent}:{e.Line}");
            childWalker.Run();
            Assert.Equal(new[] { "0:a", "1:    a1", "1:    a2", "0:b", "1:    b1" }, withoutRoot);
            Assert.Equal(5, Tree().Count(countRoot: false));
        }

        [Fact]
        public void ParentMovesCloneAndFlatteningKeepTheTreeConsistent()
        {
            var root = Tree();
            // Setting Parent moves b1: it is appended after a2 and removed from b's children.
            Node(root, "b1").Parent = Node(root, "a");

            Assert.Equal(new[] { "a1", "a2", "b1" }, Node(root, "a").Children.Select(c => c.Item));
            Assert.Empty(Node(root, "b").Children);
            var clone = root.Clone(null);
            Assert.Equal(root.ToLinear().Select(t => t.Item), clone.ToLinear().Select(t => t.Item));
            // No node of the clone is found among the original's nodes, while their items match in
            // the same order.
            Assert.Empty(clone.ToLinear().Intersect(root.ToLinear()));

            // Flattening lists each entry's nodes in pre-order (after the move, b1 comes before b)
            // as childless children of one new root, with x last.
            var flat = new TreeItemList<string> { root, new TreeItem<string>("x") }.ConvertToTreeRoot();
            Assert.Equal(new[] { "root", "a", "a1", "a2", "b1", "b", "x" }, flat.Children.Select(c => c.Item));
            Assert.All(flat.Children, c => Assert.Empty(c.Children));
        }

        [Fact]
        public void LayerTearsDownAfterItsCoreThrowsAndContextIsHandedOn()
        {
            var calls = new List<string>();
            var runner = new LayerRunner<string>();
            for (int i = 1; i <= 3; i++)
            {
                string n = "L" + i;
                // Each layer logs its setup with the context it received, and its teardown.
                runner.Add(new LayerRunner<string>.Layer(l => calls.Add(n + " setup " + l.Context), (l, s, e) => { }, l => calls.Add(n + " teardown")));
            }
            runner.TearDown += r => calls.Add("runner teardown");
            // The first core call sees "start" and passes "from L1" on; the second call, made for
            // L2, throws.
            runner.Core += (r, layer) =>
            {
                if ((string)layer.Context == "from L1")
                    throw new InvalidOperationException("core failed");
                layer.Context = "from L1";
            };

            var ex = Assert.Throws<InvalidOperationException>(() => runner.Run("start"));

            // Layers run one after another, each with setup, core and teardown. L2 is torn down
            // despite the throw, L3 is never set up, and the runner's teardown still runs before
            // the exception propagates.
            Assert.Equal(new[] { "L1 setup start", "L1 teardown", "L2 setup from L1", "L2 teardown", "runner teardown" }, calls);
            Assert.Same(ex, runner.Layers[1].Exception);
            Assert.Same(ex, runner.Exception);
            // LastLayer is the last layer that succeeded, L1, matching the per-layer successes
            // true, false, false.
            Assert.Same(runner.Layers[0], runner.LastLayer);
            Assert.False(runner.Success);
            Assert.Equal(new[] { true, false, false }, runner.Layers.Select(l => l.Success));
        }
    }
}
