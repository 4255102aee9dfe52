/*
 * Middleware that checks each request's remote address against IP addresses parsed once from a
 * ";"-separated string at construction, answering 403 with no body otherwise.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    /// <summary>Lets through only requests from the addresses of a ";"-separated list; others get 403.</summary>
    public class WhiteList
    {
        private readonly RequestDelegate _next;
        private readonly ILogger _log;
        private readonly IPAddress[] _allowed;

        public WhiteList(RequestDelegate next, ILogger<WhiteList> logger, string whiteList)
        {
            _next = next;
            _log = logger;
            // Any entry that is not an IP address throws at construction; an empty string blocks
            // all requests.
            _allowed = whiteList.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(IPAddress.Parse).ToArray();
        }

        public async Task Invoke(HttpContext context)
        {
            var remote = context.Connection.RemoteIpAddress;
            if (remote != null && remote.IsIPv4MappedToIPv6) remote = remote.MapToIPv4();
            if (remote == null || !_allowed.Contains(remote))
            {
                _log.LogWarning("Forbidden request from {remoteIp}", remote);
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                // Returning without calling _next ends the pipeline here.
                return;
            }
            await _next(context);
        }
    }

    /// <summary>A row of the Services page's IP white list.</summary>
    public class RestrictIP
    {
        public int Id { get; set; }
        public string IPAddress { get; set; }
    }
}
