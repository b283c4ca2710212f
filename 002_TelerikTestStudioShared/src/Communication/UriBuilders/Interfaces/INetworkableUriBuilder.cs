using System;
using System.Collections.Generic;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces
{
	/// <summary>
	/// Turns one address into the addresses under which this machine may be reached.
	/// </summary>
	public interface INetworkableUriBuilder
	{
		IEnumerable<Uri> Transform( Uri modelPath );
	}
}
