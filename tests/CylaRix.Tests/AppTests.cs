/*
 * Drives the running app headlessly through the shared Ioc.Default services. Each test prepares
 * the project store, shows a MainWindow, then acts through view models, sidebar buttons or
 * simulated input. It checks the navigation manager's current page name, the view inside
 * MainContentControl, the notifications shown and the saved project state.
 * Dispatcher.UIThread.RunJobs follows every action so queued UI work has finished before anything
 * is asserted. Every test shares one container and one current project, so the collection runs
 * them one at a time. Project names carry a GUID suffix so projects from earlier runs never
 * collide with new ones.
 */
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BeltaBex.Services.AddressLookup;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using BeltaBex.Services.UserApplicationSetting;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Localization;
using CylaRix.Ui.ViewModels;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using CylaRix.Ui.ViewModels.Windows;
using CylaRix.Ui.Views;
using CylaRix.Ui.Views.Pages.Dp.Menu;
using CylaRix.Ui.Views.Pages.Dp.MenuTop;
using CylaRix.Ui.Views.Windows;
using Microsoft.Extensions.DependencyInjection;
using MvvmNavigation.Avalonia;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The program's start, main window and pages, on the services the real App joins (TestAppBuilder).
/// </summary>
[Collection(nameof(AppTests))]
public class AppTests
{
    /// <summary>
    /// Resolved from Ioc.Default on every access rather than cached, so it always returns whatever
    /// the container holds at that moment.
    /// </summary>
    private static IProjectManager ProjectManager => Ioc.Default.GetRequiredService<IProjectManager>();
    private static MvvmNavigationManager NavManager => Ioc.Default.GetRequiredService<MvvmNavigationManager>();

    /// <summary>
    /// As after the splash: no project open, projects scanned, then the main window shown.
    /// </summary>
    private static async Task<MainWindow> ShowMainWindowAsync()
    {
        // The current project is cleared before the window exists so the window opens on the
        // project list. The refresh makes projects created earlier in the test appear as tiles.
        TestServices.Ensure();
        ProjectManager.ClearCurrentProject();
        await ProjectManager.RefreshAvailableProjectsAsync();
        var window = new MainWindow();
        window.Show();
        // Runs the queued layout and navigation work so the first page is in the visual tree when
        // the caller inspects it.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    /// <summary>
    /// For example, prefix "Piscine" gives "Piscine-" followed by the first 8 hex digits of a
    /// hyphen-free GUID, such as "Piscine-3f2a9c1b".
    /// </summary>
    private static string NewName(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Single throws unless exactly one ContentControl is named MainContentControl. Its Content is
    /// the page view the navigation placed there.
    /// </summary>
    private static object? PageShown(Window window) =>
        window.GetVisualDescendants().OfType<ContentControl>().Single(c => c.Name == "MainContentControl").Content;

    private static IEnumerable<string?> NoticesShown(Window window)
    {
        // Jobs run first so notifications raised by the preceding command have become
        // NotificationCard controls. A card whose content is not an INotification yields null.
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<NotificationCard>()
            .Select(card => (card.Content as INotification)?.Message);
    }

    /// <summary>
    /// Presses the sidebar button carrying the key, as a click does.
    /// </summary>
    private static void PressSidebarButton(Window window, string key)
    {
        // Searches only inside the SidebarView and matches on CommandParameter. Single fails when
        // the key matches no button or more than one.
        var button = window.GetVisualDescendants().OfType<SidebarView>().Single()
            .GetVisualDescendants().OfType<Button>().Single(b => Equals(b.CommandParameter, key));
        // A hidden button fails the test here, with the key as the message, instead of running a
        // command a user could not reach.
        Assert.True(button.IsEffectivelyVisible, key);
        // Runs the bound command directly with the button's own parameter rather than simulating a
        // pointer click.
        button.Command!.Execute(button.CommandParameter);
        Dispatcher.UIThread.RunJobs();
    }

    private static async Task<(MainWindow Window, string Name)> OpenNewProjectAsync()
    {
        var window = await ShowMainWindowAsync();
        var name = NewName("Piscine");
        var selectProject = Ioc.Default.GetRequiredService<SelectProjectViewModel>();
        selectProject.NewProjectName = name;
        // "CREATE" makes the select-project command create a project from NewProjectName and open
        // it.
        selectProject.SelectProjectCommand.Execute("CREATE");
        Dispatcher.UIThread.RunJobs();
        return (window, name);
    }

    [AvaloniaFact]
    public async Task StartUp_GoesFromTheSplashToTheMainWindowWithTheProjectList()
    {
        TestServices.Ensure();
        var existing = NewName("Existant");
        // The project is created, saved and then closed, so the next start lists it as an existing
        // project rather than opening it.
        ProjectManager.CreateNewProject(existing);
        ProjectManager.NotifyProjectStateChanged();
        ProjectManager.ClearCurrentProject();

        // The splash as App.OnFrameworkInitializationCompleted shows it under the desktop lifetime.
        MainWindow? window = null;
        // The callback stands in for the desktop lifetime's continuation: the splash calls it when
        // it finishes, and the callback creates and shows the main window.
        var splash = new SplashWindow(() =>
        {
            window = new MainWindow();
            window.Show();
        }, new SplashWindowModel());
        splash.Show();
        // Polls up to 600 times at 50 ms, which is 30 seconds. Task.Delay yields so the splash's
        // asynchronous work can progress between checks.
        for (var wait = 0; window is null && wait < 600; wait++) await Task.Delay(50);
        Dispatcher.UIThread.RunJobs();

        // A null window here means the splash never called back within the wait.
        Assert.NotNull(window);
        Assert.False(splash.IsVisible);
        Assert.Equal(nameof(SelectProjectViewModel), NavManager.Current);
        Assert.IsType<SelectProjectView>(PageShown(window));
        // Project tiles are identified by the ProjectModel in their DataContext, matched on the
        // name created above.
        Assert.Contains(window.GetVisualDescendants().OfType<ProjectView>(),
            tile => (tile.DataContext as BeltaBex.Models.ProjectManager.ProjectModel)?.Name == existing);
        window.Close();
    }

    [AvaloniaFact]
    public async Task CreateProject_RefusesAnEmptyOrExistingName_ThenOpensOnTheDeclarantPage()
    {
        var existing = NewName("Existant");
        ProjectManager.CreateNewProject(existing);
        ProjectManager.NotifyProjectStateChanged();
        var window = await ShowMainWindowAsync();
        var selectProject = Ioc.Default.GetRequiredService<SelectProjectViewModel>();
        // The count taken before the two refused attempts is compared later to show that neither
        // attempt added a project.
        var projectCount = ProjectManager.AvailableProjects.Count;

        selectProject.NewProjectName = "";
        selectProject.SelectProjectCommand.Execute("CREATE");
        // An empty name is refused with the localized notification text.
        Assert.Contains(locale.Text_ProjectNameEmpty, NoticesShown(window));

        selectProject.NewProjectName = existing;
        selectProject.SelectProjectCommand.Execute("CREATE");
        Assert.Contains("Project Existant", NoticesShown(window));
        // Refusing the duplicate leaves the project count unchanged and the list page still shown.
        Assert.Equal(projectCount, ProjectManager.AvailableProjects.Count);
        Assert.Equal(nameof(SelectProjectViewModel), NavManager.Current);

        var name = NewName("Piscine");
        selectProject.NewProjectName = name;
        selectProject.SelectProjectCommand.Execute("CREATE");
        Dispatcher.UIThread.RunJobs();

        // Only the valid, unused name creates a project. That project becomes current, and the
        // window lands on the Declarant page with the sidebar shown and highlighting "Declarant".
        Assert.Equal(name, ProjectManager.CurrentProject.Name);
        Assert.Equal(nameof(DeclarantViewModel), NavManager.Current);
        Assert.IsType<DeclarantView>(PageShown(window));
        var sidebar = Ioc.Default.GetRequiredService<SidebarViewModel>();
        Assert.True(sidebar.IsSideBarButtonVisible);
        Assert.Equal("Declarant", sidebar.CurrentView);
        window.Close();
    }

    [AvaloniaFact]
    public async Task SidebarKeys_OpenTheirPages()
    {
        var (window, _) = await OpenNewProjectAsync();
        // Each row gives a sidebar key, the page name the navigation manager should report and the
        // view type expected in the main content. "JoinPiece" and "CERFA" both open
        // DpMenuTopViewModel; they differ only in the sub-page.
        var pages = new (string Key, string ViewModel, Type View)[]
        {
            ("Project", nameof(GeoLocationSearchProjectViewModel), typeof(GeoLocationSearchProjectView)),
            ("JoinPiece", nameof(DpMenuTopViewModel), typeof(DpMenuTopView)),
            ("Notice", nameof(DescriptiveNoticeViewModel), typeof(DescriptiveNoticeView)),
            ("FirstPage", nameof(FirstPageViewModel), typeof(FirstPageView)),
            ("Declarant", nameof(DeclarantViewModel), typeof(DeclarantView)),
            ("CERFA", nameof(DpMenuTopViewModel), typeof(DpMenuTopView)),
        };

        // CERFA is the last row, so after the loop the DP menu is still on the page CERFA
        // selected, which the assertions below check.
        foreach (var (key, viewModel, view) in pages)
        {
            PressSidebarButton(window, key);
            Assert.Equal(viewModel, NavManager.Current);
            Assert.IsType(view, PageShown(window));
            Assert.Equal(key, Ioc.Default.GetRequiredService<SidebarViewModel>().CurrentView);
        }

        // "CERFA" is the DP menu opened on the PDF export page.
        Assert.IsType<GeneratePdfViewModel>(Ioc.Default.GetRequiredService<DpMenuTopViewModel>().SelectedDpProcessMenuPage);
        Assert.NotEmpty(window.GetVisualDescendants().OfType<GeneratePdfView>());
        window.Close();
    }

    [AvaloniaFact]
    public async Task DeclarantFinished_IsSavedInTheProjectAndTurnsTheSidebarButtonGreen()
    {
        var (window, _) = await OpenNewProjectAsync();
        // The same button instance is checked before and after the click, so its classes must
        // change in place.
        var sidebarButton = window.GetVisualDescendants().OfType<SidebarView>().Single()
            .GetVisualDescendants().OfType<Button>().Single(b => Equals(b.CommandParameter, "Declarant"));
        // A view not yet completed shows the "orange" class.
        Assert.True(sidebarButton.Classes.Contains("orange"));

        var finished = window.GetVisualDescendants().OfType<DeclarantView>().Single()
            .GetVisualDescendants().OfType<Button>().Single(b => Equals(b.Content, locale.Word_Finished));
        // Raising Click goes through the button's click handling as a real press does, unlike the
        // command call used for sidebar buttons.
        finished.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();

        // The completion flag is stored in the current project under the view's key. The indexer
        // throws if the key was never added.
        Assert.True(ProjectManager.CurrentProject.CompletedViewStatuses["Declarant"]);
        Assert.True(sidebarButton.Classes.Contains("green"));
        Assert.False(sidebarButton.Classes.Contains("orange"));
        window.Close();
    }

    /// <summary>
    /// First returns the first matching box in visual order and throws when the declarant page is
    /// not shown.
    /// </summary>
    private static TextBox DeclarantEmailBox(Window window) => window.GetVisualDescendants().OfType<TextBox>()
        .First(box => box.Watermark == locale.Watermark_Declarant_Email_Address);

    /// <summary>
    /// Types the address into the declarant's e-mail box, then Tab, as a user does.
    /// </summary>
    private static void TypeEmail(Window window, string address)
    {
        var box = DeclarantEmailBox(window);
        // Focus and Clear come first so the typed text replaces earlier content instead of being
        // appended to it.
        box.Focus();
        box.Clear();
        window.KeyTextInput(address);
        // Tab moves focus out of the box as a user leaving the field would. The callers then
        // expect the address to be either stored or refused.
        window.KeyPressQwerty(PhysicalKey.Tab, RawInputModifiers.None);
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public async Task DeclarantEmail_IsSavedOnlyOnceValid_AndStaysWithItsProject()
    {
        var (window, firstName) = await OpenNewProjectAsync();
        var first = ProjectManager.CurrentProject;
        // Individual declarant and a birth date are filled in as a user would before the address.
        // The address assertions then read Declarant.Individual.
        window.GetVisualDescendants().OfType<RadioButton>()
            .Single(radio => Equals(radio.Content, locale.RadioButton_Declarant_You_Individual)).IsChecked = true;
        window.GetVisualDescendants().OfType<DatePicker>().Single().SelectedDate = new DateTimeOffset(1980, 5, 17, 0, 0, 0, TimeSpan.Zero);
        TypeEmail(window, "paul.martin@example.fr");
        Assert.Equal("paul.martin@example.fr", first.Declarant.Individual.EmailAddress);

        // An address with nothing after the @ is refused. A notice shows the rejected text, and
        // the stored address keeps its last valid value.
        TypeEmail(window, "paul.martin@");
        Assert.Contains(string.Format(locale.Notification_Declarant_Message_Invalid_Email_Address, "paul.martin@"), NoticesShown(window));
        Assert.Equal("paul.martin@example.fr", first.Declarant.Individual.EmailAddress);

        // Another project, with no address, opened on the Declarant page, then the first one again.
        PressSidebarButton(window, "DP");
        var selectProject = Ioc.Default.GetRequiredService<SelectProjectViewModel>();
        selectProject.NewProjectName = NewName("Piscine");
        selectProject.SelectProjectCommand.Execute("CREATE");
        Dispatcher.UIThread.RunJobs();
        var second = ProjectManager.CurrentProject;
        // The second project's e-mail box starts empty, so the page does not carry text over from
        // the first project.
        Assert.Equal("", DeclarantEmailBox(window).Text);
        PressSidebarButton(window, "DP");
        // "OPEN" reopens the project chosen in SelectedProject, here the first one found by its
        // name.
        selectProject.SelectedProject = ProjectManager.AvailableProjects.Single(project => project.Name == firstName);
        selectProject.SelectProjectCommand.Execute("OPEN");
        Dispatcher.UIThread.RunJobs();

        // The box is refilled from the reopened project, and the second project is left without an
        // address.
        Assert.Equal("paul.martin@example.fr", DeclarantEmailBox(window).Text);
        Assert.Equal("paul.martin@example.fr", ProjectManager.CurrentProject.Declarant.Individual.EmailAddress);
        Assert.True(string.IsNullOrEmpty(second.Declarant.Individual.EmailAddress));
        window.Close();
    }

    [AvaloniaFact]
    public async Task FirstPage_TakesTheIndividualDeclarantAsOwner_AndTheCoverPrintsTheName()
    {
        var (window, _) = await OpenNewProjectAsync();
        var declarant = Ioc.Default.GetRequiredService<DeclarantViewModel>();
        // The owner comes from the declarant saved through the view model. Pressing FirstPage
        // afterwards is what makes the project's first page take the owner.
        declarant.IsIndividual = true;
        declarant.CurrentDeclarant.Individual.FirstName = "Paul";
        declarant.CurrentDeclarant.Individual.LastName = "Martin";
        declarant.SaveCommand.Execute(null);

        PressSidebarButton(window, "FirstPage");

        var owner = ProjectManager.CurrentProject.FirstPage.ProjectOwner;
        Assert.Equal(("Paul", "Martin"), (owner.FirstName, owner.LastName));
        // Writes a blank one-page A4 PDF to the temp folder under a fixed name before the cover is
        // built. Because the name is fixed, every run overwrites the same file.
        var template = new PdfDocumentBuilder();
        template.AddPage(PageSize.A4);
        File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "Canvas_FirstPage_Template.pdf"), template.Build());
        using var cover = PdfDocument.Open(Ioc.Default.GetRequiredService<IPdfDocumentsCreator>().CreateFirstPageDocument());
        // The cover's first page must contain the declarant's first and last name joined by a
        // space.
        Assert.Contains("Paul Martin", cover.GetPage(1).Text);
        window.Close();
    }

    [AvaloniaFact]
    public async Task ClosingTheProject_ReturnsToTheProjectList()
    {
        var (window, _) = await OpenNewProjectAsync();

        // Closing through the sidebar clears the user settings' opened project, the current
        // project and the sidebar.
        PressSidebarButton(window, "DP");

        Assert.Equal(nameof(SelectProjectViewModel), NavManager.Current);
        Assert.IsType<SelectProjectView>(PageShown(window));
        Assert.False(Ioc.Default.GetRequiredService<SidebarViewModel>().IsSideBarButtonVisible);
        Assert.Null(Ioc.Default.GetRequiredService<IUserSettings>().OpenedProject);
        Assert.Null(ProjectManager.CurrentProject);
        window.Close();
    }

    /// <summary>
    /// Another map scale picked on the Project page loads the map again, on the UI thread.
    /// </summary>
    [AvaloniaFact]
    public async Task ProjectMap_IsLoadedAgainAtAnotherScale()
    {
        // Starts the local map and address services this test downloads from.
        LocalServices.EnsureStarted();
        var (window, _) = await OpenNewProjectAsync();
        PressSidebarButton(window, "Project");
        var geo = Ioc.Default.GetRequiredService<GeoLocationSearchProjectViewModel>();
        await PdfJobTests.SearchParcelAsync(geo);
        // Waits until a map image exists and no download is in progress, so the scale change below
        // starts from a settled state.
        await PdfJobTests.WaitFor(() => geo.GeoImage != null && geo.DownloadProgress == null);
        var first = geo.GeoImage;
        Assert.NotNull(first);
        var offUiThread = new List<string?>();
        // Records every property raised off the UI thread. The lock is needed because such
        // notifications can arrive from thread-pool threads at the same time.
        System.ComponentModel.PropertyChangedEventHandler record = (_, e) =>
        {
            if (!Dispatcher.UIThread.CheckAccess()) lock (offUiThread) offUiThread.Add(e.PropertyName);
        };
        geo.PropertyChanged += record;

        // The scale is picked as its display string. Below, "1/1000" must be stored in the project
        // as the number 1000.
        geo.SelectedGeoScale = "1/1000";
        // The wait ends only on a different image instance with the download finished, so reusing
        // the old image would time out here.
        await PdfJobTests.WaitFor(() => geo.GeoImage != first && geo.DownloadProgress == null);
        // Unsubscribing before asserting keeps later notifications out of the recorded list.
        geo.PropertyChanged -= record;

        Assert.NotSame(first, geo.GeoImage);
        Assert.Empty(offUiThread);
        Assert.Equal(1000, ProjectManager.CurrentProject.CurrentGeoScale);
        window.Close();
    }

    /// <summary>
    /// The CERFA address page (no opener in the program) loads the map images of a chosen address.
    /// </summary>
    [AvaloniaFact]
    public async Task CerfaAddress_ChangesThePageOnTheUiThreadOnly()
    {
        LocalServices.EnsureStarted();
        var (window, _) = await OpenNewProjectAsync();
        // Taken straight from the container, since no page in the program opens it.
        var cerfa = Ioc.Default.GetRequiredService<CerfaViewModel>();
        var offUiThread = new List<string?>();
        System.ComponentModel.PropertyChangedEventHandler record = (_, e) =>
        {
            if (!Dispatcher.UIThread.CheckAccess()) lock (offUiThread) offUiThread.Add(e.PropertyName);
        };
        cerfa.PropertyChanged += record;
        // Setting the address to the first lookup result is what starts the map image download
        // checked below.
        cerfa.CurrentAddress = (await Ioc.Default.GetRequiredService<IAddressLookup>()
            .GetGeoPortalAddressListAsync("12 Avenue des Quatre Otages")).First();
        // Waits for the progress bar to appear and then stops the download. This checks that both
        // starting and cancelling update the page only on the UI thread.
        await PdfJobTests.WaitFor(() => cerfa.ProgressBarGeoDownloadIsVisible);
        cerfa.StopLoadingGeoImage();
        await PdfJobTests.WaitFor(() => !cerfa.ProgressBarGeoDownloadIsVisible);
        cerfa.PropertyChanged -= record;

        Assert.False(cerfa.ProgressBarGeoDownloadIsVisible);
        Assert.Empty(offUiThread);
        window.Close();
    }
}

/// <summary>
/// The app tests open and close projects on the shared services, so they run alone.
/// </summary>
[CollectionDefinition(nameof(AppTests), DisableParallelization = true)]
public class AppTestsCollection;
