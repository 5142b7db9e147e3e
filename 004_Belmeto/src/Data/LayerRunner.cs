/*
 * Runs an ordered list of layers as one pass, handing each layer to the Core event for its actual
 * work. Run raises SetUp, then for each layer sets its Context, raises its own set-up, raises
 * Core, takes the layer's possibly changed Context as the next layer's starting context, marks the
 * layer successful and raises its tear-down; the runner's TearDown fires last. A context therefore
 * flows down the chain: with layers A and B and seed c0, A starts with c0 and B starts with
 * whatever A's Context holds after Core. A failure is stored on the failing layer and on the
 * runner, then rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Belmeto.Data
{
    public class LayerRunner<T> : IEnumerable<LayerRunner<T>.Layer>
    {
        public delegate void LayerRunnerEventHandler(LayerRunner<T> sender);
        public delegate void LayerRunnerCoreEventHandler(LayerRunner<T> sender, Layer layer);

        public event LayerRunnerCoreEventHandler Core;
        public event LayerRunnerEventHandler SetUp;
        public event LayerRunnerEventHandler TearDown;

        public List<Layer> Layers { get; } = new List<Layer>();

        public LayerRunner() {}

        public LayerRunner(IEnumerable<Layer> layers) 
        {
            Layers.AddRange(layers);
        }

        public Exception Exception { get; private set; }
        /// <summary>
        /// Exception is only ever set and Run never clears it, so once any run has failed this
        /// stays false.
        /// </summary>
        public bool IsDone { get { return Exception == null; } }

        /// <summary>
        /// Last layer whose Core and tear-down both finished without throwing.
        /// </summary>
        public Layer LastLayer { get; private set; }

        public delegate void LayerItemEventHandler(Layer layer, object sender, T args);

        public delegate void LayerEventHandler(Layer layer);

        public bool Success { get; set; }

        public class Layer
        {
            public event LayerItemEventHandler Item;

            protected event LayerEventHandler LayerSetUp;
            protected event LayerEventHandler LayerTearDown;

            /// <summary>
            /// Only this constructor rejects a null item handler; the others accept nulls.
            /// </summary>
            public Layer(LayerItemEventHandler item)
            {
                if (item == null)
                {
                    throw new ArgumentNullException("item");
                }
                this.Item += item;
            }

            public Layer(LayerEventHandler setUp, LayerItemEventHandler item) : this(setUp, item, null)
            {
            }

            public Layer(LayerEventHandler setUp, LayerItemEventHandler item, LayerEventHandler tearDown)
            {
                if (setUp != null)
                {
                    this.LayerSetUp += setUp;
                }

                if (item != null)
                {
                    this.Item += item;
                }

                if (tearDown != null)
                {
                    this.LayerTearDown += tearDown;
                }
            }

            public object Context { get; set; }
            public Exception Exception { get; internal set; }

            public bool Success { get; set; }

            /// <summary>
            /// Raised by whatever Core handler produces items for this layer; handlers receive the
            /// layer itself as the first argument.
            /// </summary>
            public virtual void OnItem(object sender, T args)
            {
                Item?.Invoke(this, sender, args);
            }

            internal virtual void OnLayerSetUp()
            {
                LayerSetUp?.Invoke(this);
            }

            internal virtual void OnLayerTearDown()
            {
                LayerTearDown?.Invoke(this);
            }
        }

        public void Add(Layer layer)
        {
            Layers.Add(layer);
        }

        protected virtual void OnCore(Layer layer)
        {
            Core?.Invoke(this, layer);
        }

        protected virtual void OnSetUp()
        {
            SetUp?.Invoke(this);
        }

        protected virtual void OnTearDown()
        {
            TearDown?.Invoke(this);
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            return Layers.GetEnumerator();
        }

        public void Run()
        {
            LastLayer = null;
            // Seeds the chain with the first layer's Context, or null when there are no layers.
            Run(Layers.FirstOrDefault()?.Context);
        }

        public void Run(object context)
        {
            // OnSetUp runs before the try, so a throwing SetUp handler skips TearDown and leaves
            // Exception untouched.
            Success = false;
            Layers.ForEach(l => l.Success = false);
            OnSetUp();
            try
            {
                foreach (Layer layer in Layers)
                {
                    try
                    {
                        layer.Context = context;
                        layer.OnLayerSetUp();
                        try
                        {
                            OnCore(layer);
                            // Read back after Core so a handler can replace layer.Context and pass
                            // a new value on to the next layer.
                            context = layer.Context;
                            layer.Success = true;
                        }
                        finally
                        {
                            // Runs even when Core throws, so every layer that was set up is also
                            // torn down.
                            layer.OnLayerTearDown();
                        }
                        LastLayer = layer;
                    }
                    catch (Exception ex)
                    {
                        layer.Exception = ex;
                        throw;
                    }
                }
                
                Success = true;
            }
            catch (Exception ex)
            {
                Exception = ex;
                throw;
            }
            finally
            {
                OnTearDown();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
