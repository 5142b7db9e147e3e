/*
 * Contract resolver that creates one JSON property for each public property of the type. It wraps
 * each property in an EmptyStringToNullValueProvider.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Belmeto.Configuration
{
	public class EmptyStringToNullResolver : DefaultContractResolver
	{
		protected override IList<JsonProperty> CreateProperties(System.Type type, MemberSerialization memberSerialization)
		{
			return type
					.GetProperties()
					.Select(p =>
					{
						var jsonProperty = this.CreateProperty(p, memberSerialization);
						// Replacing the value provider is what sends every property read through
						// the empty-string check.
						jsonProperty.ValueProvider = new EmptyStringToNullValueProvider(p);
						return jsonProperty;
					})
					.ToList();
		}
	}
}
