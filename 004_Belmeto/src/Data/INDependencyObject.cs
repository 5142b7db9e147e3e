namespace Belmeto.Data
{
    /// <summary>
    /// Marks objects that carry custom property values (see NCustomProperty); the values are held
    /// by the property objects, so the interface needs no members.
    /// </summary>
    public interface INDependencyObject
    {
    }
}
