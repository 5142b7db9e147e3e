/*
 * Read-only view of a SimpleValue that reads its origin on each access, so later assignments show
 * through.
 */
namespace Belmeto.Data
{
    public class ReadonlySimpleValue<T>
    {
        private readonly SimpleValue<T> _origin;

        public ReadonlySimpleValue(SimpleValue<T> origin)
        {
            this._origin = origin;
        }

        public T Value { get { return _origin.Value; } }
    }
}
