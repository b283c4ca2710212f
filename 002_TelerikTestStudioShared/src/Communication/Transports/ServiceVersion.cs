namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// The version a service reports of itself.
	/// </summary>
	public class ServiceVersion
	{
		public string Version { get; set; }
	}
}
