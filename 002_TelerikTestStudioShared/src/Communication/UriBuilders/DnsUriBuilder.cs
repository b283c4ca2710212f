using System;
using System.Collections.Generic;
using System.Net;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	/// <summary>
	/// DNS resolver uri builder - resolves only to the machien host name
	/// </summary>
	public class DnsUriBuilder : INetworkableUriBuilder
	{
		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			// Only the host is replaced; scheme, port and path are kept.
			var builder = new UriBuilder( modelPath ) { Host = Dns.GetHostName() };
			yield return builder.Uri;
		}
	}
}
