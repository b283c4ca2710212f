using System;

namespace Telerik.TestStudio.Shared.Communication.Transports
{
	/// <summary>
	/// Where a started service answers.
	/// </summary>
	public class ServiceInformation
	{
		public Uri ServiceUri { get; set; }
	}
}
