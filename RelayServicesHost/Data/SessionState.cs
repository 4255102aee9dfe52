/*
 * Wraps a string-keyed dictionary, created empty, from which SessionBootstrapper moves credentials
 * into the HTTP session.
 */
using System.Collections.Generic;

namespace RelayServicesHost.Data
{
  public class SessionState
  {
    public SessionState()
    {
      Items = new Dictionary<string, object>();
    }

    public Dictionary<string, object> Items { get; set; }
  }
}
