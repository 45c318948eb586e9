/*
 * Declares the signed-in user's token store: both tokens and the expiry as settable properties,
 * Bind from an AuthenticatedUserResponse, two date readers for a token string, an expiry check and
 * Clear.
 */
using BeltaBex.Responses;

namespace BeltaBex.Services.UserToken;

/// <summary>
/// The signed-in user's access and refresh tokens.
/// </summary>
public interface IUserToken
{
    string AccessToken { get; set; }
    string RefreshToken { get; set; }
    DateTime? AccessTokenExpirationTime { get; set; }
    void Bind(AuthenticatedUserResponse tokens);
    DateTime GetAccessTokenDateUtc(string token);
    DateTime GetAccessTokenDateLocalTimezone(string token);
    bool IsAccessTokenExpired();
    void Clear();
}
