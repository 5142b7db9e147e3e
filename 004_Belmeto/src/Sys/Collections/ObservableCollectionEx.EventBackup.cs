using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Belmeto.Sys.Collections
{
    public partial class ObservableCollectionEx<T> {
        /// <summary>
        /// Detaches every recorded handler and returns them, so they can be applied to this or
        /// another collection later.
        /// </summary>
        public CollectionEventsHolder BackupEvents() {
            var holder = new CollectionEventsHolder(PropertyChangedHandlers, CollectionChangedHandlers);
            foreach (NotifyCollectionChangedEventHandler handler in holder.CollectionChangedEvents) {
                CollectionChanged -= handler;
            }
            foreach (PropertyChangedEventHandler handler in holder.PropertyChangedEvents) {
                PropertyChanged -= handler;
            }
            return holder;
        }

        /// <summary>
        /// Subscribes every handler of the holder; handlers already attached are kept.
        /// </summary>
        public void ApplyEvents(CollectionEventsHolder source) {
            if (source == null) {
                throw new ArgumentNullException(nameof(source));
            }
            foreach (NotifyCollectionChangedEventHandler handler in source.CollectionChangedEvents) {
                CollectionChanged += handler;
            }
            foreach (PropertyChangedEventHandler handler in source.PropertyChangedEvents) {
                PropertyChanged += handler;
            }
        }
    }
}
