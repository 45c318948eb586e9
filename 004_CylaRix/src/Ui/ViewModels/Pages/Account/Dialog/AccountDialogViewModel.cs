using System;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Refit;
using BeltaBex.Requests;
using BeltaBex.Responses;
using BeltaBex.Services.LoginUser;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Services.UserToken;
using CylaRix.Localization;

namespace CylaRix.Ui.ViewModels.Pages.Account.Dialog;

/// <summary>
/// Signs the user in through the authentication server and keeps the returned tokens in the
/// token store.
/// </summary>
[RegisterViewModel(ServiceLifetime.Transient)]
public partial class AccountDialogViewModel : ViewModelBase
{
    private static readonly ILogger<AccountDialogViewModel> MyLogger =
        Ioc.Default.GetService<ILogger<AccountDialogViewModel>>()
        ?? throw new InvalidOperationException("ILogger service not found.");

    private ILoginUserService LoginUserService { get; } = Ioc.Default.GetService<ILoginUserService>()
                                                          ?? throw new InvalidOperationException("Login User service not found.");

    private IUserToken UserToken { get; } = Ioc.Default.GetService<IUserToken>()
                                            ?? throw new InvalidOperationException("User Token service not found.");

    private IUserSettings UserSettings { get; } = Ioc.Default.GetService<IUserSettings>()
                                                  ?? throw new InvalidOperationException("User Settings service not found.");

    /// <summary>
    /// Raised after a successful sign-in; the view closes its window.
    /// </summary>
    public event EventHandler? AccountDialogCloseRequest;

    [ObservableProperty] private string _username = string.Empty;
    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _statusMessage = string.Empty;

    [RelayCommand]
    private async Task Login()
    {
        StatusMessage = string.Empty;
        try
        {
            var tokens = await LoginUserService.Login(new LoginUserRequest
            {
                UserName = Username,
                Password = Password
            });

            UserToken.Bind(tokens);
            UserSettings.UserName = Username;
            UserSettings.IsUserIsLogged = true;
            UserSettings.NotifyUserSettingsStateChanged();
            MyLogger.LogInformation("User logged in: {UserName}", Username);

            AccountDialogCloseRequest?.Invoke(this, EventArgs.Empty);
        }
        catch (ApiException ex)
        {
            // The server answers a refused sign-in with its list of error messages.
            var error = await ex.GetContentAsAsync<ErrorResponse>();
            StatusMessage = error?.ErrorMessages is null
                ? ex.Message
                : string.Join(Environment.NewLine, error.ErrorMessages);
            MyLogger.LogWarning("Login refused: {Status} {Message}", ex.StatusCode, StatusMessage);
        }
        catch (HttpRequestException ex)
        {
            StatusMessage = locale.Text_Account_ServerUnavailable;
            MyLogger.LogError(ex, "Authentication server unavailable");
        }
    }

    public static void OnAccountDialogViewModelLoaded()
    {
        MyLogger.LogInformation("Loaded Account Dialog View");
    }

    public static void OnAccountDialogViewModelUnloaded()
    {
        MyLogger.LogInformation("Unloaded Account Dialog View");
    }
}
