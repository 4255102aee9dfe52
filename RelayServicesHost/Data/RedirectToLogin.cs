/*
 * Blazor component that renders nothing itself and, once initialized, navigates the browser to the
 * root path.
 */
using Microsoft.AspNetCore.Components;

namespace RelayServicesHost.Data
{
  public class RedirectToLogin : ComponentBase
  {
    [Inject]
    protected NavigationManager NavigationManager { get; set; }

    protected override void OnInitialized()
    {
      NavigationManager.NavigateTo("/", false);
    }
  }
}
