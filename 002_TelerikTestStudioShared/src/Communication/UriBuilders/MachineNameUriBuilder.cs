using System;
using System.Collections.Generic;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	/// <summary>
	/// Provides a Uri registered only with the local machine name
	/// </summary>
	public class MachineNameUriBuilder : INetworkableUriBuilder
	{
		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			// Uses the NetBIOS machine name, which may differ from the DNS host name.
			var builder = new UriBuilder( modelPath ) { Host = Environment.MachineName };
			yield return builder.Uri;
		}
	}
}
