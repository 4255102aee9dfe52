/*
 * Declares one asynchronous contract that takes a User for login and returns a User.
 */
using System.Threading.Tasks;

namespace RelayServicesHost.Data
{
    interface IUserService
    {
        Task<User> LoginAsync(User user);
    }
}
