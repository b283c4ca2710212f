/*
 * State of a job run; Queued is the default value.
 */
namespace Telerik.TestStudio.Shared.Communication.Transports
{
	public enum TestListExecutionStatus
	{
		Queued,
		Running
	}
}
