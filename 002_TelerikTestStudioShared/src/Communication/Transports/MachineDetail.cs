/*
 * Names the machine inside a process manager's report.
 */
namespace Telerik.TestStudio.Shared.Communication.Transports
{
	public class MachineDetail
	{
		public string MachineName { get; set; }
	}
}
