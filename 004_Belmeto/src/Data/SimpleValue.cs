/*
 * Mutable value holder; AsReadOnly creates its ReadonlySimpleValue view on the first call and
 * returns that same instance afterwards.
 */
namespace Belmeto.Data
{
    public class SimpleValue<T>
    {
        private ReadonlySimpleValue<T> _readonlyInstance;

        public T Value { get; set; }

        public ReadonlySimpleValue<T> AsReadOnly()
        {
            if (_readonlyInstance == null)
            {
                _readonlyInstance = new ReadonlySimpleValue<T>(this);
            }
            return _readonlyInstance;
        }
    }
}
