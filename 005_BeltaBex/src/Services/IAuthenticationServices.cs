using BeltaBex.Requests;
using BeltaBex.Responses;
using Refit;

namespace BeltaBex.Services;

/// <summary>
/// Sign-up endpoint of the authentication server.
/// </summary>
public interface IRegisterUserService
{
    [Post("/register")]
    Task Register([Body] RegisterUserRequest registerUserRequest);
}

/// <summary>
/// Exchanges a refresh token for a new token pair.
/// </summary>
public interface IRefreshTokenService
{
    [Post("/refresh")]
    Task<AuthenticatedUserResponse> Refresh([Body] RefreshTokenRequest request);
}

/// <summary>
/// Data endpoint; needs a valid bearer token.
/// </summary>
public interface IDataService
{
    [Get("/data")]
    Task<DataResponse> GetData();
}
