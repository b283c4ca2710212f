using System.Net.Http.Formatting;

namespace Telerik.TestStudio.Shared.Serialization
{
	/// <summary>
	/// The library's JSON formatter: its settings resolve contracts with the library's contract
	/// resolver, unless a caller replaces the settings.
	/// </summary>
	public class TelerikJsonMediaTypeFormatter : JsonMediaTypeFormatter
	{
		public TelerikJsonMediaTypeFormatter()
		{
			SerializerSettings.ContractResolver = new TelerikJsonContractResolver(this);
		}
	}
}
