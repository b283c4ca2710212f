using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Stubs.Services;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared.Communication;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Xunit;

namespace Tests.Communication
{
    public class BaseCommunicationLayerTests
    {
        [Fact]
        public async Task ServiceBasicsAndTheLog()
        {
            await using var service = new ExecutionCoordinatorStandIn();
            await service.StartAsync();
            var layer = Layers.At<IExecutionManagerCommunicationLayer>(service.Uri);

            Assert.False(string.IsNullOrEmpty((await layer.GetVersion()).Version));
            Assert.False(await layer.LogEnabled());
            await layer.EnableLog();
            Assert.Equal("pong", await layer.Ping());
            Assert.True(await layer.LogEnabled());
            Assert.True(await layer.LogSize() > 0);

            string logFile = await layer.GetShadowCopiedLogFileName();
            Assert.Contains("GET /ping", File.ReadAllText(logFile));
            File.Delete(logFile);

            await layer.DisableLog();
            // The log is disabled before it is cleared, so neither the clear request nor the size
            // query that follows is logged, and the size can come back as 0.
            await layer.ClearLog();
            Assert.Equal(0, await layer.LogSize());
            Assert.True(await layer.Kill());

            Assert.True(layer.ValidateUri(service.Uri, out string error));
            // A relative Uri is expected to fail validation and to fill error with a message.
            Assert.False(layer.ValidateUri(new Uri("relative", UriKind.Relative), out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public async Task ProfilerAnswersAtItsOwnAddress()
        {
            await using var profiler = new ProfilerStandIn();
            await profiler.StartAsync();
            var layer = Layers.At<IProfilerCommunicationLayer>(profiler.Uri);

            Assert.Equal(profiler.Uri, layer.Uri);
            Assert.Equal("pong", await layer.Ping());
            Assert.NotNull((await layer.GetVersion()).Version);
            Assert.True(await layer.Kill());
        }

        [Fact]
        public async Task GetWithRetryGivesUpWhenNothingAnswers()
        {
            // Unanswered binds a free loopback port and releases it at once, so connections there
            // are refused. The test expects GetWithRetry to keep trying for the one second it is
            // given and then throw an AggregateException that holds more than one failure.
            var layer = new RetryingLayer(Layers.Unanswered());

            var error = await Assert.ThrowsAsync<AggregateException>(() => layer.Version(TimeSpan.FromSeconds(1)));
            Assert.True(error.InnerExceptions.Count > 1);
        }

        private class RetryingLayer : BaseCommunicationLayer
        {
            /// <summary>
            /// This subclass exists only so the test can call the protected GetWithRetry.
            /// </summary>
            public RetryingLayer(Uri uri) : base(uri, new JsonSerializerService(), new HttpClient(), null) { }

            public Task<string> Version(TimeSpan howLong) => GetWithRetry<string>("serviceversion", howLong);
        }
    }
}
