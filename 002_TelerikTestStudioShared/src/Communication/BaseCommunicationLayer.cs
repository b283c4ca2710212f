/*
 * Wraps an HttpClient bound to a remote service's base address so that derived classes can send
 * GET, POST, PUT, DELETE and HEAD requests with JSON bodies. The protected request helpers pass
 * each response to HandleResponse. It first lets the optional exception mapper turn the response
 * into a specific exception, then throws on a non-success status, and for typed calls reads the
 * body with a JSON formatter built from the serializer's settings. Public members build on these
 * helpers to query, clear, toggle and download the service's log, to read its version, to ping it
 * and to ask it to shut down. GetWithRetry repeats a GET with doubling delays until a deadline
 * passes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Telerik.TestStudio.Interfaces.Serialization;
using Telerik.TestStudio.Shared.Communication.Interfaces;
using Telerik.TestStudio.Shared.Communication.Transports;
using Telerik.TestStudio.Shared.Serialization;

namespace Telerik.TestStudio.Shared.Communication
{
    /// <summary>
    /// Base Client-side communication layer to a remote service.
    /// </summary>
    public abstract class BaseCommunicationLayer : IBaseCommunicationLayer
    {
        private const string ServicePath = "serviceversion";
        private const string PingPath = "ping";
        private const string LogPath = "log";
        private const string LogEnabledHeaderKey = "Log-Enabled";
        private const string LogSizeHeaderKey = "Log-Size";

        private readonly ISerializerService _serializer;
        private readonly HttpClient _httpClient;
        private readonly IStatusCodeToExceptionMapper _exceptionMapper;

        private HttpClient _uriValidationHttpClient;

        /// <summary>
        /// The passed client is changed in place: its base address becomes endPointUri, so relative
        /// resource strings resolve against it, and JSON is added to its Accept header.
        /// exceptionMapper is not null-checked; when it is null, responses get only the plain
        /// status check.
        /// </summary>
        protected BaseCommunicationLayer(Uri endPointUri, ISerializerService serializer, HttpClient httpClient, IStatusCodeToExceptionMapper exceptionMapper)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }

            if (endPointUri == null)
            {
                throw new ArgumentNullException("endPointUri");
            }

            if (httpClient == null)
            {
                throw new ArgumentNullException("httpClient");
            }

            _serializer = serializer;
            _httpClient = httpClient;
            _exceptionMapper = exceptionMapper;
            _httpClient.BaseAddress = endPointUri;
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(MediaTypes.ApplicationJson));
            Uri = endPointUri;
        }

        public async Task<bool> LogEnabled()
        {
            // The answer comes from the first value of the Log-Enabled response header of a HEAD
            // request. bool.Parse throws unless that value reads "true" or "false", ignoring case.
            IEnumerable<string> headerValues = await Head(LogPath, LogEnabledHeaderKey);
            return bool.Parse(headerValues.First());
        }

        public async Task<long?> LogSize()
        {
            IEnumerable<string> headerValues = await Head(LogPath, LogSizeHeaderKey);
            // long.Parse throws on a missing or non-numeric first value, so this path never yields
            // null despite the nullable return type.
            return long.Parse(headerValues.First());
        }

        public async Task ClearLog()
        {
            await Delete(LogPath);
        }

        public async Task EnableLog()
        {
            // The flag travels in the query string; the body is the empty object that Post(string)
            // serializes.
            await Post("log?enableFlag=true");
        }

        public async Task DisableLog()
        {
            await Post("log?enableFlag=false");
        }

        public async Task<string> GetShadowCopiedLogFileName()
        {
            string tempDirectory = Path.GetTempPath();

            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(Path.GetTempPath());
            }

            // GetTempPath ends with a directory separator, so this gives a name like
            // "<temp>/<host> <guid>.txt". The GUID keeps repeated downloads from the same host
            // apart.
            string tempFileName = tempDirectory + Uri.Host + " " + Guid.NewGuid() + ".txt";

            // GetStreamAsync skips HandleResponse, so the exception mapper is not consulted here.
            // A failing status surfaces as the HttpClient's own exception instead.
            using (Stream logStream = await _httpClient.GetStreamAsync(LogPath))
            {
                using (Stream fileStream = File.OpenWrite(tempFileName))
                {
                    await logStream.CopyToAsync(fileStream);
                }
            }

            return tempFileName;
        }

        public Uri Uri { get; private set; }
        public async Task<ServiceVersion> GetVersion()
        {
            return await Get<ServiceVersion>(ServicePath);
        }

        public async Task<string> Ping()
        {
            return await Get<string>(PingPath);
        }

        public async Task<bool> Kill()
        {
            // DELETE goes to the absolute endpoint URI rather than a resource under it. The mapper
            // may throw, but there is no success check, so any other unmapped status returns false
            // rather than throwing; only 202 Accepted gives true.
            HttpResponseMessage response = await _httpClient.DeleteAsync(Uri);
            await CheckForKnownResponseCode(response);

            return response.StatusCode == HttpStatusCode.Accepted;
        }

        protected async Task Delete(string resource)
        {
            HttpResponseMessage response = await _httpClient.DeleteAsync(resource);
            await HandleResponse(response);
        }

        protected async Task<T> Delete<T>(string resource)
        {
            HttpResponseMessage response = await _httpClient.DeleteAsync(resource);
            return await HandleResponse<T>(response);
        }

        protected async Task<IEnumerable<string>> Head(string resource, string headerKey)
        {
            var request = new HttpRequestMessage(HttpMethod.Head, resource);
            HttpResponseMessage response = await _httpClient.SendAsync(request);
            await HandleResponse(response);
            // HttpResponseHeaders.GetValues throws if the header is absent from the response.
            return response.Headers.GetValues(headerKey);
        }

        protected async Task<T> Get<T>(string resource)
        {
            HttpResponseMessage response = await _httpClient.GetAsync(resource);
            return await HandleResponse<T>(response);
        }

        protected async Task<T> GetWithRetry<T>(string resource, TimeSpan howLongToRetry)
        {
            var cumulativeExceptions = new List<Exception>();
            // The wait doubles after each failed try, so the waits are 250, 500, 1000 ms and so
            // on.
            TimeSpan backOffDelay = TimeSpan.FromMilliseconds(250);

            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            CancellationToken cancelToken = cancelTokenSource.Token;

            // This timer cancels the shared token once howLongToRetry has passed. The token also
            // aborts a GET that is still in flight.
            Task.Delay(howLongToRetry)
                .ContinueWith(task =>
                {
                    cancelTokenSource.Cancel();
                });

            while (true)
            {
                try
                {
                    HttpResponseMessage response = await _httpClient.GetAsync(resource, cancelToken);
                    return await HandleResponse<T>(response);
                }
                catch(Exception ex)
                {
                    // Every failure is kept, including mapped exceptions and the cancellation of
                    // an aborted request, so the final AggregateException lists every try.
                    cumulativeExceptions.Add(ex);
                }

                if (cancelToken.IsCancellationRequested)
                {
                    break;
                }

                try
                {
                    // With a 1 s limit: try at 0, wait 250 ms, try at about 250 ms, wait 500 ms,
                    // try at about 750 ms. The next 1000 ms wait is cut short at about 1 s, and
                    // the loop ends.
                    await Task.Delay(backOffDelay, cancelToken);
                }
                catch
                {
                    // A cancelled delay throws. Cancelling again keeps the token's state
                    // consistent for the check that follows.
                    cancelTokenSource.Cancel();
                }

                if (cancelToken.IsCancellationRequested)
                {
                    break;
                }

                backOffDelay += backOffDelay;
            }

            // We had to keep retrying and the timeout expired. Race condition could happen if we dont break first but timeout expires right here, but should be safe
            throw new AggregateException("Unable to GET from remote endpoint " + resource, cumulativeExceptions);
        }

        protected async Task<T> Post<T, U>(string resource, U objectToPost)
        {
            HttpResponseMessage response = await _httpClient.PostAsync<U>(resource, objectToPost, JsonFormatter);
            return await HandleResponse<T>(response);
        }

        protected async Task Post<U>(string resource, U objectToPost)
        {
            HttpResponseMessage response = await _httpClient.PostAsync<U>(resource, objectToPost, JsonFormatter);
            await HandleResponse(response);
        }

        protected async Task Post(string resource)
        {
            // Endpoints that take no payload still get a JSON body, here an empty object.
            HttpResponseMessage response = await _httpClient.PostAsync<object>(resource, new object(), JsonFormatter);
            await HandleResponse(response);
        }

        protected async Task<T> Put<T, U>(string resource, U objectToPost)
        {
            HttpResponseMessage response = await _httpClient.PutAsync<U>(resource, objectToPost, JsonFormatter);
            return await HandleResponse<T>(response);
        }

        protected async Task<bool> Put<U>(string resource, U objectToPost)
        {
            HttpResponseMessage response = await _httpClient.PutAsync<U>(resource, objectToPost, JsonFormatter);
            await HandleResponse(response);
            // Failures surface as exceptions, so the result is true whenever the method returns.
            return true;
        }

        private async Task HandleResponse(HttpResponseMessage response)
        {
            await CheckForKnownResponseCode(response);
            // The mapper runs first so that known status codes raise their specific exception.
            // Only unmapped failures fall through to the generic HttpRequestException.
            response.EnsureSuccessStatusCode();
        }

        private async Task<T> HandleResponse<T>(HttpResponseMessage response)
        {
            await HandleResponse(response);
            // A response without content yields default(T), for example null for reference types.
            return response.Content == null ? default(T) : await response.Content.ReadAsAsync<T>(MediaFormatters);
        }

        private async Task CheckForKnownResponseCode(HttpResponseMessage response)
        {
            if (_exceptionMapper != null)
            {
                Exception exception = await _exceptionMapper.GetExceptionFromResponse(response);

                if (exception != null)
                {
                    throw exception;
                }
            }
        }

        public bool ValidateUri(Uri uri, out string error)
        {
            if(_uriValidationHttpClient == null)
            {
                // A separate client, created once on first use, is used only for validation, so
                // the service client's base address is never touched.
                _uriValidationHttpClient = new HttpClient();
            }

            error = string.Empty;
            try
            {
                // No request is sent. The URI counts as valid if the BaseAddress setter accepts
                // it. Otherwise the setter's exception message is returned through error.
                _uriValidationHttpClient.BaseAddress = uri;
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            return true;
        }

        protected virtual IEnumerable<MediaTypeFormatter> MediaFormatters
        {
            // Virtual so that derived layers can supply extra formatters for reading response
            // bodies. Request bodies always use JsonFormatter.
            get { return new List<MediaTypeFormatter> { JsonFormatter }; }
        }

        protected MediaTypeFormatter JsonFormatter
        {
            // A new formatter is built on each access, so it always carries the serializer's
            // current settings.
            get { return new TelerikJsonMediaTypeFormatter { SerializerSettings = _serializer.SerializerSettings }; }
        }
    }
}
