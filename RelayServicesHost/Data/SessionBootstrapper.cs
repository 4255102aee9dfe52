/*
 * Copies a username and password from SessionState into the HTTP session when the session lacks
 * them, and removes each entry it moves. It then redirects to /Licence when both values are set
 * and the request is for the root path. When both are empty and the request is for any other path,
 * it redirects to the root instead.
 */
using Microsoft.AspNetCore.Http;

namespace RelayServicesHost.Data
{
  public class SessionBootstrapper
  {
    private readonly IHttpContextAccessor accessor;
    private readonly SessionState session;


    public SessionBootstrapper(IHttpContextAccessor _accessor, SessionState _session)
    {
      accessor = _accessor;
      session = _session;
    }

    public void Bootstrap()
    {
      string username = accessor.HttpContext.Session.GetString("Username");
      string password = accessor.HttpContext.Session.GetString("Password");

      // A value already in the HTTP session wins, and in that case the dictionary entry is left
      // untouched.
      if (session.Items.ContainsKey("Username") && username == null)
      {
        username = session.Items["Username"]?.ToString();
        accessor.HttpContext.Session.SetString("Username", username);
        session.Items.Remove("Username");
      }


      if (session.Items.ContainsKey("Password") && password == null)
      {
        password = session.Items["Password"].ToString();
        accessor.HttpContext.Session.SetString("Password", password);
        session.Items.Remove("Password");
      }


      // When only one credential is set, neither branch matches and no redirect is issued.
      if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password) && accessor.HttpContext.Request.Path == "/")
      {
        accessor.HttpContext.Response.Redirect("/Licence");
      }
      else if (string.IsNullOrEmpty(username) && string.IsNullOrEmpty(password) && accessor.HttpContext.Request.Path != "/")
      {
        accessor.HttpContext.Response.Redirect("/");
      }
    }
  }
}
