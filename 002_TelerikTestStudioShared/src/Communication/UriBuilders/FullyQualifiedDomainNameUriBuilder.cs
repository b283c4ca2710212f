using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;

namespace Telerik.TestStudio.Shared.Communication.UriBuilders
{
	/// <summary>
	/// Provides Uri for the local host registered with Fully Qualified Domain Name
	/// </summary>
	public class FullyQualifiedDomainNameUriBuilder : INetworkableUriBuilder
	{
        /// <summary>
        /// Retrieve the Machine's Fully Qualified Domain Name (if it exists). 
        /// Executability fix: For the most part the HostName can just be used
        /// locally, but when connecting to the server, the Fully Qualified
        /// Domain Name must be used.
        /// </summary>
        /// <returns></returns>
        public static string GetLocalHostFullyQualifiedDomainName()
        {
            // When DomainName is empty or whitespace the bare host name is returned, e.g. "box" +
            // "corp.local" gives "box.corp.local", else "box".
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            if (!string.IsNullOrWhiteSpace(ipGlobalProperties.DomainName))
            {
                return $"{ipGlobalProperties.HostName}.{ipGlobalProperties.DomainName}";
            }

            return ipGlobalProperties.HostName;
        }

		public IEnumerable<Uri> Transform( Uri modelPath )
		{
			// Each enumeration re-reads the local identity because the body is lazy.
			var builder = new UriBuilder( modelPath ) { Host = GetLocalHostFullyQualifiedDomainName() };
			yield return builder.Uri;
		}
	}
}
