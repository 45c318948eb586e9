/*
 * Holds the user's access and refresh tokens in a TokenStore, reads them from the user-settings
 * token file when constructed and writes them back whenever Bind or Clear changes them. Loading
 * blocks the constructor until the file read finishes; saving runs on the thread pool and is not
 * awaited. The expiry comes from the token's exp claim on load and from the response on Bind, and
 * it drives IsAccessTokenExpired.
 */
using System.IdentityModel.Tokens.Jwt;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Tools;

namespace BeltaBex.Services.UserToken;

public class UserToken : IUserToken
{
    /// <summary>
    /// Resolved when the type is first used, so the Ioc container must already provide a logger by
    /// then.
    /// </summary>
    private static readonly ILogger<UserToken> MyLogger = Ioc.Default.GetRequiredService<ILogger<UserToken>>();

    private TokenStore _tokenStore = new();

    public UserToken(IUserSettings userSettings)
    {
        UserSettings = userSettings;
        InitSettings();
    }

    private IUserSettings UserSettings { get; }

    public string AccessToken
    {
        get => _tokenStore.AccessToken;
        set => _tokenStore.AccessToken = value;
    }

    public string RefreshToken
    {
        get => _tokenStore.RefreshToken;
        set => _tokenStore.RefreshToken = value;
    }

    public DateTime? AccessTokenExpirationTime { get; set; }
    private JwtPayload? AccessTokenPayLoad { get; set; }

    private event Action? OnUserTokenChange;

    private void InitSettings()
    {
        MyLogger.LogInformation("Initializing UserToken settings");
        LoadTokens();
        // Only Bind and Clear raise this event, and each raise schedules a save.
        OnUserTokenChange += SaveUserTokenWrapper;
    }

    private void LoadTokens()
    {
        var jsonTool = new JsonOperations();

        // Run on the pool and blocked on so the constructor can finish synchronously; a missing or
        // unreadable file yields null, which is replaced by an empty store.
        _tokenStore = Task.Run(async () =>
                    await jsonTool
                        .LoadJsonToClass<TokenStore>(UserSettings.UserTokenSettingsFile))
                .GetAwaiter()
                .GetResult() ??
                      new TokenStore();
        // The file keeps no expiry: it is the access token's own "exp" claim.
        if (!string.IsNullOrEmpty(AccessToken)) AccessTokenExpirationTime = GetAccessTokenDateUtc(AccessToken);
    }

    private void SaveUserTokenWrapper()
    {
        // Not awaited: Bind and Clear return before the file is written.
        Task.Run(SaveUserToken);
    }

    private void SaveUserToken()
    {
        var jsonTool = new JsonOperations();
        jsonTool.SaveClassToJsonFileAsync<TokenStore>(_tokenStore, UserSettings.UserTokenSettingsFile);
    }

    private static JwtPayload GetPayloadAccessToken(string token)
    {
        var handler = new JwtSecurityTokenHandler();
        var jsonToken = handler.ReadJwtToken(token);

        return jsonToken.Payload;
    }


    private static long GetTokenDate(string token)
    {
        if (!GetPayloadAccessToken(token).TryGetValue("exp", out var value))
        {
            // A token without exp throws here; during LoadTokens that exception escapes the
            // constructor.
            throw new Exception("Expiration date could not be found in the Access Token.");
        }

        return long.Parse(value.ToString() ?? string.Empty);
    }

    public void Bind(Responses.AuthenticatedUserResponse tokens)
    {
        AccessToken = tokens.AccessToken;
        RefreshToken = tokens.RefreshToken;
        // Taken from the response as given, not from the token's claim.
        AccessTokenExpirationTime = tokens.AccessTokenExpirationTime;
        NotifyUserTokenStateChanged();
    }

    private void NotifyUserTokenStateChanged()
    {
        OnUserTokenChange?.Invoke();
    }

    public DateTime GetAccessTokenDateUtc(string token)
    {
        // exp counts seconds since the Unix epoch; e.g. 3600 gives one hour past it in UTC, and
        // the local variant below shifts the same instant to the machine's zone.
        return DateTimeOffset.FromUnixTimeSeconds(GetTokenDate(token)).UtcDateTime;
    }

    public DateTime GetAccessTokenDateLocalTimezone(string token)
    {
        return DateTimeOffset.FromUnixTimeSeconds(GetTokenDate(token)).LocalDateTime;
    }

    public bool IsAccessTokenExpired()
    {
        // A null expiry makes the lifted comparison false, so a cleared or never-set token counts
        // as not expired.
        return AccessTokenExpirationTime <= DateTime.UtcNow;
    }

    public void Clear()
    {
        AccessToken = string.Empty;
        RefreshToken = string.Empty;
        AccessTokenExpirationTime = null;
        AccessTokenPayLoad = null;
        // Saves the now-empty store through the event.
        NotifyUserTokenStateChanged();
    }
}
