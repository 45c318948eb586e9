using BeltaBex.Requests;
using BeltaBex.Responses;
using Refit;

namespace BeltaBex.Services.LoginUser;

/// <summary>
/// Sign-in endpoint of the authentication server.
/// </summary>
public interface ILoginUserService
{
    [Post("/login")]
    Task<AuthenticatedUserResponse> Login([Body] LoginUserRequest loginUserRequest);
}
