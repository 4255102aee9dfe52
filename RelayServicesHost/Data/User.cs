/*
 * Holds a per-instance user id and token, plus a static login extension shared by all instances.
 */
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;

namespace RelayServicesHost.Data
{
  public class User
  {
    public string UserId { get; set; }
    public static string LoginExtension { get; set; }
    public string Token { get; set; }
  }
}
