// Base of the stand-ins for the remote services that the shared library's clients call: each is a
// small web service on a free loopback port, in this process, keeping its state in memory. This
// base serves what every service offers: its version, ping, its request log and being stopped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Telerik.TestStudio.Shared.Communication.Transports;

namespace Stubs.Services
{
    public abstract class StandInService : IAsyncDisposable
    {
        private readonly StringBuilder _log = new StringBuilder();
        private readonly HashSet<string> _connections = new HashSet<string>();
        private bool _logEnabled;
        private WebApplication _app;

        /// <summary>
        /// The service's address, known once it has started.
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// How many connections clients have opened to the service.
        /// </summary>
        public int Connections
        {
            get { lock (_log) return _connections.Count; }
        }

        public async Task StartAsync()
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0));
            _app = builder.Build();

            _app.Use(async (context, next) =>
            {
                lock (_log)
                {
                    _connections.Add(context.Connection.Id);
                    if (_logEnabled)
                    {
                        _log.AppendLine(DateTime.UtcNow.ToString("o") + " " + context.Request.Method + " " + context.Request.Path + context.Request.QueryString);
                    }
                }
                await next();
            });

            _app.MapGet("/serviceversion", () => Json(new ServiceVersion { Version = GetType().Assembly.GetName().Version.ToString() }));
            _app.MapGet("/ping", () => Json("pong"));
            _app.MapMethods("/log", new[] { "HEAD" }, (HttpResponse response) =>
            {
                lock (_log)
                {
                    response.Headers["Log-Enabled"] = _logEnabled.ToString();
                    response.Headers["Log-Size"] = Encoding.UTF8.GetByteCount(_log.ToString()).ToString();
                }
            });
            _app.MapGet("/log", () => { lock (_log) return Results.Text(_log.ToString()); });
            _app.MapDelete("/log", () => { lock (_log) _log.Clear(); });
            _app.MapPost("/log", (bool enableFlag) => { lock (_log) _logEnabled = enableFlag; });
            _app.MapDelete("/", () => Results.StatusCode(StatusCodes.Status202Accepted));
            MapRoutes(_app);

            await _app.StartAsync();
            Uri = new Uri(_app.Urls.First() + "/");
        }

        /// <summary>
        /// Adds the routes of the service itself.
        /// </summary>
        protected abstract void MapRoutes(WebApplication app);

        protected static IResult Json(object value)
        {
            return Results.Text(JsonConvert.SerializeObject(value), "application/json");
        }

        protected static async Task<T> Read<T>(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
        }

        public async ValueTask DisposeAsync()
        {
            if (_app != null)
            {
                await _app.DisposeAsync();
            }
        }
    }
}
