/*
 * Client view of one machine's process manager: it starts controllers and agents (an agent given
 * its controller's address), reads paths and status, and kills a child process by its port.
 */
using System;
using System.Threading.Tasks;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Telerik.TestStudio.Shared.Communication.Interfaces
{
	public interface IProcessManagerCommunicationLayer : IBaseCommunicationLayer
	{
		Task<ServiceInformation> StartAgentAsync( Uri controller );
		Task<ServiceInformation> StartControllerAsync();
		Task<Uri> GetRemoteRunnerPathAsync();
		Task<Uri> GetProfilerPathAsync();
		Task<ProcessManagerStatus> GetStatus();
		Task<bool> KillChildProcess( int portChildProcessIsBoundTo );
	}
}
