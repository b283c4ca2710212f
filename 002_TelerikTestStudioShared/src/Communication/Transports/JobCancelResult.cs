namespace Telerik.TestStudio.Shared.Communication.Transports
{
	public class JobCancelResult
	{
		/// <summary>
		/// How many jobs the abort cancelled.
		/// </summary>
		public int CancelledJobs { get; set; }
	}
}
