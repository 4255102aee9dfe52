/*
 * Posts a User as JSON to the relative "Login" URI of the injected HttpClient and deserializes the
 * response body back into a User.
 */
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading.Tasks;

namespace RelayServicesHost.Data
{
  public class UserService : IUserService
    {
    public HttpClient _httpClient { get; }
    public UserService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

    public async Task<User> LoginAsync(User user)
    {
            // Json.NET skips static members, so only UserId and Token are sent; LoginExtension is
            // not included.
            var serializedUser = JsonConvert.SerializeObject(user);

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, "Login");
            requestMessage.Content = new StringContent(serializedUser);
            requestMessage.Content.Headers.ContentType =
            new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            var response = await _httpClient.SendAsync(requestMessage);

            var responseBody = await response.Content.ReadAsStringAsync();
            // The body is deserialized whatever the status code; an empty body yields null.
            User returnedUser = JsonConvert.DeserializeObject<User>(responseBody);

            return await Task.FromResult(returnedUser);
        }
    }
}
