/*
 * Drives the account, settings and PDF export dialogs, the access token refresh and the video
 * player view model, using services taken from Ioc.Default. Each test builds its view model
 * directly, runs a command or load handler, then checks the view model's properties or the shared
 * IUserToken and IUserSettings. Tests that change a shared setting put it back in a finally block.
 * The token tests sign in again each time, so they do not depend on the order they run in.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Models.UserSetting;
using BeltaBex.Services;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using BeltaBex.Services.UserToken;
using BeltaBex.Tools;
using CommunityToolkit.Mvvm.DependencyInjection;
using LibVLCSharp.Avalonia;
using LibVLCSharp.Shared;
using CylaRix.Ui.ViewModels;
using CylaRix.Ui.ViewModels.Dialogs;
using CylaRix.Ui.ViewModels.Pages.Account;
using CylaRix.Ui.ViewModels.Pages.Account.Dialog;
using CylaRix.Ui.ViewModels.Pages.Dp.Dialog;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The account, settings and PDF export dialogs through their view models, on the shared container.
/// Sign-in goes to the LocalServices stand-in (demo user "demo" / "demo1234"). The class runs alone:
/// it changes the shared user settings, token and PDF progress reporter.
/// </summary>
[Collection(nameof(DialogTests))]
public class DialogTests
{
    /// <summary>
    /// xUnit creates a new instance for each test, so both setup calls run before every test.
    /// </summary>
    public DialogTests()
    {
        TestServices.Ensure();
        LocalServices.EnsureStarted();
    }

    [Fact]
    public async Task SignIn_WrongPassword_ShowsTheServersMessage()
    {
        var dialog = new AccountDialogViewModel { Username = "demo", Password = "wrong" };
        var closed = false;
        // The flag records whether the dialog asked to close. A failed sign-in has to keep it
        // open.
        dialog.AccountDialogCloseRequest += (_, _) => closed = true;

        // ExecuteAsync awaits the whole command, so StatusMessage is already set when the
        // assertions run.
        await dialog.LoginCommand.ExecuteAsync(null);

        // The status text is compared character for character, so any change in its wording breaks
        // this test.
        Assert.Equal("Nom d'utilisateur ou mot de passe incorrect.", dialog.StatusMessage);
        Assert.False(closed);
    }

    [Fact]
    public async Task SignIn_RightPassword_StoresTokenAndAccountPageShowsUser()
    {
        var dialog = new AccountDialogViewModel { Username = "demo", Password = "demo1234" };
        var closed = false;
        dialog.AccountDialogCloseRequest += (_, _) => closed = true;

        await dialog.LoginCommand.ExecuteAsync(null);

        Assert.True(closed);
        // The token is read back from the container, so the dialog must have stored it in the
        // instance the container hands out.
        var token = Ioc.Default.GetRequiredService<IUserToken>();
        Assert.False(string.IsNullOrEmpty(token.AccessToken));
        Assert.False(token.IsAccessTokenExpired());
        Assert.Equal("demo", Ioc.Default.GetRequiredService<IUserSettings>().UserName);

        // The page is created only after sign-in, and its loaded handler runs as the view would
        // call it, so it reads the stored user data.
        var page = new AccountPageViewModel();
        page.OnAccountPageViewModelLoaded();
        Assert.Equal("demo", page.UserName);
        Assert.Equal("demo@cylarix.local", page.UserEmail);
        // The page shows the access token itself as the activation token.
        Assert.Equal(token.AccessToken, page.ActivationToken);
        Assert.StartsWith("Valide jusqu'au", page.ActivationTokenStatus);
    }

    /// <summary>
    /// Signs in as the stand-in's demo user, then lets the access token expire.
    /// </summary>
    private static async Task<IUserToken> SignInWithExpiredTokenAsync()
    {
        var dialog = new AccountDialogViewModel { Username = "demo", Password = "demo1234" };
        await dialog.LoginCommand.ExecuteAsync(null);
        var token = Ioc.Default.GetRequiredService<IUserToken>();
        // Setting the expiry one minute in the past makes IsAccessTokenExpired true without any
        // waiting, so the next data call has to refresh first.
        token.AccessTokenExpirationTime = DateTime.UtcNow.AddMinutes(-1);
        return token;
    }

    [Fact]
    public async Task DataCall_WithExpiredToken_RefreshesItFirst_AndSavesTheNewTokens()
    {
        var token = await SignInWithExpiredTokenAsync();
        var oldAccessToken = token.AccessToken;

        // GetData starts with an expired token and must refresh before it fetches.
        var data = await Ioc.Default.GetRequiredService<IDataService>().GetData();

        Assert.Contains("demo", data.Value);
        Assert.NotEqual(oldAccessToken, token.AccessToken);
        Assert.False(token.IsAccessTokenExpired());
        // Saved for the next start: the refresh token is good for one exchange.
        var file = Ioc.Default.GetRequiredService<IUserSettings>().UserTokenSettingsFile;
        TokenStore? saved = null;
        // The tokens are saved after GetData returns. The loop reads the file up to 50 times at
        // 100 ms intervals, about 5 s in all. It stops as soon as the saved refresh token matches
        // the one in memory.
        for (var i = 0; i < 50 && saved?.RefreshToken != token.RefreshToken; i++)
        {
            await Task.Delay(100);
            saved = await new JsonOperations().LoadJsonToClass<TokenStore>(file);
        }
        Assert.Equal(token.RefreshToken, saved?.RefreshToken);
    }

    [Fact]
    public async Task DataCallsSentTogether_WithExpiredToken_AllGetTheirData()
    {
        var token = await SignInWithExpiredTokenAsync();
        var dataService = Ioc.Default.GetRequiredService<IDataService>();

        // Three calls are started together with the same expired token. They can only all succeed
        // if they do not each spend the single-use refresh token.
        var data = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => dataService.GetData()));

        Assert.All(data, d => Assert.Contains("demo", d.Value));
        Assert.False(token.IsAccessTokenExpired());
    }

    [Fact]
    public async Task TokensReloadedFromFile_KeepTheirExpiry()
    {
        var userSettings = Ioc.Default.GetRequiredService<IUserSettings>();
        var previous = userSettings.UserTokenSettingsFile;
        // A unique file under TestServices.Root means no other token file is overwritten.
        var file = Path.Combine(TestServices.Root, "token-" + Guid.NewGuid().ToString("N") + ".json");
        // This is an unsigned JWT whose exp claim is one minute in the past.
        var expired = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(
            new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(expires: DateTime.UtcNow.AddMinutes(-1)));
        await new JsonOperations().SaveClassToJsonFileAsync(new TokenStore { AccessToken = expired, RefreshToken = "r" }, file);

        try
        {
            userSettings.UserTokenSettingsFile = file;
            // A new UserToken reads the file the settings point to, so the expired state has to
            // come from the stored JWT's own expiry.
            Assert.True(new UserToken(userSettings).IsAccessTokenExpired());
        }
        finally
        {
            userSettings.UserTokenSettingsFile = previous;
        }
    }

    [AvaloniaFact]
    public async Task SettingsDialog_SavesAChangedHomeFolderIntoTheUserSettingsFile()
    {
        var userSettings = Ioc.Default.GetRequiredService<IUserSettings>();
        var previous = userSettings.UserProjectHomeFolder;
        // CreateDirectory returns the existing folder if it is already there, so repeated runs
        // still pass.
        var newHome = Directory.CreateDirectory(Path.Combine(TestServices.Root, "other-home")).FullName;
        var dialog = new SettingsDialogViewModel();
        dialog.OnSettingsDialogViewModelLoaded();
        // The dialog starts from the folder currently held in the settings.
        Assert.Equal(previous, dialog.HomeDir);

        try
        {
            // Only the property is set. The file read right afterwards must already contain the
            // new folder.
            dialog.HomeDir = newHome;

            var saved = await new JsonOperations().LoadJsonToClass<UserSettingsModel>(userSettings.UserSettingsFile);
            Assert.Equal(newHome, saved!.ProjectHomeFolder);
        }
        finally
        {
            userSettings.UserProjectHomeFolder = previous;
            // The notification lets subscribers pick up the folder that was put back.
            userSettings.NotifyUserSettingsStateChanged();
        }
    }

    [AvaloniaFact]
    public async Task PdfExportDialog_FollowsTheGeneratorsProgress()
    {
        var manager = Ioc.Default.GetRequiredService<IProjectManager>();
        // The first 8 hex characters of a GUID keep the project name unique between runs.
        manager.CreateNewProject("Export-" + Guid.NewGuid().ToString("N")[..8]);
        manager.CurrentProject!.DescriptiveNotice.ProjectDescription = "Piscine enterrée de 8 x 4 m.";
        var dialog = new PdfExportDialogViewModel();
        dialog.OnPdfExportDialogViewModelLoaded();
        var shown = new List<(string, double)>();
        // Each change of Progress records the status text and value shown at that moment.
        dialog.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(PdfExportDialogViewModel.Progress)) shown.Add((dialog.StatusMessage, dialog.Progress));
        };

        // Only the descriptive notice is printed, so exactly one progress report is expected.
        await Ioc.Default.GetRequiredService<IPdfGenerator>().GeneratePdf(new PdfGenerationSettings
        {
            ShouldPrintFirstPage = false,
            ShouldPrintCerfa = false,
            ShouldPrintDp1 = false,
            ShouldPrintDp2 = false,
            ShouldPrintDp3 = false,
            ShouldPrintDp6 = false,
            ShouldPrintDp7 = false,
            ShouldPrintDp8 = false,
            ShouldPrintDescriptiveNotice = true,
            ShouldPrintSingleDocument = false
        });
        // The generator hands its reports on through the thread pool, then to the UI thread.
        var watch = System.Diagnostics.Stopwatch.StartNew();
        // The UI thread queue is pumped every 20 ms for up to 5 s until the first report arrives.
        while (shown.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(5))
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }

        // Exactly one report is expected, at 100 percent.
        Assert.Equal([("Descriptive notice", 100.0)], shown);
    }

    [AvaloniaFact]
    public void VideoPlayer_SeeksAClipWhoseLengthIsNotYetKnown()
    {
        var player = Ioc.Default.GetRequiredService<VideoPlayerViewModel>();
        using var libVlc = new LibVLC();
        using var mediaPlayer = new MediaPlayer(libVlc);
        var view = new VideoView { MediaPlayer = mediaPlayer };
        // A media player with no media reports a length of -1.
        Assert.Equal(-1, mediaPlayer.Length);

        // The test passes if neither seek command throws while the length is still unknown.
        player.SeekForwardCommand.Execute(view);
        player.SeekBackwardCommand.Execute(view);
    }
}

/// <summary>
/// DialogTests run after the parallel tests, alone.
/// </summary>
[CollectionDefinition(nameof(DialogTests), DisableParallelization = true)]
public class DialogTestsCollection;
