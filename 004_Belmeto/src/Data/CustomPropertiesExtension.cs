/*
 * Extension methods that let any target read, write or remove an NCustomProperty value as
 * target.GetCustomProperty(prop) and similar calls; each one only forwards to the property object,
 * which holds the values. Every operation has three overloads: one for INDependencyObject targets
 * with a typed value, one fixed to object values, and one generic over both the target and value
 * types.
 */
namespace Belmeto.Data
{
    public static class CustomPropertiesExtension
    {
        public static void DeleteCustomProperty<T>(this INDependencyObject target, NCustomProperty<T> prop)
        {
            prop.Delete(target);
        }

        public static void DeleteCustomProperty(this INDependencyObject target, NCustomProperty<object> prop)
        {
            prop.Delete(target);
        }

        public static void DeleteCustomProperty<TTarget, T>(this TTarget target, NCustomProperty<TTarget, T> prop)
        {
            prop.Delete(target);
        }

        public static T GetCustomProperty<T>(this INDependencyObject target, NCustomProperty<T> prop)
        {
            return prop.GetValue(target);
        }

        public static object GetCustomProperty(this INDependencyObject target, NCustomProperty<object> prop)
        {
            return prop.GetValue(target);
        }

        public static T GetCustomProperty<TTarget, T>(this TTarget target, NCustomProperty<TTarget, T> prop)
        {
            return prop.GetValue(target);
        }

        /// <summary>
        /// Setting a value equal to default(T) removes the entry rather than storing it, so later
        /// gets return the default.
        /// </summary>
        public static void SetCustomProperty<T>(this INDependencyObject target, NCustomProperty<T> prop, T value)
        {
            prop.SetValue(target, value);
        }

        public static void SetCustomProperty(this INDependencyObject target, NCustomProperty<object> prop, object value)
        {
            prop.SetValue(target, value);
        }

        public static void SetCustomProperty<TTarget, T>(this TTarget target, NCustomProperty<TTarget, T> prop, T value)
        {
            prop.SetValue(target, value);
        }
    }
}
