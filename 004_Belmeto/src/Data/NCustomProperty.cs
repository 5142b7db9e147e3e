/*
 * Attaches values to arbitrary target objects without changing their types: each property instance
 * keeps its own concurrent dictionary from target to value. Storing default(T) removes the entry,
 * so an unset value and a default one look the same, and GetValue then returns the supplied
 * fallback. The two shorter classes fix the target type to INDependencyObject.
 */
using System;
using System.Collections.Concurrent;

namespace Belmeto.Data
{
    public class NCustomProperty : NCustomProperty<INDependencyObject, object>
    {
        public NCustomProperty(string name)
            : base(name)
        {
        }
    }

    public class NCustomProperty<T> : NCustomProperty<INDependencyObject, T>
    {
        public NCustomProperty(string name)
            : base(name)
        {
        }
    }

    public class NCustomProperty<TTarget, T>
    {
        private readonly ConcurrentDictionary<TTarget, Lazy<T>> _values = new ConcurrentDictionary<TTarget, Lazy<T>>();

        public NCustomProperty()
        {
            Name = null;
        }

        public NCustomProperty(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void Delete(TTarget obj)
        {
            Lazy<T> removed;
            _values.TryRemove(obj, out removed);
        }

        public T GetValue(TTarget obj)
        {
            return GetValue(obj, default(T));
        }

        /// <summary>
        /// Example for an int property: after SetValue(x, 0), GetValue(x, 5) returns 5 because no
        /// entry is stored.
        /// </summary>
        public T GetValue(TTarget obj, T defaultValue)
        {
            Lazy<T> res;
            if (_values.TryGetValue(obj, out res))
            {
                return res.Value;
            }
            return defaultValue;
        }

        public void SetValue(TTarget obj, T value)
        {
            if (Equals(value, default(T)))
            {
                Delete(obj);
            }
            else
            {
                // The dictionary keeps each target referenced until its entry is deleted.
                _values.AddOrUpdate(obj, new Lazy<T>(() => value), (o, lazy) => new Lazy<T>(() => value));
            }
        }

        public bool TryGetValue(TTarget obj, out T value)
        {
            Lazy<T> res;
            if (_values.TryGetValue(obj, out res))
            {
                value = res.Value;
                return true;
            }
            value = default(T);
            return false;
        }
    }
}
