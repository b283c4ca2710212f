/*
 * Produces one copy of the given URI for each IPv4 unicast address on the machine's non-loopback,
 * non-tunnel interfaces. Only the host is replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	public class UnicastUriBuilder : INetworkableUriBuilder
	{
		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			// Deferred: the interfaces are read again on every enumeration. If no address matches,
			// the sequence is empty.
			return GetUnicastNicAddresses().Select( ip => new UriBuilder( modelPath ) { Host = ip }.Uri );
		}

		private IEnumerable<string> GetUnicastNicAddresses()
		{
			return ( from nic in NetworkInterface.GetAllNetworkInterfaces()
					 where nic.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
						   nic.NetworkInterfaceType != NetworkInterfaceType.Tunnel
					 from ip in nic.GetIPProperties().UnicastAddresses
					 where ip.Address.AddressFamily == AddressFamily.InterNetwork
					 select ip.Address.ToString() );
		}
	}
}
