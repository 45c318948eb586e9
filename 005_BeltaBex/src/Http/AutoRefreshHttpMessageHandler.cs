using BeltaBex.Requests;
using BeltaBex.Services.UserToken;
using BeltaBex.Services;
using System.Net.Http.Headers;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace BeltaBex.Http;

public class AutoRefreshHttpMessageHandler : DelegatingHandler
{
    private IUserToken UserToken { get; set; }

    private readonly IRefreshTokenService _refreshTokenService;
    /// <summary>
    /// Resolved once per type from the global container, so the container must be configured before
    /// this class is first touched.
    /// </summary>
    private static readonly ILogger<AutoRefreshHttpMessageHandler> MyLogger = Ioc.Default.GetRequiredService<ILogger<AutoRefreshHttpMessageHandler>>();

    /// <summary>
    /// One refresh at a time for every handler: a refresh token is good for one exchange.
    /// </summary>
    private static readonly SemaphoreSlim RefreshLock = new(1, 1);

    public AutoRefreshHttpMessageHandler(IRefreshTokenService refreshTokenService, IUserToken userToken)
    {
        UserToken = userToken;
        MyLogger.LogInformation("Refresh Token CTOR : {HasRefreshToken}", !string.IsNullOrEmpty(UserToken.RefreshToken));
        MyLogger.LogInformation("TokenStore HashCode in AutoRefreshHttpMessageHandler: {UserToken.HashCode}", UserToken.GetHashCode());

        _refreshTokenService = refreshTokenService;
    }

    /// <summary>
    /// Refreshes before sending so the bearer header always carries the current access token, not
    /// the expired one. Requests sent together wait for the one refresh and use its token.
    /// </summary>
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (UserToken.IsAccessTokenExpired())
        {
            await RefreshLock.WaitAsync(cancellationToken);
            try
            {
                if (UserToken.IsAccessTokenExpired()) await RefreshAccessToken();
            }
            finally
            {
                RefreshLock.Release();
            }
        }

        request.Headers.Authorization =
            new AuthenticationHeaderValue("Bearer", UserToken.AccessToken);
        return await base.SendAsync(request, cancellationToken);
    }

    /// <summary>
    /// Swaps in (and saves) the new access token, refresh token and expiry from the service
    /// response; the refresh token is assumed non-null here.
    /// </summary>
    private async Task RefreshAccessToken()
    {
        MyLogger.LogInformation("Refresh Token : {HasRefreshToken}", !string.IsNullOrEmpty(UserToken.RefreshToken));

        var request = new RefreshTokenRequest
        {
            RefreshToken = UserToken.RefreshToken!
        };
        var response = await _refreshTokenService.Refresh(request);
        UserToken.Bind(response);
    }
}
