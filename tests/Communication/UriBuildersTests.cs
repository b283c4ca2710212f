/*
 * Checks that each INetworkableUriBuilder rewrites only the host of a model address and keeps the
 * scheme, port and path. It also checks that the host it gives is the one that builder stands for.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Telerik.TestStudio.Shared.Communication.UriBuilders;
using Telerik.TestStudio.Shared.Communication.UriBuilders.Interfaces;
using Xunit;

namespace Tests.Communication
{
    public class UriBuildersTests
    {
        private static readonly Uri Model = new Uri("http://localhost:8009/service/");

        private static Uri[] Transform(INetworkableUriBuilder builder)
        {
            var candidates = builder.Transform(Model).ToArray();
            Assert.All(candidates, uri => Assert.Equal("http://*:8009/service/", uri.AbsoluteUri.Replace(uri.Host, "*")));
            return candidates;
        }

        [Fact]
        public void EachBuilderGivesTheHostsItNames()
        {
            // The default builder is expected to return the model unchanged. The DNS, machine name
            // and domain name builders each give one candidate, whose host is compared with the
            // system's value ignoring case.
            Assert.Equal(Model, Assert.Single(Transform(new DefaultUriBuilder())));
            Assert.Equal(Dns.GetHostName(), Assert.Single(Transform(new DnsUriBuilder())).Host, true);
            Assert.Equal(Environment.MachineName, Assert.Single(Transform(new MachineNameUriBuilder())).Host, true);
            Assert.Equal(FullyQualifiedDomainNameUriBuilder.GetLocalHostFullyQualifiedDomainName(),
                Assert.Single(Transform(new FullyQualifiedDomainNameUriBuilder())).Host, true);

            // The IP address builder may give several candidates, each expected to be an IPv4
            // address. None of the unicast builder's candidates may be a loopback address.
            Assert.All(Transform(new IpAddressUriBuilder()),
                uri => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(uri.Host).AddressFamily));
            Assert.All(Transform(new UnicastUriBuilder()), uri => Assert.False(IPAddress.IsLoopback(IPAddress.Parse(uri.Host))));
        }
    }
}
