/*
 * Checks the navigation manager against the App's own view models. Each test builds a manager on a
 * fresh ContentControl from the same type map, navigates by the view-model type's name, and reads
 * back what the frame shows and what the Navigated event carried. The services come from
 * Ioc.Default, so TestServices.Ensure must run before any view model is resolved. The map is
 * static and shared, while each manager registers it anew.
 */
using Avalonia.Controls;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;
using Avalonia.Headless.XUnit;
using MvvmNavigation.Avalonia;
using MvvmNavigation.Avalonia.Abstractions;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using CylaRix.Ui.Views.Pages.Dp.Menu;
using CylaRix.Ui.Views.Pages.Dp.MenuTop;
using Xunit;

namespace CylaRix.Tests;

public class NavigationTests
{
    // The view models come from Ioc.Default, which the App configures once for the whole run: the
    // tests navigate between two pages the App registers.
    private static readonly Dictionary<Type, Type> Map = new()
    {
        { typeof(SelectProjectViewModel), typeof(SelectProjectView) },
        { typeof(DpMenuTopViewModel), typeof(DpMenuTopView) },
    };

    /// <summary>
    /// Ensure runs before the manager is made, so the App's services are in place by the first
    /// Navigate.
    /// </summary>
    private static MvvmNavigationManager CreateManager(ContentControl frame)
    {
        TestServices.Ensure();
        var manager = new MvvmNavigationManager();
        manager.SetTargetContentControl(frame);
        manager.RegisterFromMapping(Map);
        return manager;
    }

    [AvaloniaFact]
    public void Navigate_shows_the_view_with_its_view_model_and_hands_on_the_argument()
    {
        var frame = new ContentControl();
        var manager = CreateManager(frame);
        // Collects every Navigated raise in order: the first Navigate gives raised[0] and the
        // second gives raised[1], which the asserts at the end read.
        var raised = new List<NavigationEventArgs>();
        manager.Navigated += (_, e) => raised.Add(e);
        // The menu page shows the current project's statuses.
        Ioc.Default.GetRequiredService<IProjectManager>().CreateNewProject("Navigation-" + Guid.NewGuid().ToString("N"));

        // The key is the view-model type's name as nameof gives it, matching the type registered
        // in Map.
        manager.Navigate(nameof(SelectProjectViewModel));
        Assert.IsType<SelectProjectViewModel>(Assert.IsType<SelectProjectView>(frame.Content).DataContext);
        // The second argument goes on to the target and comes back in the event as NavigationArg.
        manager.Navigate(nameof(DpMenuTopViewModel), "ExportPDF");

        var menuView = Assert.IsType<DpMenuTopView>(frame.Content);
        var menu = Assert.IsType<DpMenuTopViewModel>(menuView.DataContext);
        Assert.Equal(nameof(DpMenuTopViewModel), manager.Current);
        // OnNavigatedTo("ExportPDF") opens the PDF page of the menu.
        Assert.Same(menu.GeneratePdfViewModel, menu.SelectedDpProcessMenuPage);
        // Two raises, one per Navigate call; the handler was attached after registration, so only
        // navigations can be counted here.
        Assert.Equal(2, raised.Count);
        Assert.Same(menuView, raised[1].View);
        Assert.Same(menu, raised[1].ViewModel);
        Assert.Equal("ExportPDF", raised[1].NavigationArg);
    }

    [AvaloniaFact]
    public void Unknown_key_and_a_second_registration_of_a_key_throw()
    {
        var frame = new ContentControl();
        var manager = CreateManager(frame);

        // An unregistered key throws before any view is set, so the frame stays empty.
        Assert.Throws<InvalidOperationException>(() => manager.Navigate("MissingViewModel"));
        Assert.Null(frame.Content);
        // A view-model type already in Map cannot be registered again on the same manager, even
        // when it is paired with another view.
        Assert.Throws<InvalidOperationException>(() => manager.RegisterFromMapping(
            new Dictionary<Type, Type> { { typeof(SelectProjectViewModel), typeof(DpMenuTopView) } }));
    }
}
