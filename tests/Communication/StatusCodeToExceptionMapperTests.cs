/*
 * Checks that a response whose status code and JSON body come from a known service exception is
 * turned back into that same exception. The mapper is first resolved from SharedModule alone and
 * called directly. It is then used through a profiler layer whose HttpClient wraps a handler that
 * answers every request in memory, so no network is involved. Both cases compare the source
 * control server address, to show that the exception's data survives the round trip.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Telerik.TestStudio.Services.Common.Exceptions;
using Telerik.TestStudio.Shared;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Xunit;

namespace Tests.Communication
{
    public class StatusCodeToExceptionMapperTests
    {
        [Fact]
        public async Task KnownStatusComesBackAsItsExceptionAndOtherCodesAsNull()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<SharedModule>();
            using var container = builder.Build();
            var mapper = container.Resolve<IStatusCodeToExceptionMapper>();

            var sent = new SourceControlNotReachableException(new Uri("http://scm.example/repo"));
            var response = new HttpResponseMessage((HttpStatusCode)(int)sent.StatusCode)
            {
                Content = new ObjectContent<object>(sent.ErrorDictionary, new JsonMediaTypeFormatter())
            };

            var raised = Assert.IsType<SourceControlNotReachableException>(await mapper.GetExceptionFromResponse(response));
            Assert.Equal(sent.SourceControlServerUri, raised.SourceControlServerUri);

            // A bare 404 with no body is not a code the mapper knows, so it is expected to give
            // null rather than throw.
            Assert.Null(await mapper.GetExceptionFromResponse(new HttpResponseMessage(HttpStatusCode.NotFound)));
        }

        [Fact]
        public async Task LayerRaisesTheMappedExceptionAndOtherFailuresFallToTheStatusCheck()
        {
            var sent = new SourceControlNotReachableException(new Uri("http://scm.example/repo"));
            var handler = new AnsweringHandler((HttpStatusCode)(int)sent.StatusCode, sent.ErrorDictionary);
            // The second TypedParameter supplies the layer's HttpClient, so its requests reach
            // AnsweringHandler instead of the network.
            var layer = Layers.Container().Resolve<IProfilerCommunicationLayer>(
                new TypedParameter(typeof(Uri), new Uri("http://profiler.example/")),
                new TypedParameter(typeof(HttpClient), new HttpClient(handler)));

            var raised = await Assert.ThrowsAsync<SourceControlNotReachableException>(() => layer.GetVersion());
            Assert.Equal(sent.SourceControlServerUri, raised.SourceControlServerUri);

            // Status can be changed, so the same layer now sees a 500. No exception is mapped for
            // that code, and the test expects the plain HttpRequestException of a failed status
            // check.
            handler.Status = HttpStatusCode.InternalServerError;
            await Assert.ThrowsAsync<HttpRequestException>(() => layer.Ping());
        }

        private class AnsweringHandler : HttpMessageHandler
        {
            private readonly object _body;

            public AnsweringHandler(HttpStatusCode status, object body)
            {
                Status = status;
                _body = body;
            }

            public HttpStatusCode Status { get; set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Every request gets the current Status and the same JSON body, whatever its path
                // or method.
                return Task.FromResult(new HttpResponseMessage(Status) { Content = new ObjectContent<object>(_body, new JsonMediaTypeFormatter()) });
            }
        }
    }
}
