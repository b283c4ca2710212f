using System;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// A run of a test list, queued on the execution manager.
	/// </summary>
	public class Job
	{
		public Guid Id { get; set; }

		public string Name { get; set; }
	}
}
