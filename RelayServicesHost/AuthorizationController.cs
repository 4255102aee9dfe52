/*
 * Exposes HTTP endpoints under the api route: one reports whether JWT is enabled, one trades
 * credentials for a token, and two are test calls. Authenticate hands the posted credentials to
 * TokenHelpers, and only a non-null result gets a signed token back. The class-level Authorize
 * attribute guards every action except the two marked AllowAnonymous.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace RelayServicesHost
{
    [Authorize]
    [ApiController]
    [Route("api")]
    public class AuthorizationController : Controller
    {
        public readonly TokenHelpers TokenHelpers;

        public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; }

        public AuthorizationController(Microsoft.Extensions.Configuration.IConfiguration configuration, TokenHelpers tokenHelpers)
        {
            Configuration = configuration;
            TokenHelpers = tokenHelpers;
        }


        [AllowAnonymous]
        [HttpGet("Authorization")]
        public ActionResult<bool> TestConnection()
        {
            // GetValue yields false when the Jwt:Enable key is missing, so an unconfigured host
            // answers false.
            bool enableJwt = Configuration.GetValue<bool>("Jwt:Enable");

            if (enableJwt)
                return Ok(true);
            else
                return Ok(false);
        }


        [AllowAnonymous]
        [HttpPost("Authenticate")]
        public IActionResult Authenticate([FromBody] AuthModel creds)
        {
            // Stays 401 unless TokenHelpers accepts the credentials.
            IActionResult response = Unauthorized();
            AuthModel user = TokenHelpers.AuthenticateUser(creds);

            if (user != null)
            {
                var token = TokenHelpers.GenerateJsonWebToken(user);
                response = Ok(new { token = token });
            }

            return response;
        }

        [HttpPost("Post")]
        public string Post()
        {
            var identity = HttpContext.User.Identity as System.Security.Claims.ClaimsIdentity;

            IList<System.Security.Claims.Claim> claim = identity.Claims.ToList();
            // Echoes the first claim of the caller's token, so the reply depends on which claim
            // the token lists first.
            var userID = claim[0].Value;

            return $"LanvoLix Key: {userID}";
        }

        [HttpGet("GetValue")]
        public ActionResult<IEnumerable<string>> Get()
        {
            return new string[] { "Value1", "Value2", "Value3" };
        }
    }
}
