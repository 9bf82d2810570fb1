using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace IxvaZo.Tests
{
    /// <summary>
    /// The stand-in web API (stubs/Api) started in this process on a free loopback port with its
    /// seed data; IXVAZO_API_URL points at it until Dispose stops it.
    /// </summary>
    public sealed class ApiServer : IDisposable
    {
        private readonly WebApplication _app;
        private readonly string _previousUrl = Environment.GetEnvironmentVariable("IXVAZO_API_URL");

        /// <summary>The base address, e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
        public string Url { get; }

        public ApiServer()
        {
            _app = IxvaZo.Api.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
            _app.StartAsync().GetAwaiter().GetResult();
            Url = _app.Urls.First().TrimEnd('/');
            Environment.SetEnvironmentVariable("IXVAZO_API_URL", Url);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("IXVAZO_API_URL", _previousUrl);
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }
}
