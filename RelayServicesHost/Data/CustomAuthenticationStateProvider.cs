using Blazored.SessionStorage;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Security.Claims;
using System.Threading.Tasks;

namespace RelayServicesHost.Data
{
    /// <summary>
    /// Holds who signed in to the web pages; the login page marks the user once the phone system
    /// accepted the extension's PIN.
    /// </summary>
    public class CustomAuthenticationStateProvider : AuthenticationStateProvider
    {
        private readonly ISessionStorageService _sessionStorage;
        private ClaimsPrincipal _user;

        public CustomAuthenticationStateProvider(ISessionStorageService sessionStorage)
        {
            _sessionStorage = sessionStorage;
        }

        public override async Task<AuthenticationState> GetAuthenticationStateAsync()
        {
            if (_user == null)
            {
                string userId = null;
                try
                {
                    userId = await _sessionStorage.GetItemAsync<string>("userId");
                }
                catch (Exception)
                {
                    // No browser to ask while the page is prerendered.
                }
                _user = string.IsNullOrWhiteSpace(userId) ? new ClaimsPrincipal(new ClaimsIdentity()) : Principal(userId);
            }
            return new AuthenticationState(_user);
        }

        private static ClaimsPrincipal Principal(string userId) =>
            new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, userId) }, "RelayLogin"));

        public void MarkUserAsAuthenticated(string userId)
        {
            _user = Principal(userId);
            NotifyAuthenticationStateChanged(Task.FromResult(new AuthenticationState(_user)));
        }
    }
}
