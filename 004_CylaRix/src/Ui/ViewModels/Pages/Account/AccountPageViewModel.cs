using System;
using System.IdentityModel.Tokens.Jwt;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.UserToken;
using CylaRix.Localization;

namespace CylaRix.Ui.ViewModels.Pages.Account;

/// <summary>
/// Shows the signed-in user from the stored token. Display only: the licence values are read from
/// the token as they are and nothing here checks or grants a licence.
/// </summary>
[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class AccountPageViewModel : ViewModelBase
{
    private readonly ILogger<AccountPageViewModel> _myLogger =
        Ioc.Default.GetService<ILogger<AccountPageViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private IUserToken UserToken { get; } = Ioc.Default.GetService<IUserToken>()
                                            ?? throw new InvalidOperationException("User Token service not found.");

    [ObservableProperty] private string _userName = string.Empty;
    [ObservableProperty] private string _userEmail = string.Empty;
    [ObservableProperty] private string _organization = string.Empty;
    [ObservableProperty] private string _licenseType = string.Empty;
    [ObservableProperty] private string _licenseExpiry = string.Empty;
    [ObservableProperty] private string _activationToken = string.Empty;
    [ObservableProperty] private string _activationTokenStatus = string.Empty;
    [ObservableProperty] private string _refreshToken = string.Empty;
    [ObservableProperty] private string _refreshTokenStatus = string.Empty;

    /// <summary>
    /// Reads the tokens again each time the page is shown, so a sign-in made meanwhile appears.
    /// </summary>
    public void OnAccountPageViewModelLoaded()
    {
        _myLogger.LogInformation("Loaded Account Page View");

        ActivationToken = UserToken.AccessToken;
        RefreshToken = UserToken.RefreshToken;
        RefreshTokenStatus = string.IsNullOrEmpty(RefreshToken) ? locale.Text_Account_NoToken : locale.Text_Account_TokenPresent;

        if (string.IsNullOrEmpty(ActivationToken))
        {
            UserName = UserEmail = Organization = LicenseType = LicenseExpiry = string.Empty;
            ActivationTokenStatus = locale.Text_Account_NoToken;
            return;
        }

        // The user's details are claims of the access token; a claim the server did not send
        // stays empty.
        var payload = new JwtSecurityTokenHandler().ReadJwtToken(ActivationToken).Payload;
        UserName = ReadClaim(payload, "name");
        UserEmail = ReadClaim(payload, "email");
        Organization = ReadClaim(payload, "organization");
        LicenseType = ReadClaim(payload, "license_type");
        LicenseExpiry = ReadClaim(payload, "license_expiry");

        var expiry = UserToken.GetAccessTokenDateLocalTimezone(ActivationToken);
        ActivationTokenStatus = expiry <= DateTime.Now
            ? string.Format(locale.Text_Account_TokenExpired, expiry)
            : string.Format(locale.Text_Account_TokenValidUntil, expiry);
    }

    public void OnAccountPageViewModelUnloaded()
    {
        _myLogger.LogInformation("Unloaded Account Page View");
    }

    private static string ReadClaim(JwtPayload payload, string name)
    {
        return payload.TryGetValue(name, out var value) ? value?.ToString() ?? string.Empty : string.Empty;
    }
}
