/*
 * Measures a tree with one walk: Count tallies every item found and MaxIndent keeps the largest
 * Indent seen, with handleRoot passed to the walker as HandleRoot.
 */
using System;

namespace Belmeto.Data.Tree
{
    public class TreeInfo
    {
        public TreeInfo(ITreeItem root) : this(root, true)
        {
        }

        public TreeInfo(ITreeItem root, bool handleRoot)
        {
            var treeWalker = new TreeWalker(root)
            {
                Count = false,
                HandleRoot = handleRoot,
            };
            treeWalker.ItemFound += (object sender, TreeItemFoundEventArgs args) =>
            {
                MaxIndent = Math.Max(MaxIndent, args.Indent);
                Count += 1;
            };
            treeWalker.Run();
        }

        /// <summary>
        /// Builds the result from known figures without walking any tree.
        /// </summary>
        internal TreeInfo(int count, int maxIndent)
        {
            Count = count;
            MaxIndent = maxIndent;
        }

        public int Count { get; private set; }
        public int MaxIndent { get; private set; }
    }
}
