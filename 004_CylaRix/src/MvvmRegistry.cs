using Microsoft.Extensions.DependencyInjection;
using CylaRix.Controls;
using CylaRix.Ui.ViewModels;
using CylaRix.Ui.ViewModels.Dialogs;
using CylaRix.Ui.ViewModels.Pages.Account;
using CylaRix.Ui.ViewModels.Pages.Account.Dialog;
using CylaRix.Ui.ViewModels.Pages.Dp.Dialog;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu;
using CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;
using CylaRix.Ui.Views;
using CylaRix.Ui.Views.Pages.Account;
using CylaRix.Ui.Views.Pages.Dp.Menu;
using CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;
using CylaRix.Ui.Views.Pages.Dp.MenuTop;
using System;
using System.Collections.Generic;

namespace CylaRix;

/// <summary>
/// Pairs each view model with the container and with its view. A new screen needs a line in
/// RegisterViewModels and an entry in ViewModelToViewTypeMap. The map is filled through Add, so
/// listing a type twice throws when the class is first used.
/// </summary>
public static class MvvmRegistry
{
    /// <summary>
    /// Takes the concrete ServiceCollection rather than IServiceCollection, so it only extends that
    /// type. CanvasEldaNixViewModel and the dialogs' view models are transient and each resolve builds a
    /// new one; every other view model here is a singleton.
    /// </summary>
    public static void RegisterViewModels(this Microsoft.Extensions.DependencyInjection.ServiceCollection services)
    {
        // canvasEldaNix
        services.AddTransient<CanvasEldaNixViewModel>();

        // PAGES
        services.AddSingleton<MainViewModel>();
        services.AddSingleton<AccountPageViewModel>();
        services.AddSingleton<VideoPlayerViewModel>();

        // Dialogs: each window gets its own view model
        services.AddTransient<AccountDialogViewModel>();
        services.AddTransient<SettingsDialogViewModel>();
        services.AddTransient<PdfExportDialogViewModel>();

        // Pages / DP / Menu
        services.AddSingleton<DpMenuTopViewModel>();
        // Singletons keep their state between visits: returning to a step shows the same instance
        // with the values left on it.
        services.AddSingleton<Dp1ViewModel>();
        services.AddSingleton<Dp2ViewModel>();
        services.AddSingleton<Dp3ViewModel>();
        services.AddSingleton<Dp6ViewModel>();
        services.AddSingleton<Dp7ViewModel>();
        services.AddSingleton<Dp8ViewModel>();

        // Fenêtre MenuTop / SubMenu Dp

        services.AddSingleton<CerfaViewModel>();
        services.AddSingleton<DeclarantViewModel>();
        services.AddSingleton<DescriptiveNoticeViewModel>();

        // Fenêtre MenuTop / SubMenu DP

        services.AddSingleton<FirstPageViewModel>();
        services.AddSingleton<GeneratePdfViewModel>();
        services.AddSingleton<GeoLocationSearchProjectViewModel>();
        services.AddSingleton<SelectProjectViewModel>();
        services.AddSingleton<SidebarViewModel>();
    }

    /// <summary>
    /// Provides a mapping of ViewModel types to their corresponding View types.
    /// This dictionary is used to resolve the appropriate view for a given viewmodel at runtime.
    /// </summary>
    public static Dictionary<Type, Type> ViewModelToViewTypeMap = new Dictionary<Type, Type>
    {
        { typeof(MainViewModel), typeof(MainView) },

        //Views
        { typeof(AccountPageViewModel), typeof(AccountPageView) },
        { typeof(DpMenuTopViewModel), typeof(DpMenuTopView) },

        // Dp SubMenu
        { typeof(Dp1ViewModel), typeof(Dp1View) },
        { typeof(Dp2ViewModel), typeof(Dp2View) },
        { typeof(Dp3ViewModel), typeof(Dp3View) },
        { typeof(Dp6ViewModel), typeof(Dp6View) },
        { typeof(Dp7ViewModel), typeof(Dp7View) },
        { typeof(Dp8ViewModel), typeof(Dp8View) },

        // Dp - Page MenuTop / SubMenu Dp - View cerfa, declarant, descriptif

        { typeof(CerfaViewModel), typeof(CerfaView) },
        { typeof(DeclarantViewModel), typeof(DeclarantView) },
        { typeof(DescriptiveNoticeViewModel), typeof(DescriptiveNoticeView) },

        // Dp - Page MenuTop / SubMenu DP

        { typeof(FirstPageViewModel), typeof(FirstPageView) },
        { typeof(GeneratePdfViewModel), typeof(GeneratePdfView) },
        { typeof(GeoLocationSearchProjectViewModel), typeof(GeoLocationSearchProjectView) },
        { typeof(SelectProjectViewModel), typeof(SelectProjectView) },
        { typeof(SidebarViewModel), typeof(SidebarView) },
    };
}
