using System;
using System.Net.Http;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Telerik.TestStudio.Shared.Communication
{
	/// <summary>
	/// A set of predefined endpoints and methods to handle communication from the ExecutionManager
	/// to the ProcessManager layer
	/// </summary>
	public class ProcessManagerCommunicationLayer : BaseCommunicationLayer, IProcessManagerCommunicationLayer
	{
		/// <summary>
		/// Routes are relative to the process manager base address; a leading slash would change
		/// how they resolve.
		/// </summary>
		private const string ControllerPath = "process/controller";
		private const string AgentPath = "process/agent";
		private const string ExecutorPath = "process/executor";
		private const string ProfilerPath = "process/profiler";
		private const string StatusPath = "status";
		/// <summary>
		/// A port number is appended, e.g. 8080 gives "process/8080".
		/// </summary>
		private const string KillPath = "process/";

		public ProcessManagerCommunicationLayer( Uri processManagerUri,
												 ISerializerService serializer,
												 HttpClient httpClient,
												 IStatusCodeToExceptionMapper exceptionMapper )
			: base( processManagerUri, serializer, httpClient, exceptionMapper ) { }

		/// <summary>
		/// The parameter string is posted as the body; an empty string is sent when none is given.
		/// </summary>
		private async Task<ServiceInformation> StartProcessAsync( string typeOfProcess, string parameters = "" )
		{
			return await this.Post<ServiceInformation, string>( typeOfProcess, parameters );
		}

		/// <summary>
		/// Start the agent process
		/// </summary>
		/// <returns></returns>
		public async Task<ServiceInformation> StartAgentAsync(Uri controller)
		{
		  // The controller address is passed as its string form, so a null controller throws
		  // before any request.
		  return await this.StartProcessAsync( AgentPath, controller.ToString() );
		}

		/// <summary>
		/// Start the controller process
		/// </summary>
		/// <returns></returns>
		public async Task<ServiceInformation> StartControllerAsync()
		{
			return await this.StartProcessAsync( ControllerPath );
		}

		/// <summary>
		/// Return the path to the TestRunner EXE
		/// </summary>
		/// <returns></returns>
		public async Task<Uri> GetRemoteRunnerPathAsync()
		{
			// Despite the Uri type, this is the remote path to the runner executable.
			return await this.Get<Uri>( ExecutorPath );
		}

		/// <summary>
		/// Get the path to the Profiler.exe
		/// </summary>
		/// <returns></returns>
		public async Task<Uri> GetProfilerPathAsync()
		{
			return await this.Get<Uri>(ProfilerPath);
		}

		/// <summary>
		/// Gets the status of the process manager
		/// </summary>
		/// <returns></returns>
		public async Task<ProcessManagerStatus> GetStatus()
		{
			return await this.Get<ProcessManagerStatus>(StatusPath);
		}

		/// <summary>
		/// Begins asynchronous request to kill the specified child process.
		/// </summary>
		/// <param name="portChildProcessIsBoundTo"></param>
		/// <returns></returns>
		public async Task<bool> KillChildProcess(int portChildProcessIsBoundTo)
		{
			// Processes are identified by the port they are bound to, not by process id.
			return await this.Delete<bool>(KillPath + portChildProcessIsBoundTo);
		}
	}
}
