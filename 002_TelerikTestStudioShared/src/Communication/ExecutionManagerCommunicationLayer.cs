/*
 * Wraps the execution manager's HTTP endpoints as typed async calls. Each method passes a relative
 * resource path, plus a body for writes, to the inherited Get, Post, Put or Delete, and returns
 * the deserialized result. Drone and job operations share the "machinereport" and "jobs"
 * resources, using either the bare path or the path plus a machine name or job id. Only
 * GetAvailableDronesAsync and IsEmailSetUp change what the server returns.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Telerik.TestStudio.Shared.Communication
{
	#region ExecutionManagerCommunicationLayer

	public class ExecutionManagerCommunicationLayer : BaseCommunicationLayer, IExecutionManagerCommunicationLayer
	{
		public ExecutionManagerCommunicationLayer( Uri executionManagerUri,
												  ISerializerService serializer,
												  HttpClient httpClient,
												  IStatusCodeToExceptionMapper exceptionMapper )
			: base( executionManagerUri, serializer, httpClient, exceptionMapper ) { }

		public async Task<IDictionary<string, DroneStatus>> GetAvailableDronesAsync()
		{
			// A null result skips the filtering and is returned as null.
			var machineReports = await this.Get<IDictionary<string, DroneStatus>>( "machinereport" );

            //remove drones that are not ready
            if (machineReports != null)
            {
                // Keys are collected first and removed afterwards, because removing entries from a
                // dictionary while enumerating it throws InvalidOperationException.
                var notReadyDronesKeys = new List<string>();
                foreach(var drone in machineReports)
                {
                    if(drone.Value.State != MachineState.ReadyToExecute)
                    {
                        notReadyDronesKeys.Add(drone.Key);
                    }
                }

                foreach(var notReadyDroneKey in notReadyDronesKeys)
                {
                    machineReports.Remove(notReadyDroneKey);
                }
            }

			return machineReports;
		}

		public async Task<DroneStatus> GetDroneAsync( string machineName )
		{
			return await this.Get<DroneStatus>( "machinereport/" + machineName );
		}

		/// <summary>
		/// Same endpoint as GetAvailableDronesAsync, but every drone is returned whatever its
		/// State.
		/// </summary>
		public async Task<IDictionary<string, DroneStatus>> GetAllDronesAsync()
		{
			return await this.Get<IDictionary<string, DroneStatus>>( "machinereport" );
		}

		public async Task<IDictionary<Guid, TestListExecutionStatus>> GetJobRunsAsync()
        {
            return await this.Get<IDictionary<Guid, TestListExecutionStatus>>( "jobruns" );
		}

        public async Task<bool> HasJobRunsAsync()
        {
            return await this.Get<bool>("HasActiveActions");
        }

		public async Task<IDictionary<string, ExpandoObject>> GetPluginsInfo()
		{
			return await this.Get<IDictionary<string, ExpandoObject>>( "plugins" );
		}

		public async Task<bool> IsEmailSetUp()
		{
			var pluginsInfo = await GetPluginsInfo();
			if (pluginsInfo == null) return false;

			// Each ExpandoObject is cast to its dictionary view to test for the key first, since
			// reading a missing member through dynamic throws. For example, plugins {A:
			// CanSendEmail=false, B: no key} give false; adding C: CanSendEmail=true gives true. A
			// non-bool CanSendEmail value would fail at runtime.
			return pluginsInfo.Values.Where( plugin => plugin != null && ((IDictionary<string, object>)plugin).ContainsKey("CanSendEmail"))
							  .Any( plugin => ((dynamic)plugin).CanSendEmail );
		}

		public async Task<IEnumerable<Job>> GetJobsAsync()
		{
			return await this.Get<IEnumerable<Job>>( "jobs" );
		}

		public async Task<Job> GetJob(Guid id)
		{
			return await this.Get<Job>("jobs/" + id);
		}

		public async Task<LicenseInfo> GetLicensingInfo()
		{
			return await this.Get<LicenseInfo>( "licensinginfo" );
		}

		public async Task<Guid?> QueueJobRun( Job testListJob)
		{
			return await this.Post<Guid?, Job>( "jobs", testListJob ); 
		}

		public async Task<Guid?> UpdateJobRun(Job testListJob)
		{
			// The job's Id is placed in the path and the whole job is sent as the body, so a null
			// job throws before any request is made.
			return await this.Put<Guid?, Job>( "jobs/" + testListJob.Id, testListJob );
		} 

		public async Task<bool> ReportProcessManagerToExecutionManager( ProcessManagerReport machinereport )
		{
			// Uses the same per-machine resource that GetDroneAsync reads and
			// ReportProcessManagerShutdown deletes, keyed by MachineDetail.MachineName.
			return await this.Put( "machinereport/" + machinereport.MachineDetail.MachineName, machinereport );
		}

        public async Task<JobCancelResult> AbortAllJobsAsync()
		{
            // A DELETE on the whole jobs collection, as opposed to AbortJobAsync, which targets
            // one job id.
            return await this.Delete<JobCancelResult>( "jobs" );
		}

        public async Task<JobCancelResult> AbortJobAsync(Guid id)
		{
            return await this.Delete<JobCancelResult>( "jobs/" + id.ToString() );
		}

		public async Task<Uri> GetStorageServiceUriAsync()
		{
			return await this.Get<Uri>( "storageservice/" );
		}

		public async Task<bool> ReportProcessManagerShutdown( string machineName )
		{
			return await this.Delete<bool>( "machinereport/" + machineName );
		}

		public async Task<IEnumerable<ProcessInformation>> GetProcessesForMachineAsync(string machineName)
		{
			return await this.Get<IEnumerable<ProcessInformation>>( "processes/" + machineName );
		}
	}
	#endregion //ExecutionManagerCommunicationLayer
}
