/*
 * Form model holding an auto-update on/off flag plus an hour and a minute, each marked [Required].
 */
using System.ComponentModel.DataAnnotations;

namespace RelayServicesHost.Data
{

  public class AutoUpdateServiceModel
  {
    [Required]
    public bool AutoUpdateEnabled { get; set; }

    [Required]
    public int AutoUpdateHour { get; set; }

    [Required]
    public int AutoUpdateMinute { get; set; }
  }
}
