using System;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// A helper object to compound the in memory ProcessManagerReport, the ExecutionManagerAccessibility
	/// and the router of ProcessManagerCommunication layer itself.
	/// This object solely used for diagnostic purposes.
	/// </summary>
	public class ProcessManagerStatus
	{
		/// <summary>
		/// Values are fixed at construction; setters are private.
		/// </summary>
		public ProcessManagerStatus( Uri executionManagerUri,
                                           bool isExecutionManagerResponding,
                                           ProcessManagerReport processManagerReport)
        {
            ExecutionManagerUri = executionManagerUri;
            IsExecutionManagerResponding = isExecutionManagerResponding;
            ProcessManagerReport = processManagerReport;
        }

		/// <summary>
		/// The execution manager uri
		/// </summary>
        public Uri ExecutionManagerUri { get; private set; }
        /// <summary>
        /// Reflects whether the coordinator answered when this status was built.
        /// </summary>
        public bool IsExecutionManagerResponding { get; private set; }
        /// <summary>
        /// May be null if no report is held in memory.
        /// </summary>
        public ProcessManagerReport ProcessManagerReport { get; private set; }
    }
}
