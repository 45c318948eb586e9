using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using MvvmNavigation.Avalonia;
using MvvmNavigation.Avalonia.Abstractions;
using Xunit;

namespace CylaRix.Tests;

public class NavigationTests
{
    public class HomePageViewModel : INavigatingFromAware
    {
        public int LeftCount { get; private set; }
        public void OnNavigatingFrom() => LeftCount++;
    }

    public class DetailPageViewModel : INavigatedToAware
    {
        public object? Arg { get; private set; }
        public void OnNavigatedTo(object? arg = null) => Arg = arg;
    }

    public class HomePageView : UserControl { }
    public class DetailPageView : UserControl { }

    private static readonly Dictionary<Type, Type> Map = new()
    {
        { typeof(HomePageViewModel), typeof(HomePageView) },
        { typeof(DetailPageViewModel), typeof(DetailPageView) },
    };

    private static MvvmNavigationManager CreateManager(ContentControl frame)
    {
        // RegisterFromMapping resolves the view models through Ioc.Default, set up by TestServices.
        TestServices.Ensure();
        var manager = new MvvmNavigationManager();
        manager.SetTargetContentControl(frame);
        manager.RegisterFromMapping(Map);
        return manager;
    }

    [AvaloniaFact]
    public void Navigate_shows_the_view_with_its_view_model_and_calls_the_page_hooks()
    {
        var frame = new ContentControl();
        var manager = CreateManager(frame);
        var raised = new List<NavigationEventArgs>();
        manager.Navigated += (_, e) => raised.Add(e);

        manager.Navigate(nameof(HomePageViewModel));
        var home = Assert.IsType<HomePageViewModel>(Assert.IsType<HomePageView>(frame.Content).DataContext);
        manager.Navigate(nameof(DetailPageViewModel), "parcel");

        var detailView = Assert.IsType<DetailPageView>(frame.Content);
        var detail = Assert.IsType<DetailPageViewModel>(detailView.DataContext);
        Assert.Equal(nameof(DetailPageViewModel), manager.Current);
        Assert.Equal(1, home.LeftCount);
        Assert.Equal("parcel", detail.Arg);
        Assert.Equal(2, raised.Count);
        Assert.Same(detailView, raised[1].View);
        Assert.Same(detail, raised[1].ViewModel);
        Assert.Equal("parcel", raised[1].NavigationArg);
    }

    [AvaloniaFact]
    public void Unknown_key_and_a_second_registration_of_a_key_throw()
    {
        var frame = new ContentControl();
        var manager = CreateManager(frame);

        Assert.Throws<InvalidOperationException>(() => manager.Navigate("MissingViewModel"));
        Assert.Null(frame.Content);
        Assert.Throws<InvalidOperationException>(() => manager.RegisterFromMapping(
            new Dictionary<Type, Type> { { typeof(HomePageViewModel), typeof(DetailPageView) } }));
    }
}
