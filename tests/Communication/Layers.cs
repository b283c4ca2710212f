using System;
using System.Net;
using System.Net.Sockets;
using Autofac;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared;

namespace Tests.Communication
{
    /// <summary>
    /// Joins the library as its caller does: SharedModule and the caller's serializer.
    /// </summary>
    internal static class Layers
    {
        public static IContainer Container()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<SharedModule>();
            builder.RegisterType<JsonSerializerService>().As<ISerializerService>();
            return builder.Build();
        }

        public static T At<T>(Uri uri)
        {
            return Container().Resolve<T>(new TypedParameter(typeof(Uri), uri));
        }

        /// <summary>
        /// A loopback address where nothing listens.
        /// </summary>
        public static Uri Unanswered()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri("http://localhost:" + port + "/");
        }
    }
}
