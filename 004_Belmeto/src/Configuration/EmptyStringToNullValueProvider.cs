/*
 * Value provider that reads and writes one reflected property and turns an empty string into null
 * on read. Together with NullValueHandling.Ignore, as JsonConfigEx and JsonFile set it, this
 * leaves empty strings out of written JSON.
 */
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace Belmeto.Configuration
{
#pragma warning disable SEC0139 // Far Boundary Violation Data from an outbound piece of code is being used to influence potentially dangerous operations
	public class EmptyStringToNullValueProvider : IValueProvider
	{
		private readonly PropertyInfo _propertyInfo;

		public EmptyStringToNullValueProvider(PropertyInfo propertyInfo)
		{
			this._propertyInfo = propertyInfo;
		}

		public object GetValue(object target)
		{
			var result = this._propertyInfo.GetValue(target, null);
			if (this._propertyInfo.PropertyType == typeof(string))
			{
				// Only a zero-length string is nulled; null stays null through the ?. and
				// whitespace-only strings are kept.
				if (((string)result)?.Length == 0)
				{
					result = null;
				}
			}

			return result;
		}

		public void SetValue(object target, object value)
		{
			// Writes pass through unchanged, so an empty string in JSON is still stored as an
			// empty string.
			this._propertyInfo.SetValue(target, value, null);
		}
	}
#pragma warning restore SEC0139 // Far Boundary Violation Data from an outbound piece of code is being used to influence potentially dangerous operations
}
