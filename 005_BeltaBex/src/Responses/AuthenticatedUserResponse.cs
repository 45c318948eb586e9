/*
 * Token pair plus the access token expiry returned after authentication.
 */
using System;

namespace BeltaBex.Responses;

public class AuthenticatedUserResponse
{
    public string AccessToken { get; set; }
    public string RefreshToken { get; set; }
    public DateTime AccessTokenExpirationTime { get; set; }
}
