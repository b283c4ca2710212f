namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// A process that a process manager started, known by the port it is bound to.
	/// </summary>
	public class ProcessInformation
	{
		public string Name { get; set; }

		public int Port { get; set; }
	}
}
