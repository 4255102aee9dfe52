/*
 * Serves GET on api/V2 with the fixed text "API version 2". The explorer setting keeps this route
 * out of generated API descriptions.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using RelayServices.Data;
using Microsoft.AspNetCore.Http;

namespace RelayServicesHost.Controllers
{
	[Route("api/[controller]")]
	[ApiExplorerSettings(IgnoreApi = true)]
	[ApiController]
	public class V2Controller : ControllerBase
	{
		private ILogger log;

		public V2Controller(ILogger<V2Controller> logger)
		{
			this.log = logger;
		}
		[HttpGet]
		public string Get()
		{
			string apiVersion = "2";
			string result = "API version " + apiVersion;
			// Uses a structured template, so apiVersion is logged as a named property rather than
			// joined into the text.
			log.LogDebug("API version {apiVersion}", apiVersion);
			return result;
		}
	}

}
