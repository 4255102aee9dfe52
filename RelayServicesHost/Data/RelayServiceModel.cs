/*
 * Form model for a relay port number and a web server bindings string, both marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace RelayServicesHost.Data
{

  public class RelayServiceModel
  {
    [Required]
    public int RelayPort { get; set; }

    [Required]
    public string WebServerBindings { get; set; }
  }
}
