using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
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

            Assert.Null(await mapper.GetExceptionFromResponse(new HttpResponseMessage(HttpStatusCode.NotFound)));
        }
    }
}
