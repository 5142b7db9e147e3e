/*
 * Drives a tree walk once per layer of a LayerRunner. Run hooks LayerRunnerOnCore onto the
 * runner's Core event, so for each layer the whole tree under the roots is walked by the base
 * TreeWalker. Every found item is copied into a fresh TArg, raised here as ItemFound and then
 * handed to the layer's Item handlers. A runner with three layers therefore walks the tree three
 * times, with the layer contexts chained by LayerRunner.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace Belmeto.Data.Tree
{
    public class LayerTreeWalker<T, TArg> : TreeWalker<T>
        where TArg : TreeItemFoundEventArgs<T>, new()
    {
        static readonly ILog Log = LogManager.GetLogger("LayerTreeWalker");

        public LayerTreeWalker(LayerRunner<TArg> layerRunner, TreeItem<T> root)
            : base(root)
        {
            if (layerRunner == null)
            {
                throw new ArgumentNullException("layerRunner");
            }
            this.LayerRunner = layerRunner;
        }

        public LayerTreeWalker(LayerRunner<TArg> layerRunner, List<TreeItem<T>> roots) : base(roots)
        {
            if (layerRunner == null)
            {
                throw new ArgumentNullException("layerRunner");
            }
            this.LayerRunner = layerRunner;
        }

        public delegate void ItemFoundEventHandler(object sender, TArg e);
        public event ItemFoundEventHandler ItemFound;

        public LayerRunner<TArg> LayerRunner { get; set; }

        public void Run()
        {
            // The handler is removed in finally, so repeated or failed runs do not leave extra
            // Core subscriptions behind.
            LayerRunner.Core += LayerRunnerOnCore;
            try
            {
                LayerRunner.Run();
            }
            finally
            {
                LayerRunner.Core -= LayerRunnerOnCore;
            }
        }

        public void Run(object context)
        {
            LayerRunner.Core += LayerRunnerOnCore;
            try
            {
                LayerRunner.Run(context);
            }
            finally
            {
                LayerRunner.Core -= LayerRunnerOnCore;
            }
        }

        protected virtual void OnItemFound(TArg e)
        {
            ItemFound?.Invoke(this, e);
        }

        private void LayerRunnerOnCore(LayerRunner<TArg> sender, LayerRunner<TArg>.Layer layer)
        {
            TreeItemFoundEventHandler<T> treeWalkerItemFoundWrapper = delegate(object o, TreeItemFoundEventArgs<T> args)
            {
                // Each item gets its own TArg instance, filled through Assign from the base
                // walker's arguments.
                var eArgs = new TArg();
                eArgs.Assign(args);
                OnItemFound(eArgs);
                layer.OnItem(sender, eArgs);
            };
            
            // Subscribed only for this layer's walk and removed afterwards, so items are not
            // delivered to earlier layers.
            base.ItemFound += treeWalkerItemFoundWrapper;
            try
            {
                base.Run();
            }
            finally
            {
                base.ItemFound -= treeWalkerItemFoundWrapper;
            }
        }
    }
}
