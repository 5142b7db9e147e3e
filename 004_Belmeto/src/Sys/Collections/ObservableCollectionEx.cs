/*
 * Extends ObservableCollection so that every handler subscribed to CollectionChanged or
 * PropertyChanged is also recorded in a list, and so that notifications can be held back. Callers
 * can read the recorded handlers back or hand them over. While SuppressNotifications is true, the
 * OnCollectionChanged and OnPropertyChanged overrides put the event args into the Missed lists
 * instead of raising them. ClearEvents and RestoreEvents work through BackupEvents and
 * ApplyEvents, with CollectionEventsHolder carrying the two handler arrays.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Belmeto.Sys.Collections
{
    /// <summary>
    /// Carries the collection and property handler arrays that RestoreEvents applies; both arrays
    /// are required, and null for either throws ArgumentNullException.
    /// </summary>
    public class CollectionEventsHolder {
        public CollectionEventsHolder(PropertyChangedEventHandler[] propertyChangedEvents, NotifyCollectionChangedEventHandler[] collectionChangedEvents) {
            if (propertyChangedEvents == null) {
                throw new ArgumentNullException("propertyChangedEvents");
            }

            if (collectionChangedEvents == null) {
                throw new ArgumentNullException("collectionChangedEvents");
            }

            PropertyChangedEvents = propertyChangedEvents;
            CollectionChangedEvents = collectionChangedEvents;
        }

        public NotifyCollectionChangedEventHandler[] CollectionChangedEvents { get; }

        public PropertyChangedEventHandler[] PropertyChangedEvents { get; }
    }

    public partial class ObservableCollectionEx<T> : ObservableCollection<T> {
        private readonly List<NotifyCollectionChangedEventHandler> _collectionChangedEvents = new List<NotifyCollectionChangedEventHandler>();
        private readonly List<PropertyChangedEventHandler> _propertyChangedEvents = new List<PropertyChangedEventHandler>();

        #region Constructors

        public ObservableCollectionEx(List<T> list) : base(list) {
        }

        public ObservableCollectionEx(IEnumerable<T> collection) : base(collection) {
        }

        public ObservableCollectionEx() {
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Each add records the delegate, so subscribing the same handler twice lists it twice;
        /// each remove drops one base subscription and the first matching list entry.
        /// </summary>
        public override event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                base.CollectionChanged += value;
                _collectionChangedEvents.Add(value);
            }
            remove {
                base.CollectionChanged -= value;
                _collectionChangedEvents.Remove(value);
            }
        }

        /// <summary>
        /// Subscriptions made through the INotifyPropertyChanged interface also arrive here,
        /// because ObservableCollection's explicit interface event forwards to this protected one.
        /// </summary>
        protected override event PropertyChangedEventHandler PropertyChanged {
            add {
                base.PropertyChanged += value;
                _propertyChangedEvents.Add(value);
            }
            remove {
                base.PropertyChanged -= value;
                _propertyChangedEvents.Remove(value);
            }
        }

        /// <summary>
        /// Returns a snapshot array, so changing it does not change the recorded subscriptions.
        /// </summary>
        public NotifyCollectionChangedEventHandler[] CollectionChangedHandlers {
            get { return _collectionChangedEvents.ToArray(); }
        }

        public bool HasCollectionChangedHandler => _collectionChangedEvents.Any();

        public bool HasPropertyChangedHandler => _propertyChangedEvents.Any();

        public PropertyChangedEventHandler[] PropertyChangedHandlers {
            get { return _propertyChangedEvents.ToArray(); }
        }

        /// <summary>
        /// Setting this back to false raises nothing by itself; any args already queued stay in the
        /// Missed lists.
        /// </summary>
        public bool SuppressNotifications { get; set; }

        protected List<NotifyCollectionChangedEventArgs> MissedCollectionChanged { get; } = new List<NotifyCollectionChangedEventArgs>();

        protected List<PropertyChangedEventArgs> MissedProperyChanged { get; } = new List<PropertyChangedEventArgs>();

        public void ClearEvents() {
            BackupEvents();
        }

        /// <summary>
        /// ClearEvents runs first, so the BackupEvents step happens before the source's handlers
        /// are applied.
        /// </summary>
        public void RestoreEvents(CollectionEventsHolder source) {
            ClearEvents();
            ApplyEvents(source);
        }

        /// <summary>
        /// With suppression off, the base raises the event and the early return skips queuing; with
        /// it on, nothing is raised and the args are appended in arrival order.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
            if (!SuppressNotifications) {
                base.OnCollectionChanged(e);
                return;
            }
            MissedCollectionChanged.Add(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
            if (!SuppressNotifications) {
                base.OnPropertyChanged(e);
                return;
            }
            MissedProperyChanged.Add(e);
        }

        #endregion
    }
}
