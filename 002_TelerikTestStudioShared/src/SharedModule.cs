/*
 * Autofac module that registers the shared services when it is loaded into a ContainerBuilder. It
 * registers HttpClient, the status-code mapper and every ServiceExecutionException subclass in
 * this assembly. It also registers BaseCommunicationLayer subclasses, the file reader/writer, and
 * the local and cloud storage sessions.
 */
using System.Linq;
using System.Net.Http;
using Autofac;
using Telerik.TestStudio.Interfaces.Storage.Local;
using Telerik.TestStudio.Shared.Communication;
using Telerik.TestStudio.Shared.Storage.Cloud;
using Telerik.TestStudio.Shared.Communication.Exceptions;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Storage.Local;

namespace Telerik.TestStudio.Shared
{
    public class SharedModule : Module
    {
        /// <summary>
        /// Registers the components necessary for Manager services to work. 
        /// </summary>
        /// <param name="builder">The container builder being loaded</param>
        protected override void Load(ContainerBuilder builder)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            builder.RegisterType<HttpClient>();

            builder.RegisterType<StatusCodeToExceptionMapper>()
                .As<IStatusCodeToExceptionMapper>();

            // Every subclass is exposed only as ServiceExecutionException, so resolving
            // IEnumerable<ServiceExecutionException> yields one instance of each.
            builder.RegisterAssemblyTypes(assembly)
                .Where(type => type.IsSubclassOf(typeof(ServiceExecutionException)))
                .As<ServiceExecutionException>();

            // These types are reachable only through their implemented interfaces, not by their
            // own class type.
            builder.RegisterAssemblyTypes(assembly)
                .Where(type => type.IsSubclassOf(typeof(BaseCommunicationLayer)))
                .AsImplementedInterfaces();

            builder.RegisterType<FileReaderWriterSync>()
                .As<IFileReaderWriterSync>();

            // LocalStorageSession's only constructor takes a projectPath string, so resolving it
            // requires passing that value as a parameter.
            builder.RegisterType<LocalStorageSession>()
                .As<Telerik.TestStudio.Interfaces.Storage.IRepositorySession>();

            builder.RegisterType<CloudStorageSession>()
                .As<Telerik.TestStudio.Interfaces.Storage.Cloud.ICloudStorageSession>();
        }
    }
}
