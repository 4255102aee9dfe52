// Stand-in for the Blazored.SessionStorage package: browser session storage through ASP.NET Core's
// ProtectedSessionStorage.
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
using Microsoft.Extensions.DependencyInjection;

namespace Blazored.SessionStorage
{
    /// <summary>
    /// Blazored's interface also has remove, clear, key and length calls and change events; this
    /// stub offers only set and get.
    /// </summary>
    public interface ISessionStorageService
    {
        ValueTask SetItemAsync<T>(string key, T data);
        ValueTask<T> GetItemAsync<T>(string key);
    }

    class SessionStorageService : ISessionStorageService
    {
        private readonly ProtectedSessionStorage storage;

        public SessionStorageService(ProtectedSessionStorage storage) => this.storage = storage;

        public ValueTask SetItemAsync<T>(string key, T data) => storage.SetAsync(key, data);

        public async ValueTask<T> GetItemAsync<T>(string key)
        {
            var result = await storage.GetAsync<T>(key);
            return result.Success ? result.Value : default;
        }
    }

    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services) =>
            services.AddScoped<ISessionStorageService, SessionStorageService>();
    }
}
