/*
 * Serializable pair of access and refresh tokens, both empty by default.
 */
namespace BeltaBex.Services.UserToken;

public class TokenStore
{
    public string AccessToken { get; set; } = string.Empty;

    public string RefreshToken { get; set; } = string.Empty;
}
