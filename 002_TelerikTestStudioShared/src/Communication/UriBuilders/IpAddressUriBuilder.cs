using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	/// <summary>
	/// Provides all Uris of the local machine network 
	/// </summary>
	public class IpAddressUriBuilder : INetworkableUriBuilder
	{
		/// <summary>
		/// Tests against all current network interfaces
		/// Does NOT filter our loopback interfaces, which offers slight problems with sending data
		/// </summary>
		/// <returns></returns>
		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			foreach ( var ip in GetIpAddressOfMachine() )
			{
				// One address per IPv4 entry; nothing is yielded if the host has none.
				yield return new UriBuilder( modelPath ) { Host = ip }.Uri;
			}
		}

		private IEnumerable<string> GetIpAddressOfMachine()
		{
			var ipEntry = Dns.GetHostEntry( Dns.GetHostName() );

			foreach ( var address in ipEntry.AddressList )
			{
				// Only IPv4 addresses are kept; IPv6 entries are skipped.
				if ( address.AddressFamily == AddressFamily.InterNetwork )
				{
					yield return address.ToString();
				}
			}
		}
	}
}
