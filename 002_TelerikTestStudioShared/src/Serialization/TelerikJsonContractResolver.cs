/*
 * Builds Json.NET contracts that follow the Web API formatter's required-member rules. Each
 * property the base resolver creates is passed to ConfigureProperty, which asks the formatter's
 * RequiredMemberSelector whether that member is required.
 */
using System.Collections.Concurrent;
using System.Net.Http.Formatting;
using System.Reflection;
using Newtonsoft.Json;
using Telerik.TestStudio.Interfaces.Serialization;
using Newtonsoft.Json.Serialization;
using Telerik.TestStudio.Shared;

namespace Telerik.TestStudio.Shared.Serialization
{
	public class TelerikJsonContractResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
	{
		readonly MediaTypeFormatter _formatter;

		public TelerikJsonContractResolver(MediaTypeFormatter formatter)
		{
			_formatter = formatter;
			// With this false, types marked [Serializable] are serialized by their fields rather
			// than their public properties.
			base.IgnoreSerializableAttribute = false;
		}

		private void ConfigureProperty(MemberInfo member, JsonProperty property)
		{
			// When there is no selector, every property gets Required.Default and is optional.
			if (_formatter.RequiredMemberSelector != null && _formatter.RequiredMemberSelector.IsRequiredMember(member))
			{
				// A required member must be present in the JSON but may be null, and it is always
				// written, even when its value is null or default.
				property.Required = Required.AllowNull;
				property.DefaultValueHandling = DefaultValueHandling.Include;
				property.NullValueHandling = NullValueHandling.Include;
			}
			else
			{
				property.Required = Required.Default;
			}
		}

		override protected JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);

			ConfigureProperty(member, property);

			return property;
		}
	}
}
