/*
 * A profiler service offers only the base service calls.
 */
namespace Telerik.TestStudio.Shared.Communication.Interfaces
{
	public interface IProfilerCommunicationLayer : IBaseCommunicationLayer
	{
	}
}
