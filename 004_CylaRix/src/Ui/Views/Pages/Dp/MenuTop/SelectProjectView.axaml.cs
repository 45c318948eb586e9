/*
 * Links the view to its view model's navigation hooks: OnNavigatedTo on load and OnNavigatedFrom
 * on unload, after which both handlers detach.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

public partial class SelectProjectView : UserControl
{
	readonly SelectProjectViewModel _selectProjectViewModel;

    public SelectProjectView()
    {
        InitializeComponent();
        
        // The view model is captured only once, right after InitializeComponent. If DataContext is
        // not a SelectProjectViewModel then, both handlers do nothing.
        _selectProjectViewModel = DataContext as SelectProjectViewModel;
        Loaded += OnLoadedSelectProject;
        Unloaded += OnUnLoadedSelectProject;
    }

    private void OnUnLoadedSelectProject(object sender, RoutedEventArgs e)
    {
	    _selectProjectViewModel?.OnNavigatedFrom();

	    // With both handlers removed, loading this same instance again calls neither hook.
	    Loaded -= OnLoadedSelectProject;
	    Unloaded -= OnUnLoadedSelectProject;
    }

    void OnLoadedSelectProject(object sender, RoutedEventArgs e)
    {
	    _selectProjectViewModel?.OnNavigatedTo(null);
    }
}
