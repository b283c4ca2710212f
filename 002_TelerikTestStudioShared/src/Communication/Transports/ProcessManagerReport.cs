using System;
using System.Collections.Generic;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// What a process manager reports of its machine to the execution manager.
	/// </summary>
	public class ProcessManagerReport
	{
		public MachineDetail MachineDetail { get; set; }

		public Uri HostAddress { get; set; }

		public MachineState State { get; set; }

		public List<ProcessInformation> Processes { get; set; }
	}
}
