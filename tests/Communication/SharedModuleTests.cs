/*
 * Checks that the container built by Layers.Container maps each library interface to its expected
 * implementation. The layers and the cloud storage session are built for an address passed as a
 * TypedParameter of Uri. The local repository session is built from a project path passed by name.
 */
using System;
using System.IO;
using Autofac;
using Telerik.TestStudio.Interfaces.Storage;
using Telerik.TestStudio.Interfaces.Storage.Cloud;
using Telerik.TestStudio.Interfaces.Storage.Local;
using Telerik.TestStudio.Shared.Communication;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Storage.Cloud;
using Telerik.TestStudio.Shared.Storage.Local;
using Xunit;

namespace Tests.Communication
{
    public class SharedModuleTests
    {
        [Fact]
        public void ContainerResolvesTheLibrarysParts()
        {
            using var container = Layers.Container();
            var address = new TypedParameter(typeof(Uri), new Uri("http://machine.example:8009/"));

            Assert.IsType<StatusCodeToExceptionMapper>(container.Resolve<IStatusCodeToExceptionMapper>());
            Assert.IsType<ExecutionManagerCommunicationLayer>(container.Resolve<IExecutionManagerCommunicationLayer>(address));
            Assert.IsType<ProcessManagerCommunicationLayer>(container.Resolve<IProcessManagerCommunicationLayer>(address));
            var profiler = container.Resolve<IProfilerCommunicationLayer>(address);
            Assert.Equal(new Uri("http://machine.example:8009/"), profiler.Uri);
            Assert.IsType<FileReaderWriterSync>(container.Resolve<IFileReaderWriterSync>());

            // The local session is expected to keep its results under project/Results/Load, built
            // with Path.Combine so the separator matches the running system.
            var local = container.Resolve<IRepositorySession>(new NamedParameter("projectPath", "project"));
            Assert.Equal(Path.Combine("project", "Results", "Load"), local.RepositoryUri);
            var cloud = container.Resolve<ICloudStorageSession>(address);
            Assert.IsType<CloudStorageSession>(cloud);
            // The cloud session is expected to keep the address as text, with its trailing slash
            // intact.
            Assert.Equal("http://machine.example:8009/", cloud.RepositoryUri);
        }
    }
}
