using System;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// A DTO to indicate the status of all available processes that are sent with the heartbeat.
	/// Used by the Execution Manager for reporting to accessible clients
	/// </summary>
	public class DroneStatus
	{
		/// <summary>
		/// The HostAddress (Uri) of the process manager
		/// The Host node of the Uri should be a network path that can be used by an external machine to access the ProcessManager
		/// The Port node of the Uri is the port that the process manager is under
		/// </summary>
        public Uri HostAddress { get; set; }

        /// <summary>
        /// A number indicating how busy the process manager is. The higher the number,
        /// the more busy the process manager
        /// </summary>
        public double Load { get; set; }

        /// <summary>
        /// Count of processes on the drone, separate from the Load figure.
        /// </summary>
        public int RunningProcesses { get; set; }

        public string OperatingSystem { get; set; }

        /// <summary>
        /// Only ReadyToExecute drones are returned by GetAvailableDronesAsync.
        /// </summary>
        public MachineState State { get; set; }

        public MachineDetail Details { get; set; }

    }
}
