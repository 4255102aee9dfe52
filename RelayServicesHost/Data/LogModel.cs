/*
 * Plain data holder for one log entry: a timestamp with offset, event type, method and message.
 */
using System;

namespace RelayServicesHost.Data
{
  public class LogModel
  {
    public DateTimeOffset Offset { get; set; }
    public string EventType { get; set; }
    public string Method { get; set; }
    public string Message { get; set; }
  }
}
